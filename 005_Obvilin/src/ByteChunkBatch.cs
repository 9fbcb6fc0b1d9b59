/*
 * MessagePack message pairing a key with a list of byte chunks; Key 0 and Key 1 fix their
 * positions in the serialized array.
 */
using System.Collections.Generic;

using MessagePack;

[MessagePackObject]
public sealed class ByteChunkBatch : MessageBase2
{
    [Key(0)]
    public byte[] Key { get => key; }
    [Key(1)]
    public IReadOnlyList<byte[]> Chunks { get => chunks; }

    private readonly byte[] key;

    private readonly IReadOnlyList<byte[]> chunks;

    public ByteChunkBatch(
        byte[] key,
        IReadOnlyList<byte[]> chunks)
    {
        this.key = key;
        this.chunks = chunks;
    }
}
