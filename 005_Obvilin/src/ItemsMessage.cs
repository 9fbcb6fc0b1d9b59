/*
 * MessagePack object wrapping one Envelope of SyncRequest, set once by the constructor and
 * serialized under key 0.
 */
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class ItemsMessage
{
    private readonly Envelope<SyncRequest> entries;

    public ItemsMessage(Envelope<SyncRequest> entries)
    {
        this.entries = entries;
    }

    [MessagePack.KeyAttribute(0)]
    public Envelope<SyncRequest> Entries => entries;
}
