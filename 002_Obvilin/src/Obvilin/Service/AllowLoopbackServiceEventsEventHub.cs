/*
 * Delivers service events to in-process subscribers, filtered by event type, but only when the
 * caller passes includingToSelf as true; otherwise a send does nothing. Subscriptions sit in a
 * shared list guarded by a lock. Each send copies that list before calling handlers, and the
 * disposable returned by subscribing removes the entry again.
 */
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

        public void SendEvent(ServiceEvent serviceEvent, bool includingToSelf = false)
        {
            // Without the flag the event is dropped; nothing is delivered or forwarded.
            if (!includingToSelf)
            {
                return;
            }

            // A copy taken under the lock, so handlers may subscribe or dispose while the event is delivered.
            Tuple<Action<ServiceEvent[]>, string[]>[] subscriptions;
            lock (this._subscriptions) { subscriptions = this._subscriptions.ToArray(); }
            foreach (var subscription in subscriptions)
            {
                // Each matching handler is called once with a one-element array.
                if (subscription.Item2.Contains(serviceEvent.ServiceEventType))
                {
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

            Tuple<Action<ServiceEvent[]>, string[]>[] subscriptions;
            lock (this._subscriptions) { subscriptions = this._subscriptions.ToArray(); }
            foreach (var subscription in subscriptions)
            {
                // A subscriber gets all of its matching events in one call, in their original
                // order. For example, events of types A, B, A sent to a subscriber of A give one
                // call holding both A events.
                var interestedServiceEvents = serviceEvents
                    .Where(s => subscription.Item2.Contains(s.ServiceEventType))
                    .ToArray();

                if (interestedServiceEvents.Any())
                {
                    subscription.Item1(interestedServiceEvents);
                }
            }
        }

        /// <summary>
        /// Each entry pairs a handler with the event types it accepts.
        /// </summary>
        private readonly List<Tuple<Action<ServiceEvent[]>, string[]>> _subscriptions = new List<Tuple<Action<ServiceEvent[]>, string[]>>();

        public IDisposable SubscribeToEvent(Action<ServiceEvent[]> serviceEventHandler, string firstEventType, params string[] extraEventTypes)
        {
            // If extraEventTypes is passed as null, it counts as no extra types; duplicate types
            // are kept.
            var eventTypes = extraEventTypes != null
                ? new[] { firstEventType }.Concat(extraEventTypes).ToArray()
                : new[] { firstEventType };
            var subscription = new Tuple<Action<ServiceEvent[]>, string[]>(serviceEventHandler, eventTypes);
            lock (this._subscriptions) { this._subscriptions.Add(subscription); }
            // Disposing removes this entry under the same lock that sends use for their copy.
            return System.Reactive.Disposables.Disposable.Create(() => { lock (this._subscriptions) { this._subscriptions.Remove(subscription); } });
        }
    }
}
