using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// The Key numbers fix the wire layout. Renumbering them breaks exchange with peers built on the
/// old layout.
/// </summary>
[MessagePackObject]
public sealed class SessionTokenMessage : MessageBase2 {
	private readonly AuthenticationTicket session;

	private readonly Guid token;

	public SessionTokenMessage(AuthenticationTicket session, Guid token)
	{
		this.session	= session;
		this.token	= token;
	}

	[Key(0)]
	public AuthenticationTicket Session {
		get { return session; }
	}

	[Key(1)]
	public Guid Token {
		get { return token; }
	}
}
