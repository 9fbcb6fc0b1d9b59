/*
 * Wires a BlipMessageHandler to a transport. HandleMessages builds the serial authentication
 * handler and swaps in each non-null authentication handler the BlipMessageHandler publishes. It
 * also starts a background loop that feeds every incoming transport message through that handler.
 * HandlePostAuth attaches the work done after each successful authentication.
 */
using System;
using System.Threading.Tasks;
using Obvilin.Console.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	internal class BlipMessageHandling
	{
		public static IBlipClientSerialAuthenticationHandler HandleMessages(BlipMessageHandler handler, IBlipMessageHandlerTransport transport)
		{
			var serialAuth = new BlipClientSerialAuthenticationHandler(transport, handler?.IncomingMessageHandler);
			
			handler?.ClientAuthCurrentValue.Subscribe(auth =>
			{
				if (auth != null)
				{
					serialAuth.Change(auth);
				}
			});
			// Without a downstream handler no read loop starts, so incoming messages are never
			// consumed.
			if (handler?.IncomingMessageHandler != null)
			{
				Task.Run(async () =>
				{
					await foreach (var msgFromService in transport.IncomingMessages)
					{
						await serialAuth.Handle(msgFromService);
					}
				});
			}

			return serialAuth;
		}

		public static void HandlePostAuth(IBlipClientSerialAuthenticationHandler authHandler, Action<IBlipClientAuthenticationIdentity> whenAuthenticated)
		{
			authHandler.WhenSuccessfullyAuthenticated(async (transport, identity) =>
			{
				whenAuthenticated(identity);
				// Subscriptions to Metric and then Observation are sent after every
				// authentication, each awaited in turn.
				await transport.EnqueueMessage(new BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType.Metric));
				await transport.EnqueueMessage(new BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType.Observation));
			});
		}
	}
}
