/*
 * MessagePack message carrying one boolean, fixed at construction and written under integer key 0,
 * with no setter.
 */
using MessagePack;

[MessagePackObject(false)]
public sealed class FlagPayload : MessageBase2
{
    private readonly bool enabled;

    public FlagPayload(bool enabled)
    {
        this.enabled = enabled;
    }

    [MessagePack.KeyAttribute((byte)0)]
    public bool Enabled
    {
        get
        {
            return this.enabled;
        }
    }
}
