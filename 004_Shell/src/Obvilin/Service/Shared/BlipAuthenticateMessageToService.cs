/*
 * Message that starts authentication by naming a mechanism and carrying a token, stored under
 * MessagePack keys 0 and 1.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAuthenticateMessageToService : BlipMessageToService
{
	public BlipAuthenticateMessageToService(String mechanism, String token)
	{
		Mechanism = mechanism;
		Token = token;
	}

	[Key(0)] public String Mechanism { get; }
	[Key(1)] public String Token { get; }
}
