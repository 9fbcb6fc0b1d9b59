/*
 * Authenticates by sending a mechanism name and a token given at construction, both passed through
 * unchanged, and waits for no challenge. An authenticated response sets the shared loopback
 * identity, and every response replaces the exposed permission. Reauthentication clears the
 * identity and resends the same mechanism and token.
 */
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	class BlipClientAuthenticationHandlerToken : IBlipClientAuthenticationHandler
	{
		private Action<BlipAuthenticateMessageToService> _sendAuth;

		private Action<BlipAuthenticateRespondToChallengeMessageToService> _sendChallenge;

		private readonly string _mechanism;

		private readonly string _token;

		/// <summary>
		/// Neither value is checked here; whatever is passed goes into every authentication
		/// message.
		/// </summary>
		public BlipClientAuthenticationHandlerToken(string mechanism, string token)
		{
			_mechanism = mechanism;

			_token = token;
		}

		public void SendInitialAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			HandleSendAuthentication(sendAuth, sendChallenge);
		}

		private void HandleSendAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			_sendAuth = sendAuth;
			_sendChallenge = sendChallenge;

			// Prompt for a mechanism.
			_sendAuth(new BlipAuthenticateMessageToService(
				_mechanism,
				_token
			));
		}

		// Received a challenge.
		public void ReceivedChallenge(BlipAuthenticationChallengeMessageFromService challenge)
		{
		}

		public void ReceivedResponse(BlipAuthenticationResponseMessageFromService response)
		{
			// Stored on every response, so a failed response can replace an earlier permission.
			_permissionMutableCurrentValue.Update(response.ActivePermission);

			if (response.Authenticated)
			{
				// Authenticated! Now you can start sending/receiving messages.

				_effectiveIdentity.Update(BlipClientAuthenticationLoopbackIdentity.Shared);
			}
		}

		private readonly MutableCurrentValue<IBlipClientAuthenticationIdentity> _effectiveIdentity = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);

		public ICurrentValue<IBlipClientAuthenticationIdentity> CurrentEffectiveAuthenticationIdentity => _effectiveIdentity.CurrentValue;

		private readonly MutableCurrentValue<AuthenticationTicketUserPermission?> _permissionMutableCurrentValue = new MutableCurrentValue<AuthenticationTicketUserPermission?>(null);

		public ICurrentValue<AuthenticationTicketUserPermission?> CurrentPermission => _permissionMutableCurrentValue.CurrentValue;

		/// <summary>
		/// Never emits, because this handler has no tickets to invalidate.
		/// </summary>
		public IObservable<Guid> InvalidatedTicketIDs { get; } = Observable.Never<Guid>();

		public void ArrangeReauthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse)
		{
			// Cleared before resending, so the identity stays absent until the server accepts
			// again.
			_effectiveIdentity.Update(null);

			HandleSendAuthentication(sendAuth, sendChallengeResponse);
		}
	}
}
