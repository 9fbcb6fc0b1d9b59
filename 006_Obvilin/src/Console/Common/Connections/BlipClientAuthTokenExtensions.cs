/*
 * Turns an account's stream of stored authentication tickets into a stream of client
 * authentication handlers. Each ticket change is handled under a lock: with no ticket, a local
 * fallback handler or null is published; with the same identity as before, only the ticket is
 * pushed into the existing handler; with a new identity, a fresh replaceable handler is built and
 * published. Tickets that handler reports as invalidated are passed back to the source.
 */
using System;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common.Connections
{
	internal static class BlipClientAuthTokenExtensions
	{
		public static ICurrentValue<IBlipClientAuthenticationHandler> GetClientAuthenticationHandlersForAccountID( this IStoredAuthenticationTokenPerAccountIDSource authenticationTokenPerAccountIDSource, Guid accountID, bool attemptLocal, bool fromLoopback )
		{
			var currentValue =
				authenticationTokenPerAccountIDSource
					.GetAuthTicketForAccount(accountID);

			var locker = new object();
			var mutableHandlers = new MutableCurrentValue<IBlipClientAuthenticationHandler>();
			var mutableAuthTicketInformation = new MutableCurrentValue<AuthenticationTicketInformation>();

			IBlipClientAuthenticationIdentity prevIdentity = null;
			currentValue
				.Subscribe(t =>
				{
					lock (locker)
					{
						if (!t.HasValue)
						{
							mutableAuthTicketInformation?.Update(null);
							mutableAuthTicketInformation = default;
							prevIdentity = null;
							if (attemptLocal)
							{
								IBlipClientAuthenticationHandler handler = fromLoopback ? new BlipClientAuthenticationHandlerLoopback() : new BlipClientAuthenticationHandlerToken("setup", "");
								mutableHandlers.Update(handler);
							}
							else
							{
								mutableHandlers.Update(null);
							}
							return;
						}

						// With an unchanged identity the existing handler stays published and
						// reads the new ticket through the shared mutable value, so subscribers to
						// the handler stream see no change.
						if (prevIdentity == t.Value.identity)
						{
							mutableAuthTicketInformation.Update(t.Value.ticketInformation);
							return;
						}

						// A new identity gets a new mutable ticket value, so the replaced handler
						// no longer receives updates. Its invalidation subscription stays
						// attached.
						mutableAuthTicketInformation = new MutableCurrentValue<AuthenticationTicketInformation>(t.Value.ticketInformation);
						var newReplaceableHandler = new
							BlipClientAuthenticationHandlerAuthenticationTicketReplaceable(mutableAuthTicketInformation.CurrentValue, t.Value.identity);
						mutableHandlers.Update(newReplaceableHandler);
						newReplaceableHandler.InvalidatedTicketIDs.Subscribe(ticketID => authenticationTokenPerAccountIDSource.NoteInvalidatedTicket(ticketID));

						prevIdentity = t.Value.identity;
					}
				});

			return mutableHandlers.CurrentValue;
		}

	}
}
