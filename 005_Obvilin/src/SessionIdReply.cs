using MessagePack;
using System;

/// <summary>
/// Same layout as SessionIdRequest; kept as a separate type.
/// </summary>
[MessagePackObject]
public sealed class SessionIdReply : PayloadBase
{
    private readonly Guid _sessionId;

    public SessionIdReply(Guid sessionId)
    {
        _sessionId = sessionId;
    }

    [Key(0)]
    public Guid SessionId
    {
        get { return _sessionId; }
    }
}
