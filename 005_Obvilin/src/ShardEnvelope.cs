/*
 * MessagePack message with a wrapped RecordEnvelope header at key 0, followed by a list of wrapped
 * ShardEntry items at key 1.
 */
using System.Collections.Generic;

using MessagePack;

[MessagePackObject]
public sealed class ShardEnvelope
{
    [Key(0)]
    public Envelope<RecordEnvelope> Header { get => header; }
    [Key(1)]
    public IReadOnlyList<Envelope<ShardEntry>> Entries { get => entries; }

    private readonly Envelope<RecordEnvelope> header;

    private readonly IReadOnlyList<Envelope<ShardEntry>> entries;

    public ShardEnvelope(Envelope<RecordEnvelope> header,
        IReadOnlyList<Envelope<ShardEntry>> entries)
    {
        this.header = header;
        this.entries = entries;
    }
}
