using System;
using MessagePack;

/// <summary>
/// One group of a resource group snapshot.
/// </summary>
[MessagePackObject]
public sealed class GroupItem
{
    public GroupItem(Guid id, string name)
    {
        ID = id;
        Name = name;
    }

    [Key(0)]
    public Guid ID { get; }

    [Key(1)]
    public string Name { get; }
}
