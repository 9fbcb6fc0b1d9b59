/*
 * Provides three helpers nested in the shell App: a text log that starts a new file each UTC day,
 * a bridge between stored settings and the theme and time options, and a tracker that merges
 * database-reported nodes with live hub connections into a published endpoint list. In the
 * tracker, Start wires resolver snapshots and license-database events, throttled, into
 * LicenseDatabaseUpdated. That method asks localNode to gather database info, and
 * DatabaseGathersInfo queues the result on the dispatcher through a DispatchContext.
 * DatabaseDiscoveredEndpointsUpdated and ServerGotClientConnection rebuild AllEndpoints.
 * UpdateEndpointEntries then filters AllEndpoints against LoopbackOrSetupEndpointIDs and publishes
 * the visible list through AllEndpointsMediator. These fields are read and replaced without any
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using ReactiveUI;
using Obvilin.Service.Shared;
using Obvilin.Known;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Backend.Client;
using Obvilin.Core.Common;

namespace Shell
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public sealed partial class App : Application
    {
        internal sealed partial record ActionHolder;

        public sealed record NodeIdRecord(Guid NodeGuid);

        /// <summary>
        /// Appends timestamped lines to a per-day file in the cache folder and opens a new file at
        /// the first write after the UTC date changes.
        /// </summary>
        internal sealed class DailyLogWriter
        {
            private readonly string tag;
            /// <summary>
            /// Null until the first write, then holds the open stream and the UTC date its file was
            /// named for.
            /// </summary>
            private (StreamWriter dest, DateTime date)? writer;
            private readonly FolderPath directory;
            private readonly Action<string> write;
            /// <summary>
            /// Serializes WriteLine so that stamping, file rollover and flushing happen as one step
            /// per line.
            /// </summary>
            private readonly object lock_ = new object();
            /// <summary>
            /// Shared no-op handed out by GetWriter, so callers can invoke the result without a
            /// null check.
            /// </summary>
            private static readonly Action<string> NothingToDo = _ => { };

            public DailyLogWriter(string tag)
            {
                // Blank or null tags become empty and tags outside letters, digits, dot,
                // underscore and dash become "#", so the tag is always safe inside a file name;
                // "svc-1" is kept, while "my log" becomes "#".
                if (string.IsNullOrWhiteSpace(tag))
                    this.tag = "";
                else if (Regex.Match(tag, "^[a-zA-Z0-9._-]+$").Success)
                    this.tag = tag;
                else
                    this.tag = "#";

                this.directory = App.GetServiceHost().GetCacheFolder();
                App.serviceState.Schedule(this.tag);
                // Built once, so every GetWriter(true) call returns the same delegate instance.
                this.write = text => WriteLine(text);
            }

            /// <summary>
            /// The flag chooses between real logging and a silent sink, and callers keep the
            /// returned delegate.
            /// </summary>
            public Action<string> GetWriter(bool debounce)
            {
                if (debounce)
                    return write;
                else
                    return NothingToDo;
            }

            public void WriteIf(string text, bool debounce)
            {
                if (debounce)
                    WriteLine(text);
            }

            /// <inheritdoc cref="TextWriter.WriteLine(string?)"/>
            public void WriteLine(string text)
            {
                lock (lock_)
                {
                    // UTC drives both the line stamp and the file choice, so files roll at UTC
                    // midnight, not local midnight.
                    DateTime time = DateTime.UtcNow;
                    string output = time.ToString("s") + " : " + text;
                    StreamWriter dest = getWriter(time);
                    dest.WriteLine(output);
                    // Flushing after every line keeps the file current for readers that share it.
                    dest.Flush();
                }
            }

            private StreamWriter createWriter(in DateTime dateTime)
            {
                // Tag "svc" gives "svcw", then the eight-digit UTC date, then "w.log"; an empty
                // tag gives a name that starts with "w".
                string name = $"{tag}w{dateTime:yyyyMMdd}w.log";
                var sl = this.directory.GetFile(name);
                // Append mode creates the file if needed and continues an existing one, and the
                // share flags let other processes read or delete it while it is open.
                var stream = new FileStream(sl.GetFullPath(), FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete);
                var encoding = Encodings.UTF8WithoutBOM;
                return new StreamWriter(stream, encoding);
            }

            private StreamWriter getWriter(in DateTime newDateTime)
            {
                // Matches when writer is still null, which happens on the first write.
                if (writer is not var (current, date))
                {
                    var newDate = newDateTime.Date;
                    var newWriter = createWriter(in newDate);
                    writer = (newWriter, newDate);
                    return newWriter;
                }

                // Same UTC day, so the open stream is reused.
                if (date == newDateTime.Date)
                    return current;

                // The date has changed, so a new file for the new day replaces the stored writer.
                var newDate2 = newDateTime.Date;
                var newWriter2 = createWriter(in newDate2);
                writer = (newWriter2, newDate2);
                return newWriter2;
            }
        }

        /// <summary>
        /// Maps between the stored settings object and the theme, logging and time options;
        /// settingsSource and owner must be set before any call.
        /// </summary>
        private sealed class SettingsBridge
        {
            public AppDataStore settingsSource;
            public App owner;

            internal void ApplyLoggingFlags(ImmutableHashSet<string> x)
            {
                settingsSource.GetSettings().LoggingFlags = x;
            }

            internal void ApplyTheme()
            {
                // The match is exact and case-sensitive, and any other value, including null,
                // selects no explicit theme mode.
                switch (settingsSource.GetSettings().UITheme)
                {
                    case "Dark":
                        owner.ApplyThemeMode(global::ThemeMode.Dark);
                        break;
                    case "Bright":
                        owner.ApplyThemeMode(global::ThemeMode.Bright);
                        break;
                    default:
                        owner.ApplyThemeMode(null);
                        break;
                }
            }

            internal void ApplyTimeSettings(TimeSettings x)
            {
                settingsSource.GetSettings().TimeUseSystemFormat = x.UseSystemFormat;
                // Stored as the enum name, which LoadTimeSettings parses back.
                settingsSource.GetSettings().TimeTimeZoneToShow = x.TimeZoneToShow.ToString();
            }

            internal TimeSettings LoadTimeSettings()
            {
                // A missing or unparsable stored value falls back to TimeReference.Origin.
                var tz = TimeReference.Origin;
                if (Enum.TryParse<TimeReference>(settingsSource.GetSettings().TimeTimeZoneToShow, out var tz2))
                    tz = tz2;
                return new TimeSettings(settingsSource.GetSettings().TimeUseSystemFormat, tz);
            }
        }

        internal sealed partial class DiscoveredNodesTracker
        {
            private readonly IUpgradeService localNode;
            private readonly NodeHub nodeHub;
            private readonly Dispatcher dispatcher;
            private readonly InAppLogger endpointLogger;

            /// <summary>
            /// Hub connections keyed by NodeID, so a node that drops out and reappears gets its
            /// earlier view model; the shown code only adds entries.
            /// </summary>
            private readonly Dictionary<Guid, NodeConnectionViewModel> cachedConnections = new();
            /// <summary>
            /// Every NodeID kept by the last database merge; entries outside it that are not
            /// flagged as loopback or setup are hidden.
            /// </summary>
            private ImmutableHashSet<Guid> LoopbackOrSetupEndpointIDs = ImmutableHashSet<Guid>.Empty;
            /// <summary>
            /// Full merged list, including entries that UpdateEndpointEntries hides.
            /// </summary>
            private ImmutableList<EndpointItemViewModel> AllEndpoints = ImmutableList<EndpointItemViewModel>.Empty;
            private readonly MutableCurrentValue<ImmutableList<EndpointItemViewModel>> AllEndpointsMediator;

            public DiscoveredNodesTracker(IUpgradeService localNode, NodeHub nodeHub, Dispatcher dispatcher)
            {
                this.localNode = localNode;
                this.nodeHub = nodeHub;
                this.dispatcher = dispatcher;
                this.endpointLogger = InAppLog.MakeLogger("discovery");

                this.AllEndpointsMediator = new(ImmutableList<EndpointItemViewModel>.Empty, Lifetime.AppLifetime);
            }

            private void DatabaseDiscoveredEndpointsUpdated(DirectoryCollectedConsoleInfoResponseModel resultGotFromDatabase)
            {
                var existingEndpoints = AllEndpoints;

                // Only key presence is used below; ToDictionary throws if two existing entries
                // share a NodeID.
                var existingModelsLookup = existingEndpoints.Select((x, i) => (x, i)).ToDictionary(
                    tuple => tuple.x.NodeID,
                    tuple => tuple.i);

                var newDiscoveredEndpointsBuilder = existingEndpoints.ToBuilder();
                var members = resultGotFromDatabase.CollectedConsoleInfo
                    .SelectMany(x => x.NodeInfos)
                    .Select(x => x.NodeID)
                    .ToHashSet();

                endpointLogger.Log("Database services: " + resultGotFromDatabase.CollectedConsoleInfo.DumpObjectToString());
                endpointLogger.Log("Database says these are members: " + string.Join(", ", members));
                endpointLogger.Log("We found these existing endpoints: " + string.Join(", ", existingEndpoints.Select(x => x.NodeID.ToString())));
                // Drops entries the database no longer lists unless they are flagged as loopback
                // or setup; an unflagged node X missing from members is removed here.
                newDiscoveredEndpointsBuilder.RemoveAll(
                    x => x.KnownToBeLoopbackOrInSetupPhase == false
                        && members.Contains(x.NodeID) == false);

                foreach (var service in resultGotFromDatabase.CollectedConsoleInfo)
                {
                    // Throws if one service lists the same LicenseGroupID twice.
                    var licenseGroups = service.LicenseGroupInfos.ToDictionary(x => x.LicenseGroupID);
                    foreach (var i in service.NodeInfos)
                    {
                        endpointLogger.Log($"Database lists {i.NodeID}.");
                        // Nodes already in the list keep their existing view model and are not
                        // rebuilt.
                        if (existingModelsLookup.ContainsKey(i.NodeID))
                        {
                            endpointLogger.Log($"We found {i.NodeID} being discovered already.");
                        }
                        else if (licenseGroups.TryGetValue(i.LicenseGroupID, out var groupViewModel))
                        {
                            endpointLogger.Log($"Database says it is in {i.LicenseGroupID}, which is {groupViewModel.Name}.");

                            var newWindowViewModel = new NodeInfoViewModel(service, i, groupViewModel, localNode);
                            var x = new EndpointItemViewModel(newWindowViewModel);

                            if (cachedConnections.TryGetValue(i.NodeID, out var cachedConnection))
                            {
                                x.ReplaceEndpoint(cachedConnection);
                            }
                            else
                            {
                                // A hub client is attached only when its current status has a
                                // value; otherwise the item is added without an endpoint.
                                var matchingClient = nodeHub.FindNode(i.NodeID);
                                if (matchingClient != null)
                                {
                                    var status = matchingClient.GetStatus().Value;
                                    if (status.HasValue)
                                    {
                                        var connection = new NodeConnectionViewModel(matchingClient, localNode);
                                        cachedConnections[i.NodeID] = connection;
                                        x.ReplaceEndpoint(connection);
                                    }
                                }
                            }
                            ServiceUpgradeAvailability.Get(i.NodeID, x);
                            newDiscoveredEndpointsBuilder.Add(x);
                        }
                    }
                }
                // Every NodeID in the merged list, loopback and setup entries included.
                LoopbackOrSetupEndpointIDs = newDiscoveredEndpointsBuilder.Select(x => x.NodeID).ToImmutableHashSet();

                endpointLogger.Log("We think these should be displayed: " + string.Join(", ", LoopbackOrSetupEndpointIDs));
                nodeHub.SetActiveIds(LoopbackOrSetupEndpointIDs);

                AllEndpoints = newDiscoveredEndpointsBuilder.ToImmutable();
                UpdateEndpointEntries();
            }

            public void Start()
            {
                localNode.GetResolver().GetSnapshot().AsObservable()
                    .Select(x => new ResolvedServices(x))
                    .DistinctUntilChanged()
                    .Do(LogServicesUpdated)
                    .Select(_ => Unit.Default)
                    .Merge(localNode.ObserveLicenseDatabaseUpdated())
                    .Throttle(TimeSpan.FromSeconds(0.9))
                    .Subscribe(LicenseDatabaseUpdated);

                InAppLog.MakeLogger("changes");

                // Collects hub changes into quarter-second batches, drops empty batches and
                // delivers the rest to NodesChanged on the UI thread.
                nodeHub.ObserveChanges()
                    .Buffer(TimeSpan.FromSeconds(0.25))
                    .Where(x => x.Count > 0)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(NodesChanged);
            }

            /// <summary>
            /// Attaches each new connection to the entry with the same NodeID or adds a new entry
            /// for it.
            /// </summary>
            private void ServerGotClientConnection(IReadOnlyList<NodeConnectionViewModel> clientConnections)
            {
                var newDiscoveredEndpointsBuilder = AllEndpoints.ToBuilder();
                foreach (var item in clientConnections)
                {
                    var clientWindow = newDiscoveredEndpointsBuilder.FirstOrDefault(x => x.NodeID == item.NodeID);
                    if (clientWindow != null)
                    {
                        ServiceUpgradeAvailability.Get(clientWindow.NodeID, clientWindow);
                        clientWindow.ReplaceEndpoint(item);
                    }
                    else
                    {
                        var newModel = new EndpointItemViewModel(item);
                        ServiceUpgradeAvailability.Get(newModel.NodeID, newModel);
                        newDiscoveredEndpointsBuilder.Add(newModel);
                    }
                }

                // Only a growing list is republished; replacing endpoints on existing items
                // changes those items in place, so with three entries and two matching connections
                // nothing is republished.
                if (newDiscoveredEndpointsBuilder.Count != AllEndpoints.Count)
                {
                    AllEndpoints = newDiscoveredEndpointsBuilder.ToImmutable();
                    UpdateEndpointEntries();
                }
            }

            /// <summary>
            /// Returns the filtered list and leaves the input list unchanged, while the out list
            /// names the removed NodeIDs.
            /// </summary>
            private ImmutableList<EndpointItemViewModel> RemoveObsolete(ImmutableList<EndpointItemViewModel> endpoints, out ImmutableList<Guid> obsolescenceEndpoints)
            {
                // An out parameter cannot be captured by the lambda, so the removals are collected
                // in a local builder and assigned afterwards.
                obsolescenceEndpoints = ImmutableList<Guid>.Empty;
                var obsolescenceEndpointsBuilder = obsolescenceEndpoints.ToBuilder();

                var visibleWindows = endpoints.RemoveAll(x =>
                {
                    bool remove = !x.KnownToBeLoopbackOrInSetupPhase && !LoopbackOrSetupEndpointIDs.Contains(x.NodeID);
                    if (remove)
                        obsolescenceEndpointsBuilder.Add(x.NodeID);
                    return remove;
                });

                obsolescenceEndpoints = obsolescenceEndpointsBuilder.ToImmutable();
                return visibleWindows;
            }

            private void UpdateEndpointEntries()
            {
                endpointLogger.Log("There're these in AllEndpoints: " + string.Join(", ", AllEndpoints.Select(x => x.NodeID.ToString())));
                endpointLogger.Log("We have: " + string.Join(", ", LoopbackOrSetupEndpointIDs));

                // AllEndpoints itself keeps the hidden entries; only the published list drops
                // them.
                var visibleWindows = RemoveObsolete(AllEndpoints, out var obsolescenceEndpoints);
                // Passes the hidden NodeIDs to the hub, even when the list is empty.
                nodeHub.RefreshNodes(obsolescenceEndpoints);

                endpointLogger.Log("Visible endpoints: " + string.Join(", ", visibleWindows.Select(x => x.NodeID.ToString())));

                AllEndpointsMediator.Update(visibleWindows);
            }

            public ICurrentValue<ImmutableList<EndpointItemViewModel>> GetNodesStream()
            {
                // Callers get the mediator's current value, which each UpdateEndpointEntries call
                // replaces.
                return AllEndpointsMediator.CurrentValue;
            }

            private void LogServicesUpdated(ResolvedServices services)
            {
                localNode.OfflineMessageQueue.Add("Database services updated: " + services.DumpObjectToString());
            }

            private void LicenseDatabaseUpdated(Unit _)
            {
                endpointLogger.Log("LicenseDatabaseUpdated");
                localNode.OfflineMessageQueue.Add("LicenseDatabaseUpdated");
                // The merge is deferred until localNode has gathered database info, which arrives
                // in DatabaseGathersInfo.
                localNode.ExecuteWhenDatabaseGathersInfo(DatabaseGathersInfo);
            }

            private void DatabaseGathersInfo(DirectoryCollectedConsoleInfoResponseModel snapshot, IReadOnlyList<AuthenticationTicket> endpoints)
            {
                var context = new DispatchContext();
                context.owner = this;
                context.endpoints = endpoints;
                context.snapshot = snapshot;
                // Throttle emits on a background scheduler, so the snapshot is queued with
                // BeginInvoke onto the dispatcher thread and this method returns at once.
                dispatcher.BeginInvoke(new Action(context.Run));
            }

            internal sealed partial class DispatchContext
            {
                /// <summary>
                /// Carries the gathered tickets, snapshot and owning tracker into the dispatcher
                /// callback Run.
                /// </summary>
                public IReadOnlyList<AuthenticationTicket> endpoints;
                public DirectoryCollectedConsoleInfoResponseModel snapshot;
                public DiscoveredNodesTracker owner;
            }
        }
    }
}
