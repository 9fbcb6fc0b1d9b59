using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;
using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// The start of the console and the members App's other pieces call.
    /// </summary>
    public sealed partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Opens the app data store, then starts the node certificates and the directory client on
        /// it.
        /// </summary>
        private async Task LoadFirstNodeAsync()
        {
            await InitializeAsync();
            InitializeShell(settingsHolder.Value!);
            shellReady.TrySetResult(true);
        }

        /// <summary>
        /// Set once the directory client and the node certificates run.
        /// </summary>
        private readonly TaskCompletionSource<bool> shellReady = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Once the directory client runs, starts the licence database, the node hub and the endpoint list.
        /// </summary>
        private async Task StartupAsync()
        {
            await shellReady.Task;
            serviceInfo = new ServiceInfo(directoryClient, () => ActiveTarget, GetPathResolver());
            var store = settingsHolder.Value!;
            var tracker = new UpgradeService(directoryClient, store, notificationManager.Identities, availableItems);
            var hub = new NodeHub(EndpointConnectionManager.Shared, platformInfo, tracker, loggingSubject.GetMerged(), LogIfMatch);
            var nodes = new DiscoveredNodesTracker(tracker, hub, base.Dispatcher);
            networkState = hub;
            discoveredNodes = nodes;
            rootViewModel.SetEndpointItems(nodes.GetNodeStream());
            activityTracker = tracker;
            nodes.Start();
            hub.Start();
        }

        /// <summary>
        /// The 8-hour timer: views that show times and licence countdowns refresh.
        /// </summary>
        private void ScheduleBackground(object? state)
        {
            QueueRefresh();
        }

        /// <summary>
        /// Checks the node certificates now rather than at the renewal loop's next turn.
        /// </summary>
        private async Task SyncDevicesAsync()
        {
            await notificationManager.RenewCurrentIdentityAsync();
        }

        private void LogPair(InAppLogMessage message)
        {
            logger.WriteLine(message.Source + " : " + message.Message);
        }

        private void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
        {
            logger.WriteIf(e.Exception.ToString(), !GetLoggingFlags().IsEmpty);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.WriteLine(e.ExceptionObject.ToString()!);
        }

        /// <summary>
        /// Connection messages are written only while some logging flag is on.
        /// </summary>
        private void LogIfMatch(string message)
        {
            logger.WriteIf(message, !GetLoggingFlags().IsEmpty);
        }

        private void OnIdentityChanged(NodeIdentity? identity)
        {
            ActiveTarget = identity;
            if (identity is not null && DeviceRegistry is null)
            {
                DeviceRegistry = new NodeKeyContext<NodeIdentity, CertificateKeyProvider>(directoryClient, availableItems.CurrentValue);
                pendingTargets.Update(DeviceRegistry);
            }
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                QueueRefresh();
            }
        }

        private void QueueRefresh()
        {
            RefreshSignal.Update(Unit.Default);
        }

        private void OnActivated(object? sender, EventArgs e)
        {
            QueueRefresh();
        }

        /// <summary>
        /// Another instance names a node: its profile takes the name, if it has none yet.
        /// </summary>
        private void ApplyNodeInfo(NodeInfo info)
        {
            dispatcherContext.Apply(new NodeEvent(info.NodeID, info.Label, true));
        }

        private void ApplyStatus(SessionMessage message)
        {
            QueueRefresh();
        }

        private void ApplyUpdate(ConfigMessage message)
        {
            QueueRefresh();
        }

        /// <summary>
        /// Runs the scheduled cleaners once an hour until the app shuts down.
        /// </summary>
        internal sealed class PeriodicRunner
        {
            public CancellationToken cancelToken;

            public async Task RunPeriodically()
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    await serviceState.RunAllAsync();
                    try
                    {
                        await Task.Delay(TimeSpan.FromHours(1), cancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Carries a WhenReady callback to the dispatcher once the store is open.
        /// </summary>
        internal sealed class ContinuationState
        {
            public App Owner = null!;
            public Action<bool> Continuation = null!;

            public void DispatchCompletion(Task<bool> ready)
            {
                Owner.Dispatcher.BeginInvoke(new Action(() => Continuation(ready.Result)));
            }
        }

        /// <summary>
        /// Hands the login window's focus action to the queue the session was asked from.
        /// </summary>
        internal sealed class ContextBinder
        {
            public TaskQueue? Queue;

            public void Bind(Action focusWindow)
            {
                Queue?.Register(focusWindow);
            }
        }

        /// <summary>
        /// App's cached delegates.
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new();

            /// <summary>
            /// Until the store is open, logging flags set have nowhere to go.
            /// </summary>
            internal void DefaultLoggingFlagsHandler(ImmutableHashSet<string> flags)
            {
            }

            internal DisplayMode ParseDisplayMode(string? text)
                => Enum.TryParse<DisplayMode>(text, out var mode) ? mode : DisplayMode.NicknameInsteadOf;

            internal void OnExitCleanup()
            {
                shutdownSource.Cancel();
            }
        }

        /// <summary>
        /// The upgrade state of each node's row, one per node: what the node's service offers
        /// (its newest available upgrade option) or, once one is started, how that upgrade goes.
        /// </summary>
        internal sealed class ServiceUpgradeAvailability
        {
            private static readonly ConcurrentDictionary<Guid, ServiceUpgradeAvailability> byNode = new();

            private EndpointItemViewModel endpoint = null!;
            private readonly CurrentUpgradeStatusServiceViewModel status = new CurrentUpgradeStatusServiceViewModel(() => { });
            private readonly MutableCurrentValue<AvailableOrCurrentUpgradeStatusInfo?> info = new MutableCurrentValue<AvailableOrCurrentUpgradeStatusInfo?>(null);

            public static ServiceUpgradeAvailability Get(Guid nodeID, EndpointItemViewModel endpoint)
            {
                var availability = byNode.GetOrAdd(nodeID, _ => new ServiceUpgradeAvailability());
                availability.endpoint = endpoint;
                availability.Refresh();
                return availability;
            }

            public ICurrentValue<AvailableOrCurrentUpgradeStatusInfo?> CurrentAvailableOrCurrentUpgradeStatusInfo => info.CurrentValue;

            private void Refresh()
            {
                var service = endpoint.AvailableObvilinServiceOverTimeForBinding;
                var operations = service?.DataModel.Value?.Basic.Operations;
                if (service is null || operations is null)
                {
                    info.Update(null);
                    return;
                }

                var supported = operations.SupportsUpgrading.Value == true;
                var started = operations.StartedUpgradeOption.Value;
                var option = operations.AvailableUpgradeOptions.ObservableCache.Items
                    .OrderByDescending(o => Version.TryParse(o.Version, out var v) ? v : new Version(0, 0))
                    .FirstOrDefault();
                var isUpgrading = started is not null;
                info.Update(new AvailableOrCurrentUpgradeStatusInfo(
                    status,
                    endpoint.VersionDetail,
                    supported && option is null && !isUpgrading,
                    isUpgrading,
                    supported && option is not null && !isUpgrading,
                    option?.Version,
                    option?.ReleaseID,
                    option?.Variant,
                    endpoint.NodeID,
                    new ServiceState(service.EngineStarted.Value == true, service)));
            }

            /// <summary>
            /// The node's service, and whether its engine runs.
            /// </summary>
            internal sealed record ServiceState(bool IsStarted, AvailableObvilinService Service);

            /// <summary>
            /// One node's upgrade state: its version text, what to show (up to date, upgrading,
            /// an upgrade to offer) and the offered release. StartUpdate asks the node's service to upgrade to the
            /// offered release, and the status view model follows that upgrade.
            /// </summary>
            internal sealed record AvailableOrCurrentUpgradeStatusInfo(
                CurrentUpgradeStatusServiceViewModel CurrentUpgradeStatusServiceViewModel,
                string VersionText,
                bool IsUpToDate,
                bool IsUpgrading,
                bool CanUpgrade,
                string? AvailableVersion,
                string? ReleaseID,
                string? Variant,
                Guid NodeID,
                ServiceState AvailableObvilinService)
            {
                public void StartUpdate()
                {
                    if (ReleaseID is null || AvailableObvilinService.Service.CurrentServiceConfigurationEndpoint.Value is not { } connection)
                    {
                        return;
                    }

                    CurrentUpgradeStatusServiceViewModel.BaseStatus = new UpgradeBaseStatus(VersionText, NodeID, Guid.NewGuid(), ReleaseID, AvailableVersion ?? string.Empty, DateTime.UtcNow, string.Empty);
                    connection.StartUpgrade(ReleaseID);
                }
            }
        }

        /// <summary>
        /// A request, sent on the message bus, to open a node's document.
        /// </summary>
        internal sealed class ValueRecord
        {
            private readonly EndpointItemViewModel value;

            public ValueRecord(EndpointItemViewModel value)
            {
                this.value = value;
            }

            public EndpointItemViewModel GetValue() => value;
        }

        /// <summary>
        /// Opens the console's app data store.
        /// </summary>
        internal sealed class ArchiveOpener
        {
            private const string FileName = "console.db";

            public AppDataStore Open(FolderPath folder, ILogger logger)
            {
                folder.EnsureDirectory();
                return new AppDataStore(folder, FileName, logger);
            }
        }

        internal sealed partial class DispatcherContext
        {
            private readonly object syncRoot = new();
            private ImmutableDictionary<Guid, DemoProfile> nodes = ImmutableDictionary<Guid, DemoProfile>.Empty;
            private int version;
            private readonly SignalGate notifier = new();
            private EventHandler<NodesChangedEventArgs>? changeHandlers;
            private readonly ICurrentValue<DisplayMode> displayMode;
            private readonly ChangeFlusher flusher;

            /// <summary>
            /// Node profiles by ID; changes reach the nickname trackers through one flush at a time
            /// on the dispatcher, and a change of display mode recomputes every nickname.
            /// </summary>
            public DispatcherContext(Dispatcher dispatcher, ICurrentValue<DisplayMode> displayMode)
            {
                this.displayMode = displayMode;
                flusher = new ChangeFlusher { owner = this, dispatcher = dispatcher };
                displayMode.Subscribe(flusher.OnNodeChanged);
                _ = Task.Run(flusher.FlushAsync);
            }

            public ICurrentValue<DisplayMode> GetDisplayMode() => displayMode;

            /// <summary>
            /// A tracker of the node's shown name; a node not yet known is registered under the
            /// given name first.
            /// </summary>
            public NicknameTracker GetNodeEntry(Guid nodeId, string name)
            {
                if (FindNode(nodeId) == null)
                {
                    SetNode(new DemoProfile(nodeId, name, null, null, null));
                }
                var tracker = new NicknameTracker(nodeId);
                tracker.Attach(this);
                return tracker;
            }

            public void Apply(NodeProfileUpdate update)
            {
                new NodeChangeHandler { nodeId = update.NodeID, owner = flusher }.Handle(update);
            }
        }

        internal sealed partial class DiscoveredNodesTracker
        {
            /// <summary>
            /// The endpoint rows, as the list of visible nodes changes.
            /// </summary>
            public ICurrentValue<ImmutableList<EndpointItemViewModel>> GetNodeStream() => AllEndpointsMediator.CurrentValue;

            /// <summary>
            /// The licence groups the database knows, compared by content.
            /// </summary>
            private sealed record ResolvedServices(IReadOnlyList<AppDataStore.LicenseGroupInfo> Groups)
            {
                public bool Equals(ResolvedServices? other) => other is not null && Groups.SequenceEqual(other.Groups);

                public override int GetHashCode() => Groups.Count;
            }

            /// <summary>
            /// Nodes added to or joined into the hub get their connection rows.
            /// </summary>
            private void NodesChanged(IList<VNodeGraphEvent> changes)
            {
                var connections = new List<NodeConnectionViewModel>();
                foreach (var id in changes.Select(c => c switch { VNodeAddedEvent a => a.Id, VNodeUnitedEvent u => u.Id, _ => Guid.Empty }).Where(id => id != Guid.Empty).Distinct())
                {
                    if (nodeHub.FindNode(id) is { } node)
                    {
                        if (!cachedConnections.TryGetValue(id, out var connection))
                        {
                            connection = new NodeConnectionViewModel(node, localNode);
                            cachedConnections[id] = connection;
                        }
                        connections.Add(connection);
                    }
                }
                if (connections.Count > 0)
                {
                    ServerGotClientConnection(connections);
                }
            }

            internal sealed partial class DispatchContext
            {
                public void Run()
                {
                    owner.DatabaseDiscoveredEndpointsUpdated(snapshot);
                }
            }
        }
    }
}
