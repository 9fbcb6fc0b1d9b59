/*
 * MessagePack message derived from MessageBase2 that holds a read-only list of StampedPayload
 * items under key 0; it keeps the constructor's list as the same reference.
 */
using System.Collections.Generic;
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class ListMessage : MessageBase2
{
    private readonly IReadOnlyList<StampedPayload> items;

    public ListMessage(IReadOnlyList<StampedPayload> items)
    {
        this.items = items;
    }

    [MessagePack.KeyAttribute(0)]
    public IReadOnlyList<StampedPayload> Items => items;
}
