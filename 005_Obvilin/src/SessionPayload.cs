using System;
using MessagePack;

/// <summary>
/// Serialized as an array keyed by the Key indexes, so reordering keys breaks existing data.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed class SessionPayload : PayloadBase
{
	private readonly Guid sessionId;
	private readonly byte[] payload;

	public SessionPayload(Guid sessionId, byte[] payload)
	{
		this.sessionId = sessionId;
		this.payload = payload;
	}

	[Key(0)]
	public Guid SessionId { get { return this.sessionId; } }

	[Key(1)]
	public byte[] Payload { get { return this.payload; } }
}
