using MessagePack;

/// <summary>
/// Metadata holding one text (union tag 0 of MessageBase).
/// </summary>
[MessagePackObject(false)]
public sealed class TextSetting2 : MessageBase
{
    public TextSetting2(string text)
    {
        Text = text;
    }

    [Key(0)]
    public string Text { get; }
}
