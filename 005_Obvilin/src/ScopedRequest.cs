/*
 * MessagePack message pairing a wrapped SyncRequest with a Guid, at keys 0 and 1.
 */
using System;

using MessagePack;

[MessagePackObject]
public sealed class ScopedRequest
{
    [Key(0)]
    public Envelope<SyncRequest> Entries { get => entries; }
    [Key(1)]
    public Guid Id { get => id; }

    private readonly Envelope<SyncRequest> entries;

    private readonly Guid id;

    public ScopedRequest(Envelope<SyncRequest> entries, Guid id)
    {
        this.entries = entries;
        this.id = id;
    }
}
