/*
 * Authenticates with the loopback mechanism by sending it with an empty payload, with no further
 * exchange. Challenges are ignored. An authenticated response sets the shared loopback identity,
 * and every response replaces the exposed permission. Reauthentication stores the new send
 * callbacks, clears the identity and resends the same message; no ticket IDs are ever invalidated.
 */
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	class BlipClientAuthenticationHandlerLoopback : IBlipClientAuthenticationHandler
	{
		private Action<BlipAuthenticateMessageToService> _sendAuth;

		private Action<BlipAuthenticateRespondToChallengeMessageToService> _sendChallenge;

		private const string _loopbackMechanism = "loopback";

		public void SendInitialAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			HandleSendAuthentication(sendAuth, sendChallenge);
		}

		/// <summary>
		/// Sends at once: unlike the ticket handler there is nothing to wait for, so the message
		/// goes out on the caller's thread.
		/// </summary>
		private void HandleSendAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			_sendAuth = sendAuth;
			_sendChallenge = sendChallenge;

			// Start authentication process.

			// Prompt for a mechanism.
			_sendAuth(new BlipAuthenticateMessageToService(
				_loopbackMechanism,
				""
			));

			// Wait for challenges.
		}

		// Received a challenge.
		public void ReceivedChallenge(BlipAuthenticationChallengeMessageFromService challenge)
		{
		}

		public void ReceivedResponse(BlipAuthenticationResponseMessageFromService response)
		{
			// ActivePermission is stored even when the response is not authenticated, so a failed
			// response can replace a permission set earlier.
			_permissionMutableCurrentValue.Update(response.ActivePermission);

			if (response.Authenticated)
			{
				// A response that is not authenticated leaves the current identity unchanged.
				_effectiveIdentity.Update(BlipClientAuthenticationLoopbackIdentity.Shared);
			}
		}

		/// <summary>
		/// Never emits or completes, because this mechanism uses no tickets.
		/// </summary>
		public IObservable<Guid> InvalidatedTicketIDs { get; } = Observable.Never<Guid>();

		/// <summary>
		/// Like the other handlers, this one starts with no identity until an authenticated response arrives.
		/// ArrangeReauthentication clears it.
		/// </summary>
		private readonly MutableCurrentValue<IBlipClientAuthenticationIdentity> _effectiveIdentity = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);

		public ICurrentValue<IBlipClientAuthenticationIdentity> CurrentEffectiveAuthenticationIdentity => _effectiveIdentity.CurrentValue;

		private readonly MutableCurrentValue<AuthenticationTicketUserPermission?> _permissionMutableCurrentValue = new MutableCurrentValue<AuthenticationTicketUserPermission?>(null);

		public ICurrentValue<AuthenticationTicketUserPermission?> CurrentPermission => _permissionMutableCurrentValue.CurrentValue;

		public void ArrangeReauthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse)
		{
			// Clearing before resending means observers see no identity for a time, even if the
			// server accepts again.
			_effectiveIdentity.Update(null);

			HandleSendAuthentication(sendAuth, sendChallengeResponse);
		}

		private class LoopbackIdentity : IBlipClientAuthenticationIdentity
		{
			public static LoopbackIdentity Instance { get; } = new LoopbackIdentity();

			private LoopbackIdentity()
			{
			}

			public BlipClientAuthenticationIdentityType Type => BlipClientAuthenticationIdentityType.Loopback;

			public (Guid AccountID, string AccountWideName, string AuthenticationTicketInformation)? ObvilinAccount => null;

			public (Guid AccountID, string AccountUsername)? ObvilinAccountUser => null;
		}
	}
}
