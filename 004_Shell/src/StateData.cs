using MessagePack;

/// <summary>
/// The state a SessionState message carries; no code of the part reads one, so it carries no member.
/// </summary>
[MessagePackObject]
public sealed class StateData
{
}
