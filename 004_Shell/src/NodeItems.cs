/*
 * Groups a node's GUID and name with its filter entries. JoinedNames builds one string from the
 * Name of each entry, in list order. The separator comes from a string-table lookup. An empty list
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class NodeItems
{
    public NodeItems(Guid nodeID, String name, IReadOnlyList<FilterEntry> items)
    {
        NodeID = nodeID;
        Name = name;
        _items = items;
    }

    public Guid NodeID
    {
        get;
    }

    public String Name
    {
        get;
    }

    public IReadOnlyList<FilterEntry> GetItems()
    {
        return _items;
    }

    private readonly IReadOnlyList<FilterEntry> _items;

    public String JoinedNames => String.Join(StringTable.Lookup(-274365808), GetItems().Select(item => item.Name));
}
