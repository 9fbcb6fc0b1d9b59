using System.Linq;
using System.Security.Cryptography;
using System.Text;

#nullable enable

/// <summary>
/// Represents a badge shown on a navigation item.
/// </summary>
public sealed record Badge
{
    /// <summary>
    /// The record's generated equality compares this field, so two badges with different styles are
    /// never equal.
    /// </summary>
    private BadgeStyle _container;

    /// <summary>
    /// Initializes a new badge.
    /// </summary>
    public Badge(
        BadgeStyle container,
        string label,
        string? caption,
        string? glyph = null,
        System.Windows.Media.FontFamily? font = null,
        BadgeStyle2 kind = BadgeStyle2.Badge)
    {
        _container = container;
        Label = label;
        Caption = caption;
        Glyph = glyph;
        Font = font;
        _kind = kind;
    }

    /// <summary>
    /// Gets the container style.
    /// </summary>
    public BadgeStyle GetContainer() => _container;

    /// <summary>
    /// Sets the container style.
    /// </summary>
    public void SetContainer(BadgeStyle container) => _container = container;

    /// <summary>
    /// Gets the label.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Gets the caption.
    /// </summary>
    public string? Caption { get; set; }

    /// <summary>
    /// Gets the font glyph.
    /// </summary>
    public string? Glyph { get; set; }

    /// <summary>
    /// Gets the rendered font family.
    /// </summary>
    public System.Windows.Media.FontFamily? Font { get; set; }

    /// <summary>
    /// Equality also compares this field. Derived members such as FontSize and Visibility take no
    /// part in it.
    /// </summary>
    private BadgeStyle2 _kind;

    /// <summary>
    /// Gets the kind.
    /// </summary>
    public BadgeStyle2 GetKind() => _kind;

    /// <summary>
    /// Sets the kind.
    /// </summary>
    public void SetKind(BadgeStyle2 kind) => _kind = kind;

    /// <summary>
    /// Gets the font size.
    /// </summary>
    public int FontSize
    {
        // Any kind other than the zero value of BadgeStyle2 gives size 10. Only the zero value
        // gives 12.
        get => GetKind() != default ? 10 : 12;
    }

    /// <summary>
    /// Gets the visibility of the rendered font.
    /// </summary>
    public System.Windows.Visibility Visibility
    {
        // The icon shows only when both the glyph and the font are set. If either is null, it
        // collapses.
        get => Glyph is null || Font is null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder(StringTable.Lookup(-274397710));
        builder.Append(StringTable.Lookup(-274346812));
        // AppendMembers always returns true, so a space always comes before the closing brace.
        if (AppendMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool AppendMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack when member
        // ToString calls nest deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274397727));
        builder.Append(GetContainer().ToString());
        builder.Append(StringTable.Lookup(-274398186));
        builder.Append((object)Label);
        builder.Append(StringTable.Lookup(-274398199));
        // A null caption appends nothing.
        builder.Append((object?)Caption);
        builder.Append(StringTable.Lookup(-274398175));
        builder.Append((object?)Glyph);
        builder.Append(StringTable.Lookup(-274398120));
        builder.Append((object?)Font);
        builder.Append(StringTable.Lookup(-274398089));
        builder.Append(GetKind().ToString());
        builder.Append(StringTable.Lookup(-274398101));
        builder.Append(Visibility.ToString());
        builder.Append(StringTable.Lookup(-274398076));
        builder.Append(FontSize.ToString());
        return true;
    }

    /// <summary>
    /// Deconstructs the badge.
    /// </summary>
    public void Deconstruct(
        out BadgeStyle container,
        out string label,
        out string? caption,
        out string? glyph,
        out System.Windows.Media.FontFamily? font,
        out BadgeStyle2 kind)
    {
        // The outputs follow the constructor's parameter order, so deconstructing and constructing
        // again round-trips.
        container = GetContainer();
        label = Label;
        caption = Caption;
        glyph = Glyph;
        font = Font;
        kind = GetKind();
    }
}
