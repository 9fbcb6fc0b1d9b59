using System;

/// <summary>
/// Pairs a session id with its session; the id is stored separately and is not checked against the
/// session's own id.
/// </summary>
internal sealed class SessionHandle
{
   private readonly Guid _sessionId;
   private readonly ClientSession _session;

   public SessionHandle(Guid a, ClientSession b)
   {
      _sessionId = a;
      _session = b;
   }
   public Guid GetSessionId() => _sessionId;
   public ClientSession GetSession() => _session;
}
