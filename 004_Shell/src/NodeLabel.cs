/*
 * Envelope that ties a node GUID to a text label, serialized as a two-element MessagePack array.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class NodeLabel : EnvelopeBase
{
    public NodeLabel(Guid nodeID, String label)
    {
        NodeID = nodeID;
        Label = label;
    }

    [Key(0)]
    public Guid NodeID
    {
        get;
    }

    [Key(1)]
    public String Label
    {
        get;
    }
}
