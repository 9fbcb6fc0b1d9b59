/*
 * Provides one shared loopback identity that carries no account data.
 */
using System;

namespace Obvilin.Console.Common
{
	class BlipClientAuthenticationLoopbackIdentity : IBlipClientAuthenticationIdentity
	{
		public static BlipClientAuthenticationLoopbackIdentity Shared { get; } = new BlipClientAuthenticationLoopbackIdentity();

		private BlipClientAuthenticationLoopbackIdentity()
		{
		}

		public BlipClientAuthenticationIdentityType Type => BlipClientAuthenticationIdentityType.Loopback;

		/// <summary>
		/// Both account tuples have no setter and no initializer, so they always stay null.
		/// </summary>
		public (Guid AccountID, string AccountWideName, string AuthenticationTicketInformation)? ObvilinAccount { get; }

		public (Guid AccountID, string AccountUsername)? ObvilinAccountUser { get; }
	}
}
