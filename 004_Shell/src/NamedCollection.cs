/*
 * MessagePack message holding a name and a read-only list of endpoint item view models under keys
 * 0 and 1. The list is stored by reference and is not copied.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using MessagePack;

[MessagePackObject(false)]
public sealed class NamedCollection : MessageBase2
{
    private readonly string name;
    private readonly IReadOnlyList<EndpointItemViewModel> members;

    public NamedCollection(string name, IReadOnlyList<EndpointItemViewModel> members)
    {
        this.name = name;
        this.members = members;
    }

    [MessagePack.Key((byte)0)]
    public string Name
    {
        get
        {
            return this.name;
        }
    }

    [MessagePack.Key((byte)1)]
    public IReadOnlyList<EndpointItemViewModel> Members
    {
        get
        {
            return this.members;
        }
    }
}
