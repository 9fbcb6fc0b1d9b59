/*
 * Envelope snapshot of one node in a graph: raw data bytes, a host kind, a list of authentication
 * tickets and a list of child GUIDs. MessagePack writes the six values in Key order. The
 * constructor stores both lists as given and does not relate their lengths or orders to each
 * other.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject(false)]
public sealed class NodeSnapshot2 : EnvelopeBase
{
    public NodeSnapshot2(Guid graphId, Guid nodeID, Byte[] data, HostKind meta, IReadOnlyList<AuthenticationTicket> children, IReadOnlyList<Guid> childIds)
    {
        GraphId = graphId;
        NodeID = nodeID;
        Data = data;
        Meta = meta;
        Children = children;
        ChildIds = childIds;
    }

    [Key(0)]
    public Guid GraphId
    {
        get;
    }

    [Key(1)]
    public Guid NodeID
    {
        get;
    }

    [Key(2)]
    public Byte[] Data
    {
        get;
    }

    [Key(3)]
    public HostKind Meta
    {
        get;
    }

    [Key(4)]
    public IReadOnlyList<AuthenticationTicket> Children
    {
        get;
    }

    [Key(5)]
    public IReadOnlyList<Guid> ChildIds
    {
        get;
    }
}
