/// <summary>
/// Immutable value paired with an optional label.
/// </summary>
public sealed class NamedValue
{
    private readonly string value;
    private readonly string? label;

    public NamedValue(string value, string? label)
    {
        this.value = value;
        this.label = label;
    }

    public string Value => value;

    public string? Label => label;
}
