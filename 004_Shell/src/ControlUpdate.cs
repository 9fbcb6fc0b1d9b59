using MessagePack;

/// <summary>
/// A ServiceMessage of the union (ServiceMessage.cs); no code of the part sends or reads one, so it
/// carries no member.
/// </summary>
[MessagePackObject]
public sealed class ControlUpdate : ServiceMessage
{
}
