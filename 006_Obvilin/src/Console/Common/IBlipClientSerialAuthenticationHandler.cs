/*
 * Registers an async callback that receives the transport and identity once authenticated, and
 * exposes the effective permission, which may be null, as a current value.
 */
using Microsoft.Extensions.Logging;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Threading.Tasks;

namespace Obvilin.Console.Common
{
	internal interface IBlipClientSerialAuthenticationHandler
	{
		void WhenSuccessfullyAuthenticated(Func<IBlipMessageHandlerTransport, IBlipClientAuthenticationIdentity, Task> whenAuth);
		ICurrentValue<AuthenticationTicketUserPermission?> EffectivePermission { get; }
	}
}
