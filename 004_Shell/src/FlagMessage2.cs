/*
 * MessagePack record carrying one boolean flag, serialized under integer key 0.
 */
using MessagePack;

[MessagePackObject(false)]
public sealed class FlagMessage2 : RecordBase
{
    public FlagMessage2(bool flag)
    {
        Flag = flag;
    }

    [Key(0)]
    public bool Flag { get; }
}
