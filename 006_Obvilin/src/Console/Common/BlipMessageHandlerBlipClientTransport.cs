/*
 * Adapts a BlipClient to the transport interface. Readiness comes from the client's WebSocket
 * state, while sending, incoming messages and closing pass straight through to the client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	internal class BlipMessageHandlerBlipClientTransport : IBlipMessageHandlerTransport
	{
		readonly BlipClient _blipClient;
		public BlipMessageHandlerBlipClientTransport(BlipClient blipClient)
		{
			this._blipClient = blipClient;
		}

		/// <summary>
		/// whenReady runs on every transition into Open, so a reconnect triggers it again. Once the
		/// token is cancelled, later states are ignored.
		/// </summary>
		public void WhenConnectionReady(Func<Task> whenReady, CancellationToken cancellationToken)
		{
			this._blipClient.CurrentState.Subscribe(async state =>
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				if (state == System.Net.WebSockets.WebSocketState.Open)
				{
					await whenReady();
				}
			}, cancellationToken);
		}

		public async Task EnqueueMessage(BlipMessageToService message)
		{
			await _blipClient.EnqueueMessage(message);
		}

		public IAsyncEnumerable<BlipMessageFromService> IncomingMessages => _blipClient.IncomingMessages;
		public bool IsClosed => _blipClient.IsClosed;
		public void CloseIntentionally()
		{
			_blipClient.Close();
		}
	}
}
