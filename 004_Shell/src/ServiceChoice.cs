using MessagePack;

/// <summary>
/// One of the choices a SelectionMessage offers; no code of the part reads one, so it carries no
/// member.
/// </summary>
[MessagePackObject]
public sealed class ServiceChoice
{
}
