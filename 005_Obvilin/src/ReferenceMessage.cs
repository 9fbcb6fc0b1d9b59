/*
 * MessagePack message derived from MessageBase2 that carries one ReferencePayload under key 0, set
 * by the constructor.
 */
using MessagePack;

[MessagePackObject]
public sealed class ReferenceMessage : MessageBase2
{
    private readonly ReferencePayload reference;

    public ReferenceMessage(ReferencePayload activities)
    {
        reference = activities;
    }

    [MessagePack.KeyAttribute(0)]
    public ReferencePayload Reference => reference;
}
