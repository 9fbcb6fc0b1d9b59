/*
 * Authenticates a relay client with a ticket taken from a shared current value. It waits for the
 * first non-null ticket, then sends the ticket's bytes Base64-encoded under the
 * authentication-ticket mechanism. Each start or reauthentication begins a new attempt tagged with
 * a fresh GUID, drops the previous ticket subscription and ignores tickets that arrive late for
 * older attempts. Responses update the exposed permission and identity. An invalidated response
 * publishes the ID of the last sent ticket once.
 */
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.Console.Common
{
	class BlipClientAuthenticationHandlerAuthenticationTicketReplaceable : IBlipClientAuthenticationHandler
	{
		private readonly object _lock = new object();

		private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

		private readonly ICurrentValue<AuthenticationTicketInformation> _authenticationTickets;

		private readonly IBlipClientAuthenticationIdentity _authenticationIdentity;

		private Action<BlipAuthenticateMessageToService> _sendAuth;

		private Action<BlipAuthenticateRespondToChallengeMessageToService> _sendChallenge;

		private const string _mechanism = "authentication-ticket";

		/// <summary>
		/// ID of the ticket most recently sent. The first invalidated response takes it and resets
		/// it to null, so a repeated invalidation publishes nothing.
		/// </summary>
		private Guid? _lastAttemptedTicketID;

		/// <summary>
		/// Tags the newest attempt; a ticket callback whose captured ID differs from this belongs
		/// to a superseded attempt and sends nothing.
		/// </summary>
		private Guid _currSendAuthID;

		/// <summary>
		/// Late subscribers receive every ID invalidated within the last minute.
		/// </summary>
		private readonly ReplaySubject<Guid> _invalidatedTicketIDsSubject = new ReplaySubject<Guid>(TimeSpan.FromMinutes(1));

		public IObservable<Guid> InvalidatedTicketIDs => _invalidatedTicketIDsSubject.AsObservable();

		public BlipClientAuthenticationHandlerAuthenticationTicketReplaceable(ICurrentValue<AuthenticationTicketInformation> authenticationTickets, IBlipClientAuthenticationIdentity authenticationIdentity)
		{
			_authenticationTickets = authenticationTickets;

			_authenticationIdentity = authenticationIdentity;
		}

		public void SendInitialAuthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			SendAuthenticationAsSoonAsTicketIsAvailable(sendAuth, sendChallenge);
		}

		private void SendAuthenticationAsSoonAsTicketIsAvailable(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallenge)
		{
			Guid sendAuthID;

			lock (_lock)
			{
				sendAuthID = Guid.NewGuid();
				_currSendAuthID = sendAuthID;

				// Clear disposes the previous attempt's subscription, so an older wait cannot fire
				// once it has been replaced; the GUID check below still covers a callback that is
				// already running.
				_compositeDisposable.Clear();

				_sendAuth = sendAuth;
				_sendChallenge = sendChallenge;

				// Only the first non-null ticket is used in each attempt, so later ticket changes
				// cause no new send until the next reauthentication.
				var d = _authenticationTickets.AsObservable()
					.Where(t => t != null)
					.FirstAsync()
					.Subscribe(tick => {

						Action actionToPerform;
						// If the observable emits during Subscribe, this callback runs on the same
						// thread while the outer lock is held; Monitor locks are reentrant, so it
						// does not deadlock.
						lock (_lock)
						{
							if (_currSendAuthID != sendAuthID)
							{
								// Send auth after reauthentication has come in
								return;
							}

							_lastAttemptedTicketID = tick.Data.TicketID;

							var bytesRepresentation = tick.BytesRepresentation;

							var encoded = Convert.ToBase64String(bytesRepresentation);

							var decoded = Convert.FromBase64String(encoded);

							// The lambda reads the _sendAuth field when it is invoked, not when it
							// is built.
							actionToPerform = () => _sendAuth(new BlipAuthenticateMessageToService(_mechanism, encoded));
						}

						// The send runs after the lock is released, so the callback does not run
						// with the lock held.
						actionToPerform();
					});

				_compositeDisposable.Add(d);
			}
		}

		public void ReceivedChallenge(BlipAuthenticationChallengeMessageFromService challenge)
		{
		}

		public void ReceivedResponse(BlipAuthenticationResponseMessageFromService response)
		{
			// Permission is taken from every response, whether authenticated or not.
			_permissionMutableCurrentValue.Update(response.ActivePermission);

			if (response.Authenticated)
			{
				// Identity is set only on success; a failed response leaves any earlier identity
				// in place.
				_effectiveIdentity.Update(_authenticationIdentity);
			}

			if (response.Invalidated)
			{
				var ticketIdToInvalidate = Guid.Empty;

				lock (_lock)
				{
					if (_lastAttemptedTicketID is Guid lastAttemptedTicketId)
					{
						_lastAttemptedTicketID = null;
						ticketIdToInvalidate = lastAttemptedTicketId;
					}
				}

				if (ticketIdToInvalidate != Guid.Empty)
				{
					_invalidatedTicketIDsSubject.OnNext(ticketIdToInvalidate);
				}
			}
		}

		private readonly MutableCurrentValue<IBlipClientAuthenticationIdentity> _effectiveIdentity = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);

		public ICurrentValue<IBlipClientAuthenticationIdentity> CurrentEffectiveAuthenticationIdentity => _effectiveIdentity.CurrentValue;

		private readonly MutableCurrentValue<AuthenticationTicketUserPermission?> _permissionMutableCurrentValue = new MutableCurrentValue<AuthenticationTicketUserPermission?>(null);

		public ICurrentValue<AuthenticationTicketUserPermission?> CurrentPermission => _permissionMutableCurrentValue.CurrentValue;

		public void ArrangeReauthentication(Action<BlipAuthenticateMessageToService> sendAuth, Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse)
		{
			_effectiveIdentity.Update(null);

			SendAuthenticationAsSoonAsTicketIsAvailable(sendAuth, sendChallengeResponse);
		}
	}
}
