/*
 * Message carrying the answer to an authentication challenge as a single MessagePack string field.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAuthenticateRespondToChallengeMessageToService : BlipMessageToService
{
	public BlipAuthenticateRespondToChallengeMessageToService(String challengeResponse)
	{
		ChallengeResponse = challengeResponse;
	}

	[Key(0)] public String ChallengeResponse { get; }
}
