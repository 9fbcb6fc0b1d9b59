using MessagePack;

/// <summary>
/// An item of SnapshotBundle (key 0); no code of the part reads one, so it carries no member.
/// </summary>
[MessagePackObject]
public sealed class SnapshotItem
{
}
