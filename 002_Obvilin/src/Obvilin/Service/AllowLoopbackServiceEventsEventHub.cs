namespace Obvilin.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Obvilin.Client;
    using Obvilin.Client.Core;

    /// <summary>
    /// Implements an in-process event hub that delivers events to its subscribers only when sending to self is requested.
    /// </summary>
    public class AllowLoopbackServiceEventsEventHub : IServiceEventHub, IServiceEventsPublisher, IServiceEventsSubscriber
    {
        public AllowLoopbackServiceEventsEventHub()
        {
        }

        /// <summary>
        /// Without includingToSelf the event goes nowhere; this hub has no other recipients.
        /// </summary>
        public void SendEvent(ServiceEvent serviceEvent, bool includingToSelf = false)
        {
            if (!includingToSelf)
            {
                return;
            }

            foreach (var subscription in this._subscriptions)
            {
                if (subscription.Item2.Contains(serviceEvent.ServiceEventType))
                {
                    // A single event is wrapped so handlers always receive an array.
                    subscription.Item1(new[] { serviceEvent });
                }
            }
        }

        public void SendManyEvents(ServiceEvent[] serviceEvents, bool includingToSelf = false)
        {
            if (!includingToSelf)
            {
                return;
            }

            foreach (var subscription in this._subscriptions)
            {
                // Each subscriber gets only the events it asked for, in their original order, and
                // is not called when none match.
                var interestedServiceEvents = serviceEvents
                    .Where(s => subscription.Item2.Contains(s.ServiceEventType))
                    .ToArray();

                if (interestedServiceEvents.Any())
                {
                    subscription.Item1(interestedServiceEvents);
                }
            }
        }

        private readonly List<Tuple<Action<ServiceEvent[]>, string[]>> _subscriptions = new List<Tuple<Action<ServiceEvent[]>, string[]>>();

        public IDisposable SubscribeToEvent(Action<ServiceEvent[]> serviceEventHandler, string firstEventType, params string[] extraEventTypes)
        {
            // Passing null explicitly for the params array leaves only firstEventType.
            var eventTypes = extraEventTypes != null
                ? new[] { firstEventType }.Concat(extraEventTypes).ToArray()
                : new[] { firstEventType };
            var subscription = new Tuple<Action<ServiceEvent[]>, string[]>(serviceEventHandler, eventTypes);
            this._subscriptions.Add(subscription);
            // Disposing removes this subscription, so later sends skip its handler.
            return System.Reactive.Disposables.Disposable.Create(() => this._subscriptions.Remove(subscription));
        }
    }
}
