/*
 * Authenticates with the fileLoopback mechanism by first sending the mechanism with an empty
 * payload. It then answers a challenge whose token names a local file by sending back that file's
 * UTF-8 text. An authenticated response sets the shared loopback identity, and reauthentication
 * clears the identity and starts the same exchange again. No ticket IDs are ever invalidated.
 */
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Text;

namespace Obvilin.Console.Common
{
	class BlipClientAuthenticationHandlerFileLoopback : IBlipClientAuthenticationHandler
	{
		private Action<BlipAuthenticateMessageToService> _sendAuth;

		private Action<BlipAuthenticateRespondToChallengeMessageToService> _sendChallenge;

		private const string _loopbackMechanism = "fileLoopback";

		public void SendInitialAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			HandleSendAuthentication(sendAuth, sendChallenge);
		}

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
			// Try to solve your particular challenge
			var challengeFilePath = challenge.ChallengeToken;

			// Only an existing path ending in .local-auth-challenge is read; any other challenge
			// returns without sending a reply.
			if (!challengeFilePath.EndsWith(".local-auth-challenge") || !File.Exists(challengeFilePath))
			{
				return;
			}

			// The whole file is read as UTF-8 text and sent unchanged as the challenge response.
			var fileContent = File.ReadAllText(challengeFilePath, Encoding.UTF8);

			_sendChallenge(new BlipAuthenticateRespondToChallengeMessageToService(
				fileContent
			));
		}

		public void ReceivedResponse(BlipAuthenticationResponseMessageFromService response)
		{
			// Permission is replaced on every response, including failed ones.
			_permissionMutableCurrentValue.Update(response.ActivePermission);

			if (response.Authenticated)
			{
				// A failed response does not clear an identity set earlier.
				_effectiveIdentity.Update(BlipClientAuthenticationLoopbackIdentity.Shared);
			}
		}

		public IObservable<Guid> InvalidatedTicketIDs { get; } = Observable.Never<Guid>();

		private readonly MutableCurrentValue<IBlipClientAuthenticationIdentity> _effectiveIdentity = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);

		public ICurrentValue<IBlipClientAuthenticationIdentity> CurrentEffectiveAuthenticationIdentity => _effectiveIdentity.CurrentValue;

		private readonly MutableCurrentValue<AuthenticationTicketUserPermission?> _permissionMutableCurrentValue = new MutableCurrentValue<AuthenticationTicketUserPermission?>(null);

		public ICurrentValue<AuthenticationTicketUserPermission?> CurrentPermission => _permissionMutableCurrentValue.CurrentValue;

		public void ArrangeReauthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse)
		{
			// The identity is cleared first, so observers see no identity until the next
			// authenticated response.
			_effectiveIdentity.Update(null);

			HandleSendAuthentication(sendAuth, sendChallengeResponse);
		}
	}
}
