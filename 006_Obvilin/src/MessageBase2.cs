using MessagePack;

/// <summary>
/// Base of the plain MessagePack messages that the service and the console exchange with the
/// backend; nothing is read through it, so it lists no union members.
/// </summary>
[MessagePackObject(false)]
public abstract class MessageBase2
{
    protected MessageBase2()
    {
    }
}
