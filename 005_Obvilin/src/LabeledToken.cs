using MessagePack;

/// <summary>
/// Keys 0 and 1 fix wire order for Token and Label.
/// </summary>
[MessagePackObject]
public sealed class LabeledToken : MessageBase2
{
    private readonly AccountId _token;
    private readonly string _label;

    public LabeledToken(AccountId token, string label)
    {
        _token = token;
        _label = label;
    }

    [Key(0)]
    public AccountId Token
    {
        get { return _token; }
    }

    [Key(1)]
    public string Label
    {
        get { return _label; }
    }
}
