/*
 * Immutable pairing of a node GUID with its name; both values are set once in the constructor and
 * returned unchanged.
 */
#nullable enable
using System;

public sealed class NodeNameEntry
{
    private readonly global::System.Guid nodeId;
    private readonly string nodeName;

    public NodeNameEntry(global::System.Guid nodeId, string nodeName)
    {
        this.nodeId = nodeId;
        this.nodeName = nodeName;
    }

    public global::System.Guid NodeID
    {
        get
        {
            return this.nodeId;
        }
    }

    public string GetNodeName()
    {
        return this.nodeName;
    }
}
