/// <summary>
/// A described resource: its text in the user's language, when there is one, and its plain
/// description.
/// </summary>
public sealed class ResourceDescriptor
{
    public string Locale { get; set; }

    public string Description { get; set; }
}
