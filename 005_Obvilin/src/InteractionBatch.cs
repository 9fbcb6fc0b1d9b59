/*
 * MessagePack payload that holds a list of batch items under key 0.
 */
using System.Collections.Generic;

using MessagePack;

[MessagePackObject]
public sealed class InteractionBatch : PayloadBase
{
    [Key(0)]
    public IReadOnlyList<BatchItem> Items { get => items; }

    private readonly IReadOnlyList<BatchItem> items;

    public InteractionBatch(IReadOnlyList<BatchItem> items) => this.items = items;
}
