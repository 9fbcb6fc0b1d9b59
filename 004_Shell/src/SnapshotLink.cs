using MessagePack;

/// <summary>
/// A link of SnapshotBundle (key 1); no code of the part reads one, so it carries no member.
/// </summary>
[MessagePackObject]
public sealed class SnapshotLink
{
}
