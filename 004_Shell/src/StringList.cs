/*
 * Wraps a read-only list of strings for MessagePack serialization at key 0.
 */
using System;
using System.Collections.Generic;
using MessagePack;

[MessagePackObject(false)]
public sealed class StringList
{
    public StringList(IReadOnlyList<String> names)
    {
        Names = names;
    }

    [Key(0)]
    public IReadOnlyList<String> Names
    {
        get;
    }
}
