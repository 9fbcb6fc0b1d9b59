/*
 * Immutable MessagePack envelope that carries a node ID, a group ID, a raw byte payload and an
 * optional label, serialized under keys 0 to 3.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class NodeCredential : EnvelopeBase
{
    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public Guid GroupId { get; }

    [Key(2)]
    public byte[] Payload { get; }

    [Key(3)]
    public string? Label { get; }

    // Constructors
    public NodeCredential(Guid nodeID, Guid groupId, byte[] payload, string? label)
    {
        this.NodeID = nodeID;
        this.GroupId = groupId;
        this.Payload = payload;
        this.Label = label;
    }
}
