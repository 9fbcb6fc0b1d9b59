namespace Obvilin.Service
{
    using Client;
    using ClientCommon;

    using System.Linq;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks.Dataflow;
    using System.Windows;

    /// <summary>
    /// Hosted as a single instance so the object built here is the one WCF calls back into. It both
    /// hosts an endpoint the service calls and holds a channel to the service's endpoint.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class ObvilinClientServiceEventTransportHub : IServiceEventTransport, IEventTransportHub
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
        /// The URI of the endpoint on which this hub transport runs.
        /// </summary>
        private readonly string clientEndpointURI;

        public ObvilinClientServiceEventTransportHub()
        {
            // A fresh GUID per hub gives each app instance its own pipe address, so several
            // desktop apps can register with the service without clashing.
            this.clientEndpointURI = LocalConsts.NetNamedPipePrefix + System.Guid.NewGuid();

            this.clientIsRunning = false;
            this.clientHeartbeatTimer = null;
            this.client = null;
            this.id = System.Guid.NewGuid();

            // The identity transform hands every linked subscriber the same array instance, so
            // subscribers must not change the arrays they receive.
            this.broadcastBlock = new BroadcastBlock<ServiceEvent[]>(l => l);

            // Connection happens only after the service reports Started. Every other state just
            // clears the flag, which makes pending reconnect attempts return early.
            Obvilin.Client.Core.CurrentService.ChangedState += new Obvilin.Client.Core.CurrentService.ChangedStateEventHandler(s => {
                switch (s)
                {
                    case Obvilin.Client.Core.CurrentServiceState.Started:
                        {
                            this.clientIsRunning = true;

                            // A zero delay connects at once. Any earlier one-shot timer is
                            // disposed first, so repeated Started notices do not stack attempts.
                            this.InitializeHeartbeat(0);
                        } break;

                    case Obvilin.Client.Core.CurrentServiceState.Unknown:
                    case Obvilin.Client.Core.CurrentServiceState.Starting:
                    case Obvilin.Client.Core.CurrentServiceState.Stopping:
                    case Obvilin.Client.Core.CurrentServiceState.Stopped:
                        {
                            this.clientIsRunning = false;
                        } break;

                    // A state outside the handled set throws inside the handler rather than being
                    // silently ignored.
                    default: throw new System.ArgumentOutOfRangeException("serviceState");
                }
            });

            // The timer is static but is assigned from the instance, so creating a second hub
            // replaces the reference to the first hub's timer.
            heartbeatTimer = new Timer(this.OnHeartbeat, null, HeartBeatInterval, HeartBeatInterval);

            var transportBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            transportBinding.MaxReceivedMessageSize = MaxBufferSize256MB;
            // The pool is a quarter of the message cap: 268435456 / 4 = 67108864 bytes (64 MB).
            transportBinding.MaxBufferPoolSize = MaxBufferSize256MB / 4;
            transportBinding.MaxBufferSize = MaxBufferSize256MB;

            // Opening the host here means the endpoint already accepts calls before the service is
            // told about it in IntroduceClient.
            var transportHost = new ServiceHost(this);
            transportHost.AddServiceEndpoint(
                typeof(IServiceEventTransport),
                transportBinding,
                new System.Uri(LocalConsts.NetNamedPipePrefix + this.clientEndpointURI));
            transportHost.Open();
        }

        /// <summary>
        /// Gets the client endpoint URL.
        /// </summary>
        /// <returns>The client endpoint URL.</returns>
        private string GetClientEndpointURL()
        {
            return LocalConsts.NetNamedPipePrefix + this.clientEndpointURI;
        }

        #region heartbeat

        /// <summary>
        /// How often the heartbeat goes for the client.
        /// </summary>
        private static readonly System.TimeSpan HeartBeatInterval = System.TimeSpan.FromSeconds(30.0);

        /// <summary>
        /// The hearbeat Timer for the activity checks.
        /// </summary>
        private static Timer heartbeatTimer;

        /// <summary>
        /// Indicates whether the client of this hub is running.
        /// </summary>
        private bool clientIsRunning;

        /// <summary>
        /// Timer for init heartbeats.
        /// </summary>
        private Timer clientHeartbeatTimer;

        /// <summary>
        /// The transport object of the client.
        /// This can be used to invoke the event transport of the client from this Hub.
        /// </summary>
        private IServiceEventTransport client;

        /// <summary>
        /// The hub's ID.
        /// </summary>
        private System.Guid id;

        /// <summary>
        /// Pings the client to keep the connection alive.
        /// </summary>
        /// <param name="state">Currently not used.</param>
        private void OnHeartbeat(object state)
        {
            // There is nothing to ping until InitializeMEx has made a channel, or after a fault
            // has cleared it.
            if (this.client == null) { return; }
            try
            {
                // A failed ping is swallowed. Reconnection is driven by the channel's Faulted
                // event, not by this call.
                this.client.KeepAlive();
            }
            catch
            {
                // wont work; no matter.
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
            // Loopback posts go only to local subscribers and never cross the pipe.
            this.broadcastBlock.Post(new[] { serviceEvent });
        }

        /// <summary>
        /// Dispatches the event to the client
        /// </summary>
        /// <param name="evt">The event.</param>
        public void SendEvent(ServiceEvent evt)
        {
            if (this.client != null)
            {
                try
                {
                    // The message is built inside the lambda, so formatting costs nothing when
                    // logging for this category is off.
                    wLog2.IfLogging(() => wLog2.Log(string.Format("Hub SendEvent to Client '{0}:{1}'", evt.ServiceEventType, evt.EventID), 0), 0, EventLogCategory);

                    // Failures are swallowed, so events sent while the channel is broken are lost
                    // and not queued.
                    this.client.EventOccurred(evt);
                }
                catch { }
            }
        }

        /// <summary>
        /// Dispatches the array of events to the client.
        /// </summary>
        /// <param name="serviceEvents">An array of events.</param>
        public void SendManyEvents(ServiceEvent[] serviceEvents)
        {
            if (this.client != null)
            {
                try
                {
                    wLog2.IfLogging(() => wLog2.Log(string.Format("Hub SendEvent to Client '{0}'", string.Join(",", serviceEvents.Select(a => string.Concat("", a.ServiceEventType, ":", a.EventID, "")))), 0), 0, EventLogCategory);

                    this.client.ManyEventsOccurred(serviceEvents);
                }
                catch { }
            }
        }

        public void SendManyEventsToLoopback(ServiceEvent[] serviceEvents)
        {
            // The caller's array is posted as is, and subscribers receive that same instance.
            this.broadcastBlock.Post(serviceEvents);
        }

        /// <summary>
        /// Inits the heartbeat.
        /// </summary>
        private void InitializeHeartbeat(int seconds)
        {
            if (this.clientHeartbeatTimer != null)
            {
                this.clientHeartbeatTimer.Dispose();
            }
            // This is a one-shot timer: the -1 millisecond period disables repeats. Each retry
            // path calls this method again to schedule the next attempt.
            this.clientHeartbeatTimer = new System.Threading.Timer(
                (state) =>
                {
                    InitializeMEx();
                }, 
                null,
                System.TimeSpan.FromSeconds(seconds), // time to wait until function is called once
                System.TimeSpan.FromMilliseconds(-1)); // dont repeat
        }

        /// <summary>
        /// Connects to the service and introduces this hub to it.
        /// </summary>
        private void InitializeMEx()
        {
            // If the service stopped before the timer fired, the attempt is abandoned. The next
            // Started notice schedules a new one.
            if (!this.clientIsRunning)
            {
                return;
            }

            ServiceController client = null;
            try
            {
                client = new ServiceController(LocalConsts.ObvilinClientWindowsServiceName);
            }
            catch (System.Exception)
            {
                // When the service controller cannot be created, the attempt is retried in 15
                // seconds.
                this.InitializeHeartbeat(15);
                return;
            }

            var cancelFile = EnvironmentInfo.ResolveAssemblyPath("P!Cancel");

            try
            {
                // This loops in 10-second waits until the service runs. Timeouts are swallowed, so
                // the loop only ends through Running or some other exception.
                while (client.Status != ServiceControllerStatus.Running)
                {
                    try
                    {
                        client.WaitForStatus(ServiceControllerStatus.Running, System.TimeSpan.FromSeconds(10.0));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    { }
                }
            }
            catch
            {
                // If the cancel marker file exists, the whole WPF app shuts down instead of
                // retrying. Without the file the attempt is retried in 15 seconds.
                if (System.IO.File.Exists(cancelFile))
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() => Application.Current.Shutdown()));
                    return;
                }
                this.InitializeHeartbeat(15);
                return;
            }

            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            binding.MaxReceivedMessageSize = MaxBufferSize256MB;
            binding.MaxBufferPoolSize = MaxBufferSize256MB / 4;
            binding.MaxBufferSize = MaxBufferSize256MB;

            var pipeFactory = new ChannelFactory<IServiceEventTransport>(
                binding,
                new EndpointAddress(ObvilinServiceEventTransportHub.GetServiceEndpointUrl()));
            this.client = pipeFactory.CreateChannel();
            ((ICommunicationObject)this.client).Faulted += (sender, e) => {
                this.client = null;

                if (this.clientIsRunning)
                {
                    this.InitializeHeartbeat(2);
                }
            };

            // Introduce ourselves to the client
            try
            {
                // This hands the service the address of our own host so it can push events back. A
                // failure is ignored, and the Faulted handler covers recovery.
                this.client.IntroduceClient(this.GetClientEndpointURL());
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        #region IEventTransportHub Members

        /// <summary>
        /// The broadcast block for events to be send to subscribers.
        /// </summary>
        private readonly BroadcastBlock<ServiceEvent[]> broadcastBlock;

        /// <summary>
        /// Called when an event occurs.
        /// </summary>
        /// <param name="serviceEvent">A service event.</param>
        public void EventOccurred(ServiceEvent serviceEvent)
        {
            wLog2.IfLogging(() => wLog2.Log(string.Format("Hub received Event '{0}:{1}' from Client", serviceEvent.ServiceEventType, serviceEvent.EventID), 0), 0, EventLogCategory);

            this.broadcastBlock.Post(new[] { serviceEvent });
        }

        /// <summary>
        /// Denotes that service events have happened.
        /// </summary>
        /// <param name="serviceEvents">An array of ServiceEvents.</param>
        public void ManyEventsOccurred(ServiceEvent[] serviceEvents)
        {
            wLog2.IfLogging(() => wLog2.Log(string.Format("Hub received Events '{0}' from Client", string.Join(",", serviceEvents.Select(a => string.Concat("", a.ServiceEventType, ":", a.EventID, "")))), 0), 0, EventLogCategory);

            // Events received from the service are forwarded to local subscribers as the same
            // array.
            this.broadcastBlock.Post(serviceEvents);
        }

        /// <summary>
        /// Introduces the client.
        /// </summary>
        /// <param name="endpointURL">The endpoint URL.</param>
        public void IntroduceClient(string endpointURL)
        {
        }

        /// <summary>
        /// Provides a pingback or ping from the client.
        /// </summary>
        public void KeepAlive()
        {
            // simply provides a pingback or ping
        }

        /// <summary>
        /// Subscribes the specified action block to events that were transmitted to this hub.
        /// </summary>
        /// <param name="actionBlock">The action block to link to.</param>
        /// <returns>An IDisposable you can use to remove the subscription.</returns>
        public System.IDisposable Subscribe(ActionBlock<ServiceEvent[]> actionBlock)
        {
            // Disposing the returned link unsubscribes. A broadcast block keeps only its latest
            // value, so a slow subscriber can miss intermediate arrays.
            return this.broadcastBlock.LinkTo(actionBlock);
        }

        #endregion
    }
}
