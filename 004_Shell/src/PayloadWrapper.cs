using MessagePack;

/// <summary>
/// MessagePack wrapper holding a raw byte payload at key 0.
/// </summary>
[MessagePackObject]
public sealed class PayloadWrapper : MessageBase3
{
    private readonly byte[] payload;

    public PayloadWrapper(byte[] payload)
    {
        this.payload = payload;
    }

    [Key(0)]
    public byte[] Payload => payload;
}
