/*
 * An envelope serialized with MessagePack that carries two Guid identifiers and a byte payload.
 * Keys 0, 1 and 2 fix the field order on the wire.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class Message2 : EnvelopeBase
{
    public Message2(Guid nodeID, Guid ownerID, byte[] payload)
    {
        NodeID = nodeID;
        OwnerID = ownerID;
        Payload = payload;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public Guid OwnerID { get; }

    [Key(2)]
    public byte[] Payload { get; }
}
