using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The check filter's tree list adapter: the root holds the checkable items, which have no children.
/// </summary>
internal sealed class FilterItemAdapter : TreeListBoxItemAdapter
{
    public override System.Collections.IEnumerable? GetChildren(TreeListBox adaptedControl, object adaptedControlItemData)
    {
        return (adaptedControlItemData as FilterRootItem)?.GetItems();
    }

    public override bool CanHaveChildren(TreeListBox adaptedControl, object adaptedControlItemData)
    {
        return adaptedControlItemData is FilterRootItem;
    }
}
