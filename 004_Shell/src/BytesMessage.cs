using MessagePack;

/// <summary>
/// Index 0 is the only serialized slot; keep it stable.
/// </summary>
[MessagePackObject(false)]
public sealed class BytesMessage : MessageBase2
{
    public BytesMessage(byte[] bytes)
    {
        this.Bytes = bytes;
    }

    [Key(0)]
    public byte[] Bytes { get; }
}
