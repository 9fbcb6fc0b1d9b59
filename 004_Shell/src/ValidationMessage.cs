using System.Collections.Generic;

/// <summary>
/// A validation note: its text and, when parts of it are styled, the styled parts.
/// </summary>
public sealed class ValidationMessage
{
    private readonly string text;

    public ValidationMessage(string text)
        : this(null, text)
    {
    }

    public ValidationMessage(IReadOnlyList<FontLabel>? parts, string text)
    {
        Parts = parts;
        this.text = text;
    }

    public IReadOnlyList<FontLabel>? Parts { get; }

    public string GetText() => text;
}
