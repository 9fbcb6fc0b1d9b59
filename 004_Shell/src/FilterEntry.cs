using MessagePack;

/// <summary>
/// One named entry of a node's item list.
/// </summary>
[MessagePackObject]
public sealed class FilterEntry
{
    public FilterEntry(string name)
    {
        Name = name;
    }

    [Key(0)]
    public string Name { get; }
}
