/*
 * Hub contract for publishing service events, singly or in batches, either normally or to
 * loopback, and for subscribing a Dataflow ActionBlock that receives event arrays.
 */
using System;
using System.Threading.Tasks.Dataflow;

namespace Obvilin.Service
{
	public interface IEventTransportHub
	{
		IDisposable Subscribe(ActionBlock<Obvilin.Client.ServiceEvent[]> actionBlock);
		void SendEventToLoopback(Obvilin.Client.ServiceEvent serviceEvent);
		void SendEvent(Obvilin.Client.ServiceEvent serviceEvent);
		void SendManyEvents(Obvilin.Client.ServiceEvent[] serviceEvent);
		void SendManyEventsToLoopback(Obvilin.Client.ServiceEvent[] serviceEvent);
	}
}
