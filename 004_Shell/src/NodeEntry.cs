using System;

/// <summary>
/// A node's name as one source reports it: the node and its own name, and a name that overrides
/// it when one is set.
/// </summary>
public sealed record NodeEntry(NodeEntry.NameDetails Details)
{
    public sealed record NameDetails(PrimaryName Primary, OverrideName? Override);

    public sealed record PrimaryName(Guid NodeId, string Name);

    public sealed record OverrideName(string Value);
}
