using System;
using System.Collections;
using System.Collections.Generic;

using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// Supplies tree structure to the grid's tree list box from VNode items, and keeps each node's
/// expanded state across item refreshes, keyed by NodeIDHash.
/// </summary>
internal sealed class ExpandableTreeAdapter : TreeListBoxItemAdapter
{
    private HashSet<int> isExpandedNodeIDs = new();

    /// <summary>
    /// VNodeAdmin roots are always expanded. Non-VNode items and nodes with a zero hash also report
    /// expanded, because their state is never recorded.
    /// </summary>
    public override bool GetIsExpanded(TreeListBox owner, object item)
    {
        if (item is VNodeAdmin)
            return true;
        var vnode = item as VNode;
        return (vnode is null) || vnode.NodeIDHash == 0 || isExpandedNodeIDs.Contains(vnode.NodeIDHash);
    }

    public override void SetIsExpanded(TreeListBox owner, object item, Boolean value)
    {
        // A zero hash is not tracked, so collapsing such a node does not persist.
        if (item is VNode vnode && vnode.NodeIDHash != 0)
            if (value)
                isExpandedNodeIDs.Add(vnode.NodeIDHash);
            else
                isExpandedNodeIDs.Remove(vnode.NodeIDHash);
    }

    public override bool CanHaveChildren(TreeListBox owner, object item)
    {
        // Admin roots always offer children, even when ChildrenVisible is empty.
        if (item is VNodeAdmin)
            return true;
        if (item is VNode vnode)
            return vnode.Children.Count > 0;
        return base.CanHaveChildren(owner, item);
    }

    public override IEnumerable GetChildren(TreeListBox owner, object item)
    {
        // Admin roots show only their visible subset, while plain nodes expose all children.
        if (item is VNodeAdmin vnodeAdmin)
            return vnodeAdmin.ChildrenVisible;
        if (item is VNode vnode)
            return vnode.Children;
        return base.GetChildren(owner, item);
    }
}
