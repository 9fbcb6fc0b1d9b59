namespace Obvilin.Service
{
    using Client;
    using ClientCommon;

    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks.Dataflow;

    /// <summary>
    /// This is the single service-side instance. It hosts the well-known endpoint and keeps one
    /// callback proxy per introduced app.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class ObvilinServiceEventTransportHub : IServiceEventTransport, IEventTransportHub
    {
        /// <summary>
        /// The largest message and buffer size of the named pipe bindings (256 MB).
        /// </summary>
        private const int MaxBufferSize256MB = 268435456;

        /// <summary>
        /// The category under which event transport messages are logged.
        /// </summary>
        private const string EventLogCategory = "Events";

        /// <summary>
        /// Constructor that starts the transport hub.
        /// </summary>
        public ObvilinServiceEventTransportHub()
        {
            // The timer field keeps the 30-second ping loop rooted for the lifetime of the hub.
            this.heartbeatTimer = new Timer(this.OnHeartbeat, null, HeartBeatInterval, HeartBeatInterval);

            var transportBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            transportBinding.MaxReceivedMessageSize = MaxBufferSize256MB;
            transportBinding.MaxBufferPoolSize = MaxBufferSize256MB / 4;
            transportBinding.MaxBufferSize = MaxBufferSize256MB;

            var transportHost = new ServiceHost(this);
            transportHost.AddServiceEndpoint(
                typeof(IServiceEventTransport),
                transportBinding,
                new System.Uri(GetServiceEndpointUrl()));
            // Opening blocks until the well-known pipe is listening. Apps connect to this address
            // once they see the service running.
            transportHost.Open();
        }

        #region heartbeat

        /// <summary>
        /// How often the heartbeat goes.
        /// </summary>
        private static readonly System.TimeSpan HeartBeatInterval = System.TimeSpan.FromSeconds(30.0);

        public static string GetServiceEndpointUrl()
        {
            // This address is fixed, unlike the per-app GUID addresses, so apps can find it
            // without any prior exchange.
            return LocalConsts.NetNamedPipePrefix + LocalConsts.MonitoringTransportEndpointURLPart;
        }

        /// <summary>
        /// The hearbeat Timer for the activity checks.
        /// </summary>
        private readonly Timer heartbeatTimer;

        /// <summary>
        /// Pings the clients and drops those that no longer respond.
        /// </summary>
        /// <param name="state">Currently not used.</param>
        private void OnHeartbeat(object state)
        {
            // Pings go to a snapshot copy, because entries are removed from the live dictionary
            // during the loop.
            var clients = this.SnapshotClients();
            
            // Remove long-deceased clients.
            foreach (var oldClient in clients)
            {
                try
                {
                    oldClient.Value.KeepAlive();
                }
                catch
                {
                    // A single failed ping drops the client. The app has to reconnect and
                    // introduce itself again to get events.
                    lock (this.clients) { this.clients.Remove(oldClient.Key); }
                }
            }
        }

        #endregion

        #region IServiceEventTransport Members

        /// <summary>
        /// Send the given event to the local broadcast block. This is used to send architecture-level events.
        /// </summary>
        /// <param name="serviceEvent">The event.</param>
        public void SendEventToLoopback(ServiceEvent serviceEvent)
        {
            this.broadcastBlock.Post(new[] { serviceEvent });
        }

        /// <summary>
        /// Dispatches the event to the clients.
        /// </summary>
        /// <param name="serviceEvent">The event.</param>
        public void SendEvent(ServiceEvent serviceEvent)
        {
            ServiceEvent oEvent = serviceEvent;
            // This iterates a snapshot so that removing a failed client inside the loop does not
            // break enumeration.
            foreach (var client in this.SnapshotClients())
            {
                var clientName = client.Key;
                var c = client.Value;
                try
                {
                    wLog2.IfLogging(() => wLog2.Log(string.Format("Service SendEvent to Client '{0}:{1}' via '{2}'", oEvent.ServiceEventType, oEvent.EventID, clientName), 0), 0, EventLogCategory);

                    c.EventOccurred(oEvent);
                }
                catch
                {
                    // A delivery failure unregisters the client at once, and the event is not
                    // retried for it.
                    lock (this.clients) { this.clients.Remove(clientName); }
                }
            }
        }

        /// <summary>
        /// Dispatches the array of events to the clients.
        /// </summary>
        /// <param name="serviceEvents">An array of events.</param>
        public void SendManyEvents(ServiceEvent[] serviceEvents)
        {
            ServiceEvent[] oEvents = serviceEvents;
            // Every client receives the same array instance. A client that throws is removed in
            // the same way as in SendEvent.
            foreach (var client in this.SnapshotClients())
            {
                var clientName = client.Key;
                var c = client.Value;
                try
                {
                    wLog2.IfLogging(() => wLog2.Log(string.Format("Service SendEvent to Client '{0}' via '{1}'", string.Join(",", oEvents.Select(a => string.Concat("", a.ServiceEventType, ":", a.EventID, ""))), clientName), 0), 0, EventLogCategory);

                    c.ManyEventsOccurred(oEvents);
                }
                catch
                {
                    lock (this.clients) { this.clients.Remove(clientName); }
                }
            }
        }

        public void SendManyEventsToLoopback(ServiceEvent[] serviceEvents)
        {
            // Loopback delivers only to subscribers inside the service process.
            this.broadcastBlock.Post(serviceEvents);
        }

        #endregion

        #region IEventTransportHub Members

        /// <summary>
        /// Called when an event is transmitted to the hub.
        /// </summary>
        /// <param name="serviceEvent">A service event.</param>
        public void EventOccurred(ServiceEvent serviceEvent)
        {
            wLog2.IfLogging(() => wLog2.Log(string.Format("Service received Event '{0}:{1}' from Client", serviceEvent.ServiceEventType, serviceEvent.EventID), 0), 0, EventLogCategory);

            this.broadcastBlock.Post(new[] { serviceEvent });
        }

        /// <summary>
        /// Denotes that service events have happened.
        /// </summary>
        /// <param name="serviceEvents">An array of ServiceEvents.</param>
        public void ManyEventsOccurred(ServiceEvent[] serviceEvents)
        {            
            wLog2.IfLogging(() => wLog2.Log(string.Format("Service received Events '{0}' from Client", string.Join(",", serviceEvents.Select(a => string.Concat("", a.ServiceEventType, ":", a.EventID, "")))), 0), 0, EventLogCategory);

            // Arrays received from apps go to service-side subscribers only; they are not relayed
            // to other apps.
            this.broadcastBlock.Post(serviceEvents);
        }

        /// <summary>
        /// The broadcast block for events to be send to subscribers.
        /// </summary>
        private readonly BroadcastBlock<ServiceEvent[]> broadcastBlock = new BroadcastBlock<ServiceEvent[]>(a => a);

        /// <summary>
        /// Subscribes the specified action block to events that were transmitted to this hub.
        /// </summary>
        /// <param name="actionBlock">The action block to link to.</param>
        /// <returns>An IDisposable you can use to remove the subscription.</returns>
        public System.IDisposable Subscribe(ActionBlock<ServiceEvent[]> actionBlock)
        {
            return this.broadcastBlock.LinkTo(actionBlock);
        }

        /// <summary>
        /// The collection of transports for the clients.
        /// </summary>
        private readonly Dictionary<string, IServiceEventTransport> clients = new Dictionary<string, IServiceEventTransport>();

        /// <summary>
        /// Returns a copy of the client transports taken under the collection lock.
        /// </summary>
        private KeyValuePair<string, IServiceEventTransport>[] SnapshotClients()
        {
            lock (this.clients)
            {
                return this.clients.ToArray();
            }
        }

        /// <summary>
        /// Introduces the client.
        /// </summary>
        /// <param name="endpointURL">The client's endpoint URL.</param>
        public void IntroduceClient(string endpointURL)
        {
            // Use the endpoint to create a local proxy the service can use to talk to the client.
            // Keep the proxy channel in a collection.
            var transportBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            // These limits must match the app's bindings, or large messages fail on whichever side
            // has the smaller limit.
            transportBinding.MaxReceivedMessageSize = MaxBufferSize256MB;
            transportBinding.MaxBufferPoolSize = MaxBufferSize256MB / 4;
            transportBinding.MaxBufferSize = MaxBufferSize256MB;

            var pipeFactory = new ChannelFactory<IServiceEventTransport>(
                transportBinding,
                new EndpointAddress(endpointURL));
            var proxy = pipeFactory.CreateChannel();
            // This calls IntroduceClient on the app's hub, whose own IntroduceClient does nothing.
            // The call tests the new channel, and if it throws, the proxy is never stored.
            proxy.IntroduceClient(ObvilinServiceEventTransportHub.GetServiceEndpointUrl());

            // Save the proxy in the collection.
            lock (this.clients) { this.clients[endpointURL] = proxy; }
        }

        /// <summary>
        /// Provides a pingback or ping from the client.
        /// </summary>
        public void KeepAlive()
        {
            // provides a pingback or ping
        }

        #endregion
    }
}
