/*
 * Immutable MessagePack data object pairing two ids and a numeric timestamp with a byte payload.
 * Keys 0 through 3 fix the serialized order.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class StampedPayload
{
    public StampedPayload(Guid firstId, Guid secondId, long timestamp, byte[] payload)
    {
        this.FirstId = firstId;
        this.SecondId = secondId;
        this.Timestamp = timestamp;
        this.Payload = payload;
    }

    [Key(0)]
    public Guid FirstId { get; }

    [Key(1)]
    public Guid SecondId { get; }

    [Key(2)]
    public long Timestamp { get; }

    [Key(3)]
    public byte[] Payload { get; }
}
