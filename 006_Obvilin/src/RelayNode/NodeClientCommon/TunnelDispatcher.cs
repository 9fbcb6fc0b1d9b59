/*
 * Declares a tunnel dispatcher state enum, a relay color enum and the dispatcher interface. The
 * dispatcher pumps incoming messages through a caller's async handler, queues outgoing byte arrays
 * and exposes its state as a current value.
 */
using Microsoft.Extensions.Logging;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNodeCommon;
using Obvilin.Service.Shared;
using System;

namespace Obvilin.RelayNode.NodeClientCommon
{
	public enum TunnelDispatcherState
	{
		NotReady,
		Ready,
		Failed
	}
	
	public enum RelayStatusColor
	{
		Dim,
		Red,
		Yellow,
		Green
	}

	public interface ITunnelDispatcher
	{
		void PumpMessages(Func<Memory<byte>, TunnelPumpMessageControl, System.Threading.Tasks.Task> messageHandler);
		System.Threading.Tasks.Task EnqueueMessage(byte[] data);

		ICurrentValue<TunnelDispatcherState> CurrentState { get; }
		TunnelParticipantInfo OtherTunnelParticipantInfo { get; }

		Guid TunnelID { get; }
	}
}
