/*
 * MessagePack object carrying one byte array under key 0; the constructor keeps the array
 * reference it is given.
 */
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class BytesMessage
{
    private readonly byte[] bytes;

    public BytesMessage(byte[] deviceIdentity)
    {
        bytes = deviceIdentity;
    }

    [MessagePack.KeyAttribute(0)]
    public byte[] Bytes => bytes;
}
