using MessagePack;

/// <summary>
/// Base of the messages that travel over the relay link and are handed on through value
/// notifiers.
/// </summary>
[MessagePackObject]
public abstract class UnionMessage
{
}
