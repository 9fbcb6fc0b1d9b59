using MessagePack;
using System;

/// <summary>
/// Carries only a session id at key 0.
/// </summary>
[MessagePackObject]
public sealed class SessionIdRequest : PayloadBase
{
    private readonly Guid _sessionId;

    public SessionIdRequest(Guid sessionId)
    {
        _sessionId = sessionId;
    }

    [Key(0)]
    public Guid SessionId
    {
        get { return _sessionId; }
    }
}
