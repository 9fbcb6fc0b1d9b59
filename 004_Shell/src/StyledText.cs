/*
 * Text with an optional list of font spans and two flags, visible and trimmed. Constructors
 * without an isTrimmed parameter leave it false, and those without spans leave Spans null.
 */
using System;
using System.Collections.Generic;

public sealed class StyledText
{
    private readonly Boolean _isTrimmed;
    private readonly Boolean _isVisible;

    public StyledText(String text, Boolean isVisible)
    {
        Text = text;
        _isVisible = isVisible;
    }

    public StyledText(String text, Boolean isVisible, Boolean isTrimmed)
    {
        Text = text;
        _isVisible = isVisible;
        _isTrimmed = isTrimmed;
    }

    public StyledText(IReadOnlyList<FontLabel>? spans, String text, Boolean isVisible)
    {
        Spans = spans;
        Text = text;
        _isVisible = isVisible;
    }

    public StyledText(IReadOnlyList<FontLabel>? spans, String text, Boolean isVisible, Boolean isTrimmed)
    {
        Spans = spans;
        Text = text;
        _isVisible = isVisible;
        _isTrimmed = isTrimmed;
    }

    public IReadOnlyList<FontLabel>? Spans
    {
        get;
    }

    /// <summary>
    /// The copy keeps Spans, Text and visibility but always sets trimmed to true, whatever this
    /// instance's flag is. When Spans is null, the copy uses the constructor that leaves Spans
    /// null.
    /// </summary>
    public StyledText Copy()
    {
        if (Spans != null)
            return new StyledText(Spans, Text, IsVisible(), true);
        return new StyledText(Text, IsVisible(), true);
    }

    public Boolean IsTrimmed() => _isTrimmed;

    public String Text
    {
        get;
    }

    public Boolean IsVisible()
    {
        return _isVisible;
    }

    /// <summary>
    /// Lets a (text, visible) tuple stand in for StyledText. For example, ("Hi", true) gives no
    /// spans and trimmed set to false.
    /// </summary>
    public static implicit operator StyledText((String, Boolean) tuple)
    {
        return new StyledText(tuple.Item1, tuple.Item2);
    }
}
