/*
 * Carries a read-only list of Listing items as a MessagePack record under key 0.
 */
using System.Collections.Generic;
using MessagePack;

[MessagePackObject(false)]
public sealed class ItemList

    : RecordBase

{
    public ItemList(IReadOnlyList<Listing> items) => Items = items;

    [Key(0)]
    public IReadOnlyList<Listing> Items
    {
        get;
    }
}
