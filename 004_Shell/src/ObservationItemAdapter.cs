#nullable enable
using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The access log's tree: the observations of an ObservableItemsHolder are the root's children.
/// </summary>
public sealed class ObservationItemAdapter : TreeListBoxItemAdapter
{
	public override bool CanHaveChildren(TreeListBox treeListBox, object item) =>
		item is ObservableItemsHolder;

	public override System.Collections.IEnumerable? GetChildren(TreeListBox treeListBox, object item) =>
		(item as ObservableItemsHolder)?.DescendantItems;
}
