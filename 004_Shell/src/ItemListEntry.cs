using MessagePack;

/// <summary>
/// An element of ItemListInfo; no code of the part reads one, so it carries no member.
/// </summary>
[MessagePackObject]
public sealed class ItemListEntry
{
}
