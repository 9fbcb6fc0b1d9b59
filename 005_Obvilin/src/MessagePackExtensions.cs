/*
 * Serializes EntryData and UnionMessage to byte arrays with MessagePackSerializer's default
 * options.
 */
using MessagePack;


public static class MessagePackExtensions
{
    public static byte[] ToBytes(this EntryData a)
    {
        return MessagePackSerializer.Serialize(a);
    }
    public static byte[] ToBytes(this UnionMessage a)
    {
        return MessagePackSerializer.Serialize(a);
    }
}
