/*
 * Listener that pairs an event filter with a callback for local service events.
 */
using Newtonsoft.Json;

namespace Obvilin.Client.Wpf
{
	public interface ILocalServiceEventListener
	{
		bool WantsEvent(ServiceEvent serviceEvent);
		void LocalEventReceived(ServiceEvent serviceEvent);
	}
}
