/*
 * Serializable choice of guessing, explicit STARTTLS or implicit SSL for connection security.
 */
using System;

using Newtonsoft.Json;

namespace Obvilin.Client.Core
{
	[Serializable]
	public enum UseSSLMethod
	{
		InformedGuess,
		ExplicitSTARTTLS,
		ImplicitSSL
	}
}
