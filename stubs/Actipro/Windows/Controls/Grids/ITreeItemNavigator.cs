// Stand-in for Actipro's tree navigation types (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>
    /// A cursor on one item of a tree control's tree. Each GoTo method moves the cursor and returns
    /// true, or leaves it where it is and returns false. Items hidden by the active filter are skipped.
    /// </summary>
    public interface ITreeItemNavigator
    {
        object CurrentItem { get; }

        bool GoToParent();

        bool GoToNextSibling();

        bool GoToPreviousSibling();
    }
}
