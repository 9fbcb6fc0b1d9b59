using System;
using MessagePack;

/// <summary>
/// Immutable message; MessagePack writes fields by integer key, so Key numbers must stay fixed for
/// peers to read old payloads.
/// </summary>
[MessagePackObject(false)]
public sealed class SessionBinding : MessageBase2
{
    private readonly NodeRef node;
    private readonly Guid sessionId;

    public SessionBinding(NodeRef a, Guid b)
    {
        node = a;
        sessionId = b;
    }

    [Key(0)]
    public NodeRef Node
    {
        get
        {
            return node;
        }
    }

    [Key(1)]
    public Guid SessionId
    {
        get
        {
            return sessionId;
        }
    }
}
