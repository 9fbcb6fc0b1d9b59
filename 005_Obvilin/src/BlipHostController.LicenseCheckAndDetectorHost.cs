/*
 * Picks, per group, the newest upgrade entry that fits the current platform and OS version, and
 * syncs the host's upgrade options and rule lists with that choice. CheckLicenseAsync reads
 * platform, architecture and OS version text from the license service, ranks and narrows the
 * candidates, and prunes lower-priority groups. It then rewrites either the filtered (secondary)
 * state or the unfiltered (primary) state. HosterRunner connects a session, waits up to ten
 * seconds for a peer list reply, prints it and ends the process. DetectorHost stores its
 * dependencies, refreshes time zone data each minute and attaches an observation collector once a
 * database list appears.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class BlipHostController : ConfiguredService
{
    /// <summary>
    /// Returns true when at least one group ends up with a selection, and false otherwise. When
    /// filter is null, the result goes to primaryRules; when a filter is given, it goes to
    /// secondaryRules. The shared upgrade options are edited in either case.
    /// </summary>
    private async Task<bool> CheckLicenseAsync(AccountOverview optionSource, Predicate<(AccountEntry, Version)>? filter)
    {
        var context = new UpgradeContext2();
        context.Platform = this.licenseService.GetAlertLog().Setting().Value();
        context.Architecture = this.licenseService.GetEventLog().Setting().Value();
        var osVersionText = this.licenseService.GetTimeoutPolicy().Setting().Value();
        // The platform name is only set for Windows or Linux; on any other platform it stays null.
        context.PlatformName = context.Platform == AlertEvent.Windows
            ? StringTable.GetPropertyName(-1584451026)
            : context.Platform == AlertEvent.Linux ? StringTable.GetPropertyName(-1584450988) : null;
        context.MinimumVersion = ParseVersion2(StringTable.GetPropertyName(-1584529450));
        var osVersion = ParseVersion2(osVersionText);

        // Candidates are sorted newest service version first, so the first match per group in the
        // loop below is the highest version that fits.
        var candidates = optionSource.Entries
            .Where(context.MatchesPlatform)
            .Select(DetectorMappings.ObservationProjector.ToVersionRange)
            .OrderByDescending(DetectorMappings.ObservationProjector.GetServiceVersion)
            .Where(context.IsApplicable)
            .ToArray();

        // The filter only narrows the list after sorting and the applicability check, so the
        // descending order is kept.
        if (filter != null)
        {
            context.Filter = filter;
            candidates = candidates.Where(context.PassesFilter).ToArray();
        }

        var groupPriorities = portMap;
        // Every group key from portMap starts with no selection. A candidate whose GroupName is
        // not a portMap key makes the indexer below throw KeyNotFoundException.
        var selections = groupPriorities.Keys.ToDictionary(
            _ => _,
            _ => (AccountEntry?)null);

        // A group keeps its first candidate whose OS range, inclusive at both ends, contains the
        // current OS version. Later candidates for the same group are skipped.
        foreach (var candidate in candidates)
        {
            if (selections[candidate.Fourth.GroupName] == null &&
                osVersion >= candidate.minOSVer &&
                osVersion <= candidate.maxOSVer)
            {
                selections[candidate.Fourth.GroupName] = candidate.Fourth;
            }
        }

        // A selected group clears the selection of every group with a lower priority value whose
        // version is strictly older. Example: with priorities A=2 and B=1, A at 3.0 clears B at
        // 2.5, but B at 3.0 stays. A group cleared earlier in this loop no longer clears anything.
        foreach (var groupName in groupPriorities.Keys)
        {
            var threshold = groupPriorities[groupName];
            var selected = selections[groupName];
            if (selected != null)
            {
                var selectedVersion = ParseVersion2(selected.Version);
                foreach (var lowerGroupName in groupPriorities.Where(_ => _.Value < threshold).Select(_ => _.Key).ToArray())
                {
                    var toClear = selections[lowerGroupName];
                    if (toClear != null &&
                        ParseVersion2(toClear.Version) < selectedVersion)
                    {
                        selections[lowerGroupName] = null;
                    }
                }
            }
        }

        // Only groups that still hold an entry after pruning take part in the update.
        var selectedEntries = selections.Values.Where(_ => _ != null).ToArray();
        context.IsFiltered = filter != null;
        var upgradeOptions = this.hoster.Basic.Operations.AvailableUpgradeOptions;

        if (selectedEntries.Any())
        {
            var optionBag = new OptionBag();
            // Options are keyed by GetOptionKey. ToImmutableDictionary throws ArgumentException if
            // two selected entries produce the same key.
            optionBag.availableOptions = selectedEntries
                .Select(context.ToUpgradeOption)
                .ToImmutableDictionary(DetectorMappings.ObservationProjector.GetOptionKey);

            if (context.IsFiltered)
            {
                // In filtered mode, existing options matching the bag's prepared-or-listed test
                // are removed before the new options are written in.
                var obsoleteKeys = upgradeOptions.Value.Where(optionBag.IsPreparedOrListed).Select(_ => _.Key).ToImmutableHashSet();
                if (!obsoleteKeys.IsEmpty)
                {
                    upgradeOptions.Remove(obsoleteKeys);
                }

                if (!optionBag.availableOptions.IsEmpty)
                {
                    upgradeOptions.AddOrSetItems(optionBag.availableOptions);
                }

                // The secondary rules are replaced as a whole, not merged. The list is non-empty
                // here, so the method returns true.
                this.secondaryRules = this.secondaryRules.Clear().AddRange(selectedEntries.OfType<AccountEntry>());
                return !this.secondaryRules.IsEmpty;
            }

            // In unfiltered mode, the removal test is the opposite one: existing options that are
            // neither prepared nor listed are dropped.
            var staleKeys = upgradeOptions.Value.Where(optionBag.IsNotPreparedAndUnlisted).Select(_ => _.Key).ToImmutableHashSet();
            if (!staleKeys.IsEmpty)
            {
                upgradeOptions.Remove(staleKeys);
            }

            if (!optionBag.availableOptions.IsEmpty)
            {
                upgradeOptions.AddOrSetItems(optionBag.availableOptions);
            }

            // The primary rules are replaced by the selection. As with the filtered path, this
            // returns true.
            this.primaryRules = this.primaryRules.Clear().AddRange(selectedEntries.OfType<AccountEntry>());
            return !this.primaryRules.IsEmpty;
        }

        // No group was selected. Filtered mode drops prepared options and empties the secondary
        // rules; unfiltered mode drops unprepared ones and empties the primary rules.
        if (context.IsFiltered)
        {
            var preparedKeys = upgradeOptions.Value.Where(DetectorMappings.ObservationProjector.IsPrepared).Select(_ => _.Key).ToImmutableHashSet();
            if (!preparedKeys.IsEmpty)
            {
                upgradeOptions.Remove(preparedKeys);
            }

            this.secondaryRules = this.secondaryRules.Clear();
            return false;
        }

        var unpreparedKeys = upgradeOptions.Value.Where(DetectorMappings.ObservationProjector.IsNotPrepared).Select(_ => _.Key).ToImmutableHashSet();
        if (!unpreparedKeys.IsEmpty)
        {
            upgradeOptions.Remove(unpreparedKeys);
        }

        this.primaryRules = this.primaryRules.Clear();
        return false;
    }

    /// <summary>
    /// Runs a single connect-and-report cycle. The owner sets the three public fields before
    /// calling RunAsync.
    /// </summary>
    private sealed class HosterRunner
    {
        public BlipHostController Owner = null!;
        public ClientStateDatabase Config = null!;
        public AppConfig Journal = null!;

        internal async Task RunAsync()
        {
            var awaiter = new PendingReplyAwaiter();
            var cancellation = new CancellationTokenSource();
            var logger = this.Owner.loggerFactory.CreateLogger(StringTable.GetPropertyName(-1584537184));
            logger.LogInformation(StringTable.GetPropertyName(-1584537184));

            var root = new Root();
            // The new Root takes the blocking provider from the configured session before the
            // session object is built around it.
            root.Configuration.Settings.BlockingProvider.Update(this.Config.GetSession().GetBlockingProvider());
            var host = new HosterSession(
                root,
                this.Config,
                new ReportWriterFactory(root.Text),
                this.Owner.loggerFactory.CreateLogger<HosterSession>(),
                this.Owner.loggerFactory,
                this.Owner.settingsStore,
                this.Owner.cacheProvider,
                cancellation.Token);
            logger.LogInformation(StringTable.GetPropertyName(-1584448167));

            // The completion source is created before ConnectAsync, so it already exists when the
            // reply callback fires. RunContinuationsAsynchronously keeps the code after the await
            // from running inline on the thread that completes it.
            awaiter.completion = new TaskCompletionSource<PeerListMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            await host.ConnectAsync(awaiter.SetResponse, cancellation.Token);

            // The wait is capped at ten seconds. On timeout, the reply branch is skipped and the
            // process still exits.
            var finished = await Task.WhenAny(awaiter.completion.Task, Task.Delay(TimeSpan.FromSeconds(10)));
            if (finished == awaiter.completion.Task)
            {
                var response = await awaiter.completion.Task;
                // A null reply prints nothing and writes no journal line.
                if (response != null)
                {
                    var discovery = host.GetPeerDiscovery();
                    Console.WriteLine(StringTable.GetPropertyName(-1584448207) + discovery.GetFriendlyName());
                    Console.WriteLine(StringTable.GetPropertyName(-1584448229) + discovery.GetDescription());
                    Console.WriteLine(StringTable.GetPropertyName(-1584448269) + discovery.GetCategory());
                    Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584448352), response.GetAddresses().Count));
                    foreach (var address in response.GetAddresses())
                    {
                        Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584448334), address.GetAddress(), address.GetCreatedTicks()));
                    }

                    // Peers are logged before and after Reset, so the log shows the list both
                    // ways.
                    logger.LogInformation(StringTable.GetPropertyName(-1584448401), DescribeList(host.GetPeers()));
                    host.Reset();
                    logger.LogInformation(StringTable.GetPropertyName(-1584448398), DescribeList(host.GetPeers()));
                    // The journal line carries the current UTC time.
                    FileReader.Append(this.Journal, string.Format(StringTable.GetPropertyName(-1584448474), DateTime.UtcNow));
                    Console.WriteLine(StringTable.GetPropertyName(-1584447490));
                }
            }

            // The process ends with exit code 0 on every path, including a timeout or a null
            // reply.
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Holds the arguments for one HandleUpgradeOptionAsync call so it can run later as a
    /// parameterless task.
    /// </summary>
    private sealed class DispatchContext
    {
        public BlipHostController Owner = null!;
        public string Target = null!;
        public Guid RequestId;
        public Action<BlipMessageFromService> Handler = null!;

        internal async Task SendAsync()
        {
            await this.Owner.HandleUpgradeOptionAsync(this.Target, this.RequestId, this.Handler);
        }
    }

    /// <summary>
    /// Pairs each unicast address with the name of the adapter it belongs to, for use as a
    /// projection over that adapter's addresses.
    /// </summary>
    private sealed class InterfaceAddressSelector
    {
        public NetworkInterface Adapter = null!;

        internal (string, IPAddress) CreateAddressEntry(UnicastIPAddressInformation address)
        {
            return (this.Adapter.Name, address.Address);
        }
    }

    public sealed partial class DetectorHost : ServiceBase
    {
        private readonly StateObservable<SessionHandle?> snapshotSource;
        private readonly NodeCertificateService storeOptions;
        private readonly UptimeService powerControl;
        private readonly TimerPolicy timerPolicy;
        private readonly ObservableValue<NodeInfo?> nodeSource;
        private readonly Root hoster;
        private readonly ReportWriterFactory shutdownGuard;
        private readonly INameResolver ipResolver;
        private readonly ICanHoldChanges changeTracker;
        private readonly StateObservable<ReportSnapshot?> reportSource;
        private readonly StateObservable<TraceRecord?> versionSource;
        private readonly ReportSender reportSender;
        private readonly KeyedRegistry reporter;
        private readonly AppContext messageBus;
        private readonly EnrollmentClient sessionFactory;
        private readonly ICommandGateway clock;
        private readonly SessionHolder keyStore;
        private readonly LicenseGate licenseGate;
        private readonly DiagnosticsSink diagnostics;
        private readonly StateObservable<SmtpReportSender?> notifierSource;
        private readonly ValueNotifier<Detector2> detectorSubject;
        private readonly ValueNotifier<CancelMessage> observationSubject;
        private ILogger<DetectorHost> logger;
        private readonly ILoggerFactory loggerFactory;
        private readonly AccountStore workQueue;
        private DateTime LastZoneCheck;
        /// <summary>
        /// This counter is raised from a timer callback with Interlocked.Increment, so concurrent
        /// ticks never lose a count.
        /// </summary>
        private int failureCount;
        /// <summary>
        /// Made with the callback-only Timer constructor, so it does not fire until it is given a
        /// schedule through Change.
        /// </summary>
        private readonly Timer refreshTimer;
        private bool isActive;
        private BlockingSettingsService? session;
        private Timer ZoneRefreshTimer;
        /// <summary>
        /// Each value pushed into the subject replaces the previous source of observationStream.
        /// </summary>
        private readonly ObservableList<IReadOnlyList<DetectorInfo>?> detectorList = new ObservableList<IReadOnlyList<DetectorInfo>?>();
        private readonly IObservable<IReadOnlyList<BlipObservationRecord>> observationStream;
        private readonly Subject<IObservable<IReadOnlyList<BlipObservationRecord>>> pendingObservations;

        /// <summary>
        /// 変数を初期化する。
        /// </summary>
        public DetectorHost(ILoggerFactory loggerFactory, AccountStore workQueue, StateObservable<SessionHandle?> snapshotSource, NodeCertificateService storeOptions,
            UptimeService powerControl, TimerPolicy timerPolicy, ObservableValue<NodeInfo?> nodeSource, Root hoster, ReportWriterFactory shutdownGuard, INameResolver ipResolver,
            ICanHoldChanges changeTracker, StateObservable<ReportSnapshot?> reportSource, StateObservable<TraceRecord?> versionSource, ReportSender reportSender,
            KeyedRegistry reporter, AppContext messageBus, EnrollmentClient sessionFactory, ICommandGateway clock, SessionHolder keyStore, LicenseGate licenseGate,
            DiagnosticsSink diagnostics, StateObservable<SmtpReportSender?> notifierSource, ValueNotifier<Detector2> detectorSubject, ValueNotifier<CancelMessage> observationSubject)
            : base(new Type[]
            {
                typeof(MessageSubscription<RelayMessage>),
                typeof(SessionHandle),
                typeof(ReportSnapshot),
                typeof(TraceRecord),
                typeof(NodeInfo),
            })
        {
            this.snapshotSource = snapshotSource;
            this.storeOptions = storeOptions;
            this.powerControl = powerControl;
            this.timerPolicy = timerPolicy;
            this.nodeSource = nodeSource;
            this.hoster = hoster;
            this.shutdownGuard = shutdownGuard;
            this.ipResolver = ipResolver;
            this.changeTracker = changeTracker;
            this.reportSource = reportSource;
            this.versionSource = versionSource;
            this.reportSender = reportSender;
            this.reporter = reporter;
            this.messageBus = messageBus;
            this.sessionFactory = sessionFactory;
            this.clock = clock;
            this.keyStore = keyStore;
            this.licenseGate = licenseGate;
            this.diagnostics = diagnostics;
            this.notifierSource = notifierSource;
            this.detectorSubject = detectorSubject;
            this.observationSubject = observationSubject;
            this.loggerFactory = loggerFactory;
            this.workQueue = workQueue;
            this.logger = loggerFactory.CreateLogger<DetectorHost>();

            // Registers the four value sources that match the dependency types passed to the base
            // constructor.
            this.SetDependencyOn<SessionHandle>(snapshotSource);
            this.SetDependencyOn<ReportSnapshot>(reportSource);
            this.SetDependencyOn<TraceRecord>(versionSource);
            this.SetDependencyOn<NodeInfo>(nodeSource);

            this.pendingObservations = new Subject<IObservable<IReadOnlyList<BlipObservationRecord>>>();
            // Switch makes observationStream follow only the latest inner sequence pushed into the
            // subject and drops the previous one.
            this.observationStream = this.pendingObservations.Switch();

            // Time zone data is filled in once at construction; the timer below first fires one
            // minute later and then every minute.
            this.RefreshTimeZone();

            this.ZoneRefreshTimer = new Timer(
                this.OnZoneRefreshTick,
                null,
                TimeSpan.FromMinutes(1),
                TimeSpan.FromMinutes(1));

            this.refreshTimer = new Timer(state =>
            {
                // Ticks do nothing while the host is inactive, and the counter stays as it is.
                if (!this.isActive)
                {
                    return;
                }

                // The counter is incremented atomically and then published to the primary store.
                // The log line also records the count of continuous blocks.
                var incrementedValue = Interlocked.Increment(ref this.failureCount);
                this.powerControl.GetPrimaryStore().ObserveChange(incrementedValue);
                this.logger.LogInformation(string.Format(StringTable.GetPropertyName(-1584452772), DateTime.UtcNow, incrementedValue, this.hoster.Status.ContinuousBlocks.ContinuousBlocks.Value.Count));
            });

            // The secondary store is disabled, and the primary store starts from zero before any
            // tick can raise it.
            this.powerControl.GetSecondaryStore().SetEnabled(false);
            this.powerControl.GetPrimaryStore().ObserveChange(0L);

            this.SubscribeToUpdates();
        }

        private void SubscribeToUpdates()
        {
            // The collector reads the host's latest IP observations. It is the same object for
            // both subscriptions below.
            var collector = new ObservationCollector();
            collector.Owner = this;
            collector.Observations = this.hoster.Status.IPInfo.LatestIPObservations;

            // FirstAsync takes only the first non-null database list, so Collect runs once and the
            // subscription then completes.
            this.workQueue.Databases
                .AsObservable()
                .FirstAsync(_ => _ != null)
                .Subscribe(collector.Collect);

            this.GetObservations().Subscribe(collector.Publish);
        }

        /// <summary>
        /// タイマーイベント。
        /// </summary>
        private void OnZoneRefreshTick(object? state)
        {
            var now = DateTime.Now;
            var timeSpan = now - this.LastZoneCheck;
            if (timeSpan.TotalMinutes > 58.8 ||
                timeSpan.TotalMinutes < 61.1)
            {
                this.RefreshTimeZone();
            }

            // The check time is updated on every tick.
            this.LastZoneCheck = now;
        }

        private void RefreshTimeZone()
        {
            // Clearing the cache makes TimeZoneInfo.Local re-read the system setting, which picks
            // up a time zone change while the process runs.
            TimeZoneInfo.ClearCachedData();
            var env = this.hoster.Basic.Environment;

            var timeZoneInfo = TimeZoneInfo.Local;

            try
            {
                // GetSystemDefault throws DateTimeZoneNotFoundException when the system zone
                // cannot be mapped to a TZDB zone; the catch below handles that case.
                var tzi = NodaTime.DateTimeZoneProviders.Tzdb.GetSystemDefault();
                // The offset is the total number of seconds, formatted in invariant culture. For
                // example, +05:30 gives "19800" and -05:00 gives "-18000".
                var currentUTCOffset = tzi.GetUtcOffset(NodaTime.SystemClock.Instance.GetCurrentInstant()).Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
                env.TZID.Update(tzi.Id);
                env.CurrentUTCOffset.Update(currentUTCOffset);
            }
            catch (NodaTime.TimeZones.DateTimeZoneNotFoundException)
            {
                // If the zone cannot be resolved, both environment values are set to null, so
                // stale values are not left behind.
                env.TZID.Update(null);
                env.CurrentUTCOffset.Update(null);
            }
        }

        /// <summary>
        /// タイマーイベント。
        /// </summary>
        private void OnHeartbeat(object? state)
        {
            // Does the same work as the refreshTimer callback: it returns while inactive,
            // otherwise increments the shared counter atomically, publishes it and logs.
            if (!this.isActive)
            {
                return;
            }

            var incrementedValue = Interlocked.Increment(ref this.failureCount);
            this.powerControl.GetPrimaryStore().ObserveChange(incrementedValue);

            this.logger.LogInformation(string.Format(StringTable.GetPropertyName(-1584452772), DateTime.UtcNow, incrementedValue, this.hoster.Status.ContinuousBlocks.ContinuousBlocks.Value.Count));
        }
    }
}
