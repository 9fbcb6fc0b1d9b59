using System;
using System.Collections.ObjectModel;

/// <summary>
/// A node row of a node tree (ExpandableTreeAdapter): its expanded state is kept under the hash of
/// the node's ID, so a refreshed row of the same node opens as it was.
/// </summary>
internal class VNode
{
    public VNode(Guid nodeID)
    {
        NodeIDHash = nodeID.GetHashCode();
    }

    public int NodeIDHash { get; }

    public ObservableCollection<VNode> Children { get; } = new ObservableCollection<VNode>();
}
