/*
 * Pairs a current-value source for the active authentication handler with the callback for
 * incoming service messages; both are set once in the constructor and exposed read-only.
 */
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Obvilin.Console.Common
{
	class BlipMessageHandler
	{
		/// <summary>
		/// Readers get whichever handler this source holds at the time they read it.
		/// </summary>
		private ICurrentValue<IBlipClientAuthenticationHandler> _clientAuthCurrentValue;

		public ICurrentValue<IBlipClientAuthenticationHandler> ClientAuthCurrentValue => _clientAuthCurrentValue;

		private Func<BlipMessageFromService, Task> _incomingMessageHandler;

		public Func<BlipMessageFromService, Task> IncomingMessageHandler => _incomingMessageHandler;

		public BlipMessageHandler(ICurrentValue<IBlipClientAuthenticationHandler> clientAuthCurrentValue, Func<BlipMessageFromService, Task> incomingMessageHandler)
		{
			_clientAuthCurrentValue = clientAuthCurrentValue;
			_incomingMessageHandler = incomingMessageHandler;
		}
	}
}
