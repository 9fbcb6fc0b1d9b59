/*
 * Abstracts a blip message transport. A caller registers an async callback for when the connection
 * is ready, queues outgoing messages, reads incoming ones as an async stream, and can close it
 * intentionally, with IsClosed reporting whether it is closed.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using Obvilin.Backend.Client;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Microsoft.Extensions.Logging;
using System.Runtime.ExceptionServices;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	internal interface IBlipMessageHandlerTransport
	{
		void WhenConnectionReady(Func<Task> whenReady,
			CancellationToken cancellationToken);

		Task EnqueueMessage(BlipMessageToService message);
		IAsyncEnumerable<BlipMessageFromService> IncomingMessages { get; }
		bool IsClosed { get; }

		void CloseIntentionally();
	}
}
