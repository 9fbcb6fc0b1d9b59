using MessagePack;

/// <summary>
/// Single boolean at key 0.
/// </summary>
[MessagePackObject]
public sealed class FlagMessage : UnionBase2
{
    private readonly bool _flag;

    public FlagMessage(bool flag)
    {
        _flag = flag;
    }

    [Key(0)]
    public bool Flag
    {
        get { return _flag; }
    }
}
