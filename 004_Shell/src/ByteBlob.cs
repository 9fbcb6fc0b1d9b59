/*
 * Wraps a single byte array for MessagePack serialization at key 0.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class ByteBlob
{
    public ByteBlob(Byte[] data)
    {
        Data = data;
    }

    [Key(0)]
    public Byte[] Data
    {
        get;
    }
}
