using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// Adapter through which the tree list box expands only ItemStore items; every other item is a
/// leaf.
/// </summary>
public sealed class TreeItemAdapter2 : TreeListBoxItemAdapter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TreeItemAdapter2"/> class.
    /// </summary>
    public TreeItemAdapter2() { }

    /// <summary>
    /// When implemented in a derived class, returns the children for the specified data item.
    /// </summary>
    /// <param name="adaptedControl">The <see cref="TreeListBox"/> to which the items belong.</param>
    /// <param name="adaptedControlItemData">The data item.</param>
    public override System.Collections.IEnumerable? GetChildren(ActiproSoftware.Windows.Controls.Grids.TreeListBox adaptedControl, object adaptedControlItemData)
    {
        // Returning null for any other item gives it no children.
        if (adaptedControlItemData is ItemStore item)
            return item.GetItems();
        else
            return null;
    }

    /// <summary>
    /// When implemented in a derived class, gets a value indicating whether the specified data item can have children.
    /// </summary>
    /// <param name="adaptedControl">The <see cref="TreeListBox"/> to which the items belong.</param>
    /// <param name="adaptedControlItemData">The data item.</param>
    public override bool CanHaveChildren(ActiproSoftware.Windows.Controls.Grids.TreeListBox adaptedControl, object adaptedControlItemData)
    {
        // Must agree with GetChildren, or items could show an expander with nothing under it.
        return adaptedControlItemData is ItemStore;
    }
}
