using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// The payload is serialized at key 2, after the session and identifier. The key numbers define the
/// serialized order.
/// </summary>
[MessagePackObject]
public sealed class SessionEventMessage : MessageBase2 {
	private readonly AuthenticationTicket session;

	private readonly Guid identifier;

	private readonly BucketScope payload;

	public SessionEventMessage(AuthenticationTicket session, Guid identifier, BucketScope payload)
	{
		this.session	= session;
		this.identifier	= identifier;
		this.payload	= payload;
	}

	[Key(0)]
	public AuthenticationTicket Session {
		get { return session; }
	}

	[Key(1)]
	public Guid Identifier {
		get { return identifier; }
	}

	[Key(2)]
	public BucketScope Payload {
		get { return payload; }
	}
}
