/*
 * Publishes service events through a transport hub, and can also deliver them back to local
 * subscribers through its loopback path. Each subscription wraps the handler in a Dataflow
 * ActionBlock that keeps only events of the requested types. The transport hub returns the
 * disposable for that block.
 */
namespace Obvilin.Service
{
    using System;
    using System.Threading.Tasks.Dataflow;
    using Obvilin.Client;
    using System.Linq;
    using System.Collections.Generic;
    public class ServiceEventHub : IServiceEventHub
    {
        readonly IEventTransportHub _transportHub;

        /// <summary>
        /// Sends to the transport first. A loopback copy goes out only when includingToSelf is
        /// true.
        /// </summary>
        public void SendEvent(ServiceEvent serviceEvent, bool includingToSelf = false)
        {
            _transportHub.SendEvent(serviceEvent);
            if (includingToSelf)
            {
                _transportHub.SendEventToLoopback(serviceEvent);
            }
        }

        public void SendManyEvents(ServiceEvent[] serviceEvents, bool includingToSelf = false)
        {
            _transportHub.SendManyEvents(serviceEvents);
            if (includingToSelf)
            {
                _transportHub.SendManyEventsToLoopback(serviceEvents);
            }
        }

        public ServiceEventHub(IEventTransportHub transportHub)
        {
            if (transportHub == null) throw new ArgumentNullException("transportHub");

            _transportHub = transportHub;
        }

        public IDisposable SubscribeToEvent(Action<ServiceEvent[]> serviceEventHandler, string firstEventType,
            params string[] extraEventTypes)
        {
            //we check for type in case the transport edge (DataProviderService) is an old one that forwards all events.
            var eventTypes = new HashSet<string>(new[] { firstEventType }
                .Concat(extraEventTypes ?? new string[0]));
            // By default, an ActionBlock handles one message at a time, so calls to a single
            // subscription's handler never overlap.
            var b = new ActionBlock<ServiceEvent[]>(events =>
            {
                // A null first event type means every event in the batch goes to the handler
                // unfiltered.
                if (firstEventType == null)
                {
                    serviceEventHandler(events);
                }
                else
                {
                    // Keeps only events whose ServiceEventType is in the requested set. If nothing
                    // matches, the handler is not called for that batch.
                    var applicableEvents = events.Where(se => eventTypes.Contains(se.ServiceEventType)).ToArray();
                    if (applicableEvents.Any())
                    {
                        serviceEventHandler(applicableEvents);
                    }
                }
            });
            // Disposing the returned object is the only way to end this subscription.
            return _transportHub.Subscribe(b);
        }
    }
}
