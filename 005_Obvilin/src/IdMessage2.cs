/*
 * MessagePack message derived from MessageBase2 that carries a single Guid under key 0.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class IdMessage2 : MessageBase2
{
    private readonly Guid id;

    public IdMessage2(Guid requestId)
    {
        id = requestId;
    }

    [MessagePack.KeyAttribute(0)]
    public Guid Id => id;
}
