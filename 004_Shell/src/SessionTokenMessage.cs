using System;
using MessagePack;

/// <summary>
/// The Key numbers fix the wire layout. Renumbering them breaks exchange with peers built on the
/// old layout.
/// </summary>
[MessagePackObject]
public sealed class SessionTokenMessage : MessageBase2 {
	private readonly NodeRef session;

	private readonly Guid token;

	public SessionTokenMessage(NodeRef session, Guid token)
	{
		this.session	= session;
		this.token	= token;
	}

	[Key(0)]
	public NodeRef Session {
		get { return session; }
	}

	[Key(1)]
	public Guid Token {
		get { return token; }
	}
}
