using MessagePack;

/// <summary>
/// Service record serialized by integer keys 0 to 4; changing a key number changes the wire format.
/// </summary>
[MessagePackObject]
public sealed class ServiceRecord
{
    /// <summary>
    /// Construct an instance of <see cref="ServiceRecord"/>.
    /// </summary>
    public ServiceRecord(System.Guid id, string name, string detail, ProjectOptions options, bool isEnabled)
    {
        // set up the properties we have
        Id = id;
        Name = name;
        Detail = detail;
        Options = options;
        IsEnabled = isEnabled;
    } // .ctor
    /// <summary>
    /// Keys identify fields on the wire; new fields need new unused keys.
    /// </summary>
    [Key(0)]
    public System.Guid Id { get; }
    [Key(1)]
    public string Name { get; }

    [Key(2)]
    public string Detail { get; }
    [Key(3)]
    public ProjectOptions Options { get; }

    [Key(4)]
    public bool IsEnabled { get; }
} // class ServiceRecord
