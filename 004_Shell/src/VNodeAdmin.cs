using System;
using System.Collections.ObjectModel;

/// <summary>
/// A root row of a node tree: always open, it shows only the children it lets through
/// (ChildrenVisible), where a plain node shows all of them.
/// </summary>
internal sealed class VNodeAdmin : VNode
{
    public VNodeAdmin(Guid nodeID)
        : base(nodeID)
    {
    }

    public ObservableCollection<VNode> ChildrenVisible { get; } = new ObservableCollection<VNode>();
}
