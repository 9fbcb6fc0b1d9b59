/*
 * Wraps a byte array for MessagePack under integer key 0; the array reference is stored as given
 * and returned unchanged.
 */
#nullable enable
using MessagePack;

[global::MessagePack.MessagePackObjectAttribute(false)]
public sealed class BinaryPayload
{
    private readonly byte[] payload;

    public BinaryPayload(byte[] payload)
    {
        this.payload = payload;
    }

    [global::MessagePack.KeyAttribute(0)]
    public byte[] Payload
    {
        get
        {
            return this.payload;
        }
    }
}
