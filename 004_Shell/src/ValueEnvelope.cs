/*
 * Serializable message that carries one ValueRecord payload under key 0.
 */
using MessagePack;

[MessagePackObject(false)]
public sealed class ValueEnvelope : MessageBase2
{
    private readonly ValueRecord payload;

    public ValueEnvelope(ValueRecord payload)
    {
        this.payload = payload;
    }

    [Key(0)]
    public ValueRecord Payload => this.payload;
}
