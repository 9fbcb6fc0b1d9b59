/*
 * Routes each incoming service message either to the current authentication handler or to the
 * downstream handler, and lets that authentication handler be swapped at any time. Change cancels
 * the previous handler's token, resets the published identity to null, takes the new handler's
 * permission, and forwards the new handler's identities. Two OnceSender gates decide when the
 * handler may send an authentication or a challenge response. A connection becoming ready, a
 * response or a shunned message each arm the authentication gate. A challenge arms the
 * challenge-response gate. WhenSuccessfullyAuthenticated callbacks run each time a non-null
 * identity is published.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	internal class BlipClientSerialAuthenticationHandler : IBlipClientSerialAuthenticationHandler
	{
		(IBlipClientAuthenticationHandler Handler, CancellationTokenSource Cancel)? _currentHandlerWithCancel;
		private readonly IBlipMessageHandlerTransport _transport;
		private readonly Func<BlipMessageFromService, Task> _downstreamMessageHandler;
		private readonly object _lock = new object();
		/// <summary>
		/// Reset to null on each Change, so callers see no identity until the new handler publishes
		/// one.
		/// </summary>
		private readonly IMutableCurrentValue<IBlipClientAuthenticationIdentity> _currentlyAuthenticated = new MutableCurrentValue<IBlipClientAuthenticationIdentity>(null);
		/// <summary>
		/// Change passes each new handler's CurrentPermission to Succeed, so EffectivePermission
		/// follows whichever handler is current.
		/// </summary>
		private readonly SerialCurrentValue<AuthenticationTicketUserPermission?> _effectivePermission = new SerialCurrentValue<AuthenticationTicketUserPermission?>(default(AuthenticationTicketUserPermission?), null);
		/// <summary>
		/// Holds only the current handler's identity subscription. Change clears it before
		/// subscribing to the new handler.
		/// </summary>
		private readonly System.Reactive.Disposables.CompositeDisposable _handlerDisposables = new System.Reactive.Disposables.CompositeDisposable();
		/// <summary>
		/// Before the first Change, every message goes straight to the downstream handler.
		/// </summary>
		private Func<BlipMessageFromService, Func<BlipMessageFromService, Task>, Task> _messageHandler = async (msg, next) =>
		{
			await next(msg);
		};
		public ICurrentValue<AuthenticationTicketUserPermission?> EffectivePermission => _effectivePermission;

		public BlipClientSerialAuthenticationHandler(IBlipMessageHandlerTransport transport, Func<BlipMessageFromService, Task> downstreamMessageHandler)
		{
			_transport = transport;
			_downstreamMessageHandler = downstreamMessageHandler;
		}

		/// <summary>
		/// Null updates, such as the reset done by Change, are skipped. A re-authentication after a
		/// Change therefore runs the callback again.
		/// </summary>
		public void WhenSuccessfullyAuthenticated(Func<IBlipMessageHandlerTransport, IBlipClientAuthenticationIdentity, Task> whenAuth)
		{
			_currentlyAuthenticated.Subscribe(async auth =>
			{
				if (auth != null)
				{
					var authVal = auth;
					await whenAuth(_transport, authVal);
				}
			});
		}

		public void Change(IBlipClientAuthenticationHandler newHandler)
		{
			// Its token reaches WhenConnectionReady and the identity filter below. Cancelling it
			// on the next Change silences both for this handler.
			var newCancel = new CancellationTokenSource();
			lock(this._lock)
			{
				if (this._currentHandlerWithCancel.HasValue)
				{
					this._currentHandlerWithCancel.Value.Cancel.Cancel();
				}
				_currentHandlerWithCancel = (newHandler, newCancel);
				this._currentlyAuthenticated.Update(null);
				this._effectivePermission.Succeed(newHandler.CurrentPermission);
				this._handlerDisposables.Clear();
				var subscription = newHandler.CurrentEffectiveAuthenticationIdentity.Subscribe(id =>
				{
					// Drops identities that arrive after this handler has been replaced.
					if (!newCancel.IsCancellationRequested)
					{
						_currentlyAuthenticated.Update(id);
					}
				});
				this._handlerDisposables.Add(subscription);
			}

			var onceSendAuth = new OnceSender<BlipAuthenticateMessageToService>(auth =>
			{
				this._transport.EnqueueMessage(auth);
			});
			// Throws when the handler sends without a preceding arm, or sends a second time for
			// the same arm.
			Action<BlipAuthenticateMessageToService> sendAuth = auth =>
			{
				if (!onceSendAuth.Invoke(auth))
				{
					throw new InvalidOperationException("Not valid to send authentication now");
				}
			};
			var onceSendChallengeResponse = new OnceSender<BlipAuthenticateRespondToChallengeMessageToService>(challengeResponse =>
			{
				this._transport.EnqueueMessage(challengeResponse);
			});
			Action<BlipAuthenticateRespondToChallengeMessageToService> sendChallengeResponse = challengeResponse =>
			{
				if (!onceSendChallengeResponse.Invoke(challengeResponse))
				{
					throw new InvalidOperationException("Not valid to send challenge response now");
				}
			};
			// A challenge allows one challenge response. A response allows one new authentication.
			// A shunned message withdraws any pending challenge response, allows one
			// authentication, and asks the handler to reauthenticate.
			this._messageHandler = async (msg, next) =>
			{
				if (msg is BlipAuthenticationChallengeMessageFromService challenge)
				{
					onceSendChallengeResponse.Arm();
					newHandler.ReceivedChallenge(challenge);
				}
				else if (msg is BlipAuthenticationResponseMessageFromService resp)
				{
					onceSendAuth.Arm();
					newHandler.ReceivedResponse(resp);
				}
				else if (msg is BlipAuthenticationShunnedMessageFromService)
				{
					onceSendChallengeResponse.EnsureDisarmed();
					onceSendAuth.Arm();
					newHandler.ArrangeReauthentication(sendAuth, sendChallengeResponse);
				}
				else
				{
					await next(msg);
				}
			};
			// Runs on every connection-ready event until this handler's token is cancelled, so
			// each reconnect starts a fresh authentication.
			this._transport.WhenConnectionReady(async () =>
			{
				// New connection
				onceSendChallengeResponse.EnsureDisarmed();
				onceSendAuth.Arm();
				newHandler.SendInitialAuthentication(sendAuth, sendChallengeResponse);
			}, newCancel.Token);
		}

		public async Task Handle(BlipMessageFromService msg)
		{
			await this._messageHandler(msg, this._downstreamMessageHandler);
		}

		/// <summary>
		/// Wraps an action so that Invoke performs it only when the flag's Get reports true. Arm
		/// sets the flag, and EnsureDisarmed reads it through Get and discards the result.
		/// </summary>
		private class OnceSender<T>
		{
			readonly Action<T> _action;
			readonly SingleUseFlag _singleUseFlag;
			private readonly object _lock = new object();
			public OnceSender(Action<T> action)
			{
				_action = action;
				_singleUseFlag = new SingleUseFlag(_lock);
			}

			public void Arm() => this._singleUseFlag.Set();
			public void EnsureDisarmed() => this._singleUseFlag.Get();
			public bool Invoke(T item)
			{
				if (_singleUseFlag.Get())
				{
					_action.Invoke(item);
					return true;
				}
				return false;
			}
		}
	}
}
