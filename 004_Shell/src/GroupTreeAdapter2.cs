/*
 * Tells an Actipro TreeListBox that only ItemListViewModel items can expand, taking their children
 * from Items.Value; all other items are leaves.
 */
#pragma warning disable


#pragma warning disable
#nullable enable

using ActiproSoftware.Windows.Controls.Grids;
using System.Collections;

internal sealed class GroupTreeAdapter2 : TreeListBoxItemAdapter
{
	public override bool CanHaveChildren(TreeListBox treeListBox, object item)
	{
		return item is ItemListViewModel;
	}

	public override IEnumerable? GetChildren(TreeListBox treeListBox, object item)
	{
		return (item as ItemListViewModel)?.Items.Value;
	}
}
