using System.Windows.Media;

/// <summary>
/// A piece of text shown in the given font; a null font keeps the surrounding one.
/// </summary>
public sealed class FontLabel
{
    public FontLabel(FontFamily? font, string text)
    {
        Font = font;
        Text = text;
    }

    public FontFamily? Font { get; }

    public string Text { get; }
}
