/// <summary>
/// Immutable pairing of an access level with its display label.
/// </summary>
internal sealed class PermissionOption
{
    private readonly Shell.AccessLevel value;
    private readonly string label;

    public PermissionOption(Shell.AccessLevel value, string label)
    {
        this.value = value;
        this.label = label;
    }

    public Shell.AccessLevel Value => value;

    public string Label => label;
}
