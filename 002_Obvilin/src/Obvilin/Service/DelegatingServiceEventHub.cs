/*
 * Gives callers a single IServiceEventHub whose underlying hub can be swapped at run time. Each
 * subscription is kept as a persistent subscription, and MoveToNewHub re-attaches every one of
 * them to the new hub. Sends go to whichever hub is current at the time of the call. The
 * constructor starts it on an AllowLoopbackServiceEventsEventHub.
 */
namespace Obvilin.Service
{
    using System;
    using System.Collections.Generic;
    using Obvilin.Client;

    public class DelegatingServiceEventHub : IServiceEventHub
    {
        IServiceEventHub _serviceEventHub = null;
        /// <summary>
        /// Every entry can re-subscribe itself to a new hub. An entry leaves this list through the
        /// removal delegate given when it was created.
        /// </summary>
        readonly List<PersistentSubscription<IServiceEventHub>> _persistentSubscriptions = new List<PersistentSubscription<IServiceEventHub>>();

        public DelegatingServiceEventHub()
        {
            MoveToNewHub(new AllowLoopbackServiceEventsEventHub());
        }

        public void MoveToNewHub(IServiceEventHub hub)
        {
            _serviceEventHub = hub;
            foreach (var ps in _persistentSubscriptions)
            {
                ps.MoveToNewHub(hub);
            }
        }

        public void SendEvent(ServiceEvent serviceEvent, bool includingToSelf = false)
        {
            // If the current hub is null, the event is dropped without an error.
            if (_serviceEventHub != null)
            {
                ((IServiceEventsPublisher)_serviceEventHub).SendEvent(serviceEvent, includingToSelf);
            }
        }

        public void SendManyEvents(ServiceEvent[] serviceEvents, bool includingToSelf = false)
        {
            if (_serviceEventHub != null)
            {
                ((IServiceEventsPublisher)_serviceEventHub).SendManyEvents(serviceEvents, includingToSelf);
            }
        }

        public IDisposable SubscribeToEvent(Action<ServiceEvent[]> serviceEventHandler, string firstEventType, params string[] extraEventTypes)
        {
            // The first delegate is the subscription to replay against each hub. The second
            // removes this entry from the persistent list.
            var r = new PersistentSubscription<IServiceEventHub>(
                h => ((IServiceEventsSubscriber)h).SubscribeToEvent(serviceEventHandler, firstEventType, extraEventTypes),
                ps => _persistentSubscriptions.Remove(ps));
            _persistentSubscriptions.Add(r);
            if (_serviceEventHub != null)
            {
                // A subscription made while a hub is present is attached at once. Otherwise it
                // waits for the next MoveToNewHub.
                r.MoveToNewHub(_serviceEventHub);
            }
            return r;
        }
    }
}
