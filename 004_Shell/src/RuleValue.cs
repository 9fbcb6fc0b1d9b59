using MessagePack;

/// <summary>
/// The string value of a condition (a case of UnionBase).
/// </summary>
[MessagePackObject]
public sealed class RuleValue : UnionBase
{
    public RuleValue(string value)
    {
        Value = value;
    }

    [Key(0)]
    public string Value { get; }
}
