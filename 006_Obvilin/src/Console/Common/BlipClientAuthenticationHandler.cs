/*
 * Declares the client side of the blip authentication exchange. The handler sends the initial
 * authentication through caller-supplied callbacks, takes in the service's challenge and response
 * messages, and exposes the resulting identity, permission and invalidated ticket IDs as
 * observables.
 */
using System;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Obvilin.Service.Shared;
using Obvilin.RelayCommunicationCommon;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	internal interface IBlipClientAuthenticationHandler
	{
		void SendInitialAuthentication(Action<BlipAuthenticateMessageToService> sendAuth,
			Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge);

		void ReceivedChallenge(BlipAuthenticationChallengeMessageFromService challenge);
		void ReceivedResponse(BlipAuthenticationResponseMessageFromService response);

		ICurrentValue<IBlipClientAuthenticationIdentity> CurrentEffectiveAuthenticationIdentity { get; }
		IObservable<Guid> InvalidatedTicketIDs { get; }

		ICurrentValue<AuthenticationTicketUserPermission?> CurrentPermission { get; }


		/// <summary>
		/// Takes the same pair of send callbacks as SendInitialAuthentication.
		/// </summary>
		void ArrangeReauthentication(Action<BlipAuthenticateMessageToService> sendAuth,
			Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse);
	}

	/// <summary>
	/// ObvilinAccount and ObvilinAccountUser are each a nullable named tuple, read alongside Type.
	/// </summary>
	public interface IBlipClientAuthenticationIdentity
	{
		BlipClientAuthenticationIdentityType Type { get; }

		(Guid AccountID, string AccountWideName, string AuthenticationTicketInformation)? ObvilinAccount { get; }
		(Guid AccountID, string AccountUsername)? ObvilinAccountUser { get; }
	}
}
