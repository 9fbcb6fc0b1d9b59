// Stand-in for Actipro's TreeListViewItem (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>The container of one visible row of a <see cref="TreeListView"/>.</summary>
    public class TreeListViewItem : TreeListBoxItem
    {
    }
}
