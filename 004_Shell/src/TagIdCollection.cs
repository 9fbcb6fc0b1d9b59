using MessagePack;
using System;
using System.Collections.Generic;

[MessagePackObject]
public sealed class TagIdCollection
    : MessageBase2
{
    private readonly IReadOnlyList<Guid> tagIds;

    public TagIdCollection(IReadOnlyList<Guid> tagIds)
    {
        this.tagIds = tagIds;
    }

    /// <summary>
    /// Serialized by MessagePack as array index 0; changing the key breaks existing data.
    /// </summary>
    [Key(0)]
    public IReadOnlyList<Guid> TagIds => tagIds;
}
