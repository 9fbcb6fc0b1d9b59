using System;
using MessagePack;

/// <summary>
/// One licence of a licence collection snapshot.
/// </summary>
[MessagePackObject]
public sealed class LicenseEntry
{
    public LicenseEntry(Guid id, string name)
    {
        ID = id;
        Name = name;
    }

    [Key(0)]
    public Guid ID { get; }

    [Key(1)]
    public string Name { get; }
}
