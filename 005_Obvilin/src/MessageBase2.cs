using MessagePack;

/// <summary>
/// Base of the MessagePack messages exchanged with the backend: no members and no union; each
/// message is written and read as its own type.
/// </summary>
[MessagePackObject(false)]
public abstract class MessageBase2
{
    protected MessageBase2()
    {
    }
}
