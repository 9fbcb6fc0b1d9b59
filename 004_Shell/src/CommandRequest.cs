using MessagePack;

/// <summary>
/// The Listing of union tag 0 (LicenseGroupInfo is tag 1); no code of the part reads one, so it
/// carries no member.
/// </summary>
[MessagePackObject]
public sealed class CommandRequest : Listing
{
}
