using MessagePack;

/// <summary>
/// An element of QueryResponse's Edges and Warnings; no code of the part reads one, so it carries
/// no member.
/// </summary>
[MessagePackObject]
public sealed class EdgeItem
{
}
