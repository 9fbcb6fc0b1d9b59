using MessagePack;

/// <summary>
/// The long value of a condition (a case of UnionBase).
/// </summary>
[MessagePackObject]
public sealed class LongValue : UnionBase
{
    public LongValue(long value)
    {
        Value = value;
    }

    [Key(0)]
    public long Value { get; }
}
