/*
 * Only ColumnTreeRoot items can expand in the tree list box, and their children come from
 * GetTreeListBoxChildren. Any other item yields null children.
 */
#nullable enable
using ActiproSoftware.Windows.Controls.Grids;
using System.Collections.Generic;

public sealed class TreeChildrenAdapter : TreeListBoxItemAdapter
{
	public TreeChildrenAdapter()
	{
	}

	public override bool CanHaveChildren(TreeListBox treeListBox, object item) =>
		item is ColumnTreeRoot;

	public override System.Collections.IEnumerable? GetChildren(TreeListBox treeListBox, object item) =>
		(item as ColumnTreeRoot)?.GetTreeListBoxChildren();
}
