using MessagePack;

/// <summary>
/// The bool value of a condition (a case of UnionBase).
/// </summary>
[MessagePackObject]
public sealed class BoolLiteral : UnionBase
{
    public BoolLiteral(bool value)
    {
        Value = value;
    }

    [Key(0)]
    public bool Value { get; }
}
