using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// Hands service events raised inside this process to the local listeners (the settings
    /// controls), without a round trip through the service.
    /// </summary>
    internal static class UILocalServiceEventCenter
    {
        private static readonly List<ILocalServiceEventListener> _listeners = new List<ILocalServiceEventListener>();

        public static void AddLocalServiceEventListener(ILocalServiceEventListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public static void RemoveLocalServiceEventListener(ILocalServiceEventListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Every listener that wants the event gets it, except the one named (the sender); null
        /// excepts none.
        /// </summary>
        public static void BroadcastLocalServiceEvent(ServiceEvent serviceEvent, ILocalServiceEventListener except)
        {
            ILocalServiceEventListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners.Where(l => l != except && l.WantsEvent(serviceEvent)))
            {
                listener.LocalEventReceived(serviceEvent);
            }
        }
    }
}
