using MessagePack;

// Messages of the peer link that the PayloadBase union names and no file holds. No code builds
// or reads them, so they carry no fields; each keeps its union key so the others read unchanged.

[MessagePackObject]
public sealed class HandshakeMessage : PayloadBase
{
}

[MessagePackObject]
public sealed class AddRequest : PayloadBase
{
}

[MessagePackObject]
public sealed class AckMessage : PayloadBase
{
}

[MessagePackObject]
public sealed class QueryRequest : PayloadBase
{
}

[MessagePackObject]
public sealed class ResumeRequest : PayloadBase
{
}

[MessagePackObject]
public sealed class ConnectionUnion : PayloadBase
{
}

/// <summary>
/// One interaction of an InteractionBatch; no code builds or reads its contents.
/// </summary>
[MessagePackObject]
public sealed class BatchItem
{
}

/// <summary>
/// The settings a peer session was opened with (SessionRecord, ScopedRecord); no code builds or
/// reads its contents.
/// </summary>
[MessagePackObject]
public sealed class SessionConfig
{
}

/// <summary>
/// One token of a session record or account snapshot; no code builds or reads its contents.
/// </summary>
[MessagePackObject]
public sealed class SessionToken
{
}
