#nullable enable
using MessagePack;

/// <summary>
/// FirstText and SecondText may be null; ThirdText and FourthText are declared non-null under
/// nullable annotations.
/// </summary>
[MessagePackObject]
public sealed class TextQuad
{
    private readonly string? _firstText;
    private readonly string? _secondText;
    private readonly string _thirdText;
    private readonly string _fourthText;

    public TextQuad(string? firstText, string? secondText, string thirdText, string fourthText)
    {
        _firstText = firstText;
        _secondText = secondText;
        _thirdText = thirdText;
        _fourthText = fourthText;
    }

    /// <summary>
    /// Keys 0 to 3 fix positions on the wire; changing them breaks compatibility with peers.
    /// </summary>
    [Key(0)]
    public string? FirstText
    {
        get { return _firstText; }
    }

    [Key(1)]
    public string? SecondText
    {
        get { return _secondText; }
    }

    [Key(2)]
    public string ThirdText
    {
        get { return _thirdText; }
    }

    [Key(3)]
    public string FourthText
    {
        get { return _fourthText; }
    }
}
