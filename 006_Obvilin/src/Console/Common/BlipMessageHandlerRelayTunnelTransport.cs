/*
 * Carries Blip messages through a relay tunnel. Outgoing messages are MessagePack-serialized and
 * wrapped in a TunneledBlipMessage for the dispatcher. Incoming tunnel payloads are decoded by a
 * BlipFramer and queued in an unbounded channel, which IncomingMessages reads. Readiness follows
 * the dispatcher reaching Ready, and the transport counts as closed only when the dispatcher state
 * is Failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Core.Common;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	internal class BlipMessageHandlerRelayTunnelTransport : IBlipMessageHandlerTransport
	{
		private TunnelSubDispatcher< TunneledBaseMessage, TunneledBlipMessage > _dispatcher;
		private System.Threading.Channels.Channel<BlipMessageFromService> _channelIncomingMessages;
		private BlipFramer _framer;

		public BlipMessageHandlerRelayTunnelTransport(
		TunnelSubDispatcher<
			TunneledBaseMessage,
			TunneledBlipMessage

		> dispatcher, Action<string> logger)
		{
			_dispatcher = dispatcher;
			_framer = new BlipFramer(logger);

			// Unbounded, so WriteAsync in the dispatcher subscription never has to wait for a slow
			// reader.
			_channelIncomingMessages = System.Threading.Channels.Channel.CreateUnbounded<BlipMessageFromService>();

			_dispatcher.IncomingMessages.Subscribe(async m =>
			{
				var data = m.BlipPayload;
				var blipMessageFromService = this._framer.Read(data);
				// Payloads for which the framer returns null are dropped without being queued.
				if (blipMessageFromService != null)
				{
					await _channelIncomingMessages.Writer.WriteAsync(blipMessageFromService);
				}
			});
		}

		public void WhenConnectionReady(Func<Task> whenReady, CancellationToken cancellationToken)
		{
			this._dispatcher.CurrentState.Subscribe(async state =>
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				if (state == TunnelDispatcherState.Ready)
				{ 
					await whenReady();
				}
			}, cancellationToken);
		}

		public async Task EnqueueMessage(BlipMessageToService message)
		{
			var serialized = MessagePackSerializer.Serialize(message);
			await _dispatcher.EnqueueMessage(new TunneledBlipMessage(serialized));
		}

		/// <summary>
		/// Every enumeration reads from the same channel, so concurrent readers split the messages
		/// between them rather than each seeing all of them.
		/// </summary>
		public IAsyncEnumerable<BlipMessageFromService> IncomingMessages => _channelIncomingMessages.Reader.ReadAllAsync();
		public bool IsClosed => _dispatcher.CurrentState.Value == TunnelDispatcherState.Failed;
		/// <summary>
		/// Does nothing. The dispatcher's lifetime is not managed by this transport.
		/// </summary>
		public void CloseIntentionally() { }
	}
}
