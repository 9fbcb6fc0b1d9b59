using System.Collections.Generic;

/// <summary>
/// A validation note: its text and, when parts of it are styled, the styled parts.
/// </summary>
public sealed class ValidationMessage
{
    public ValidationMessage(string text)
        : this(null, text)
    {
    }

    public ValidationMessage(IReadOnlyList<FontLabel>? spans, string text)
    {
        Spans = spans;
        Text = text;
    }

    public IReadOnlyList<FontLabel>? Spans { get; }

    public string Text { get; }
}
