/*
 * MessagePack message carrying a single long key, serialized at index 0.
 */
using MessagePack;

[MessagePackObject]
public sealed class IdMessage : UnionBase2
{
    public IdMessage(long key)
    {
        Key = key;
    }

    [Key(0)]
    public long Key { get; }
}
