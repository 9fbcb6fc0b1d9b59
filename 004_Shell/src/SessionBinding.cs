using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// Immutable message; MessagePack writes fields by integer key, so Key numbers must stay fixed for
/// peers to read old payloads.
/// </summary>
[MessagePackObject(false)]
public sealed class SessionBinding : MessageBase2
{
    private readonly AuthenticationTicket node;
    private readonly Guid sessionId;

    public SessionBinding(AuthenticationTicket a, Guid b)
    {
        node = a;
        sessionId = b;
    }

    [Key(0)]
    public AuthenticationTicket Node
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
