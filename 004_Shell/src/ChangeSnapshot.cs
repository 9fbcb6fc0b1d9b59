using System.Collections.Generic;
using MessagePack;

/// <summary>
/// The items of one snapshot of a changing collection, as sent on the wire.
/// </summary>
[MessagePackObject(false)]
public sealed class ChangeSnapshot<T>
{
    public ChangeSnapshot(IReadOnlyList<T> items)
    {
        Items = items;
    }

    [Key(0)]
    public IReadOnlyList<T> Items { get; }
}
