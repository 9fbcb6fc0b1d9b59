/*
 * Keeps a block list current. It fetches records from the node certificate service, writes them
 * into the block database keyed by each record's addn value, and passes a cutoff 31 days in the
 * past to the database. BeginWatching stores the stopping token and registers the cleanup
 * callback. It then calls Initialize, subscribes to connection-change notifications and starts the
 * first refresh. Each refresh runs on the thread pool and schedules the next one through the clock
 * after it finishes, whether it succeeds or fails. Results are exposed through a replaying entries
 * stream and an observable dictionary.
 */
using System.Linq;
using Microsoft.Extensions.Logging;

internal sealed partial class BlockListService : ClientRule
{
    private readonly BlockDatabase cfeDatabaseClient;
    private readonly NodeCertificateService globalDisconnectAttacksDataClient;
    private readonly Microsoft.Extensions.Logging.ILogger<BlockListService> logger;
    private readonly Clock clock;
    private readonly INameResolver autoActionSettingsManager;
    private readonly ArvWrapper ipRanges;
    private readonly StateObservable<int> fwConnectionsChanged;
    
    private readonly GuidFactory.GuidGenerator md5;

    public BlockListService(BlockDatabase cfeDatabaseClient, NodeCertificateService globalDisconnectAttacksDataClient, Microsoft.Extensions.Logging.ILogger<BlockListService> logger, Clock clock, INameResolver autoActionSettingsManager, ArvWrapper ipRanges, StateObservable<int> fwConnectionsChanged, DiagnosticsSink spaceClientInfo)
    {
        this.cfeDatabaseClient = cfeDatabaseClient; this.globalDisconnectAttacksDataClient = globalDisconnectAttacksDataClient;
        // When the diagnostics sink reports logging disabled, a null logger is used, so every
        // later log call is silently discarded.
        this.logger = (spaceClientInfo.IsLoggingEnabled()) ? logger : Microsoft.Extensions.Logging.Abstractions.NullLogger<BlockListService>.Instance;
        this.clock = clock; this.autoActionSettingsManager = autoActionSettingsManager; this.ipRanges = ipRanges; this.fwConnectionsChanged = fwConnectionsChanged;
        // The generator is built once here and reused by EntryIdFor for every id it produces.
        this.md5 = GuidFactory.gaf(1796649471u);
    }

    /// <summary>
    /// Always returns an empty list; the metrics argument is ignored.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> FilterStrings(System.Collections.Generic.IReadOnlyList<string> metrics) =>
        System.Array.Empty<string>();
    private readonly System.Collections.Generic.IReadOnlyList<string> filterValues = System.Array.Empty<string>();
    public System.Collections.Generic.IReadOnlyList<string> FilterValues => filterValues;

    public void BeginWatching(System.Threading.CancellationToken stoppingToken)
    {
        // With an already-cancelled token nothing is registered, subscribed or refreshed.
        if (stoppingToken.IsCancellationRequested) return;
        var fwConnectionsChangedSubscription = System.Reactive.Disposables.Disposable.Empty;

        // Cancel the subscription if the stopping token is canceled, and don't dispose in a finally block
        // because that would cancel the subscription immediately after starting.
        this.stoppingToken = stoppingToken;
        // The lambda captures the variable rather than its current value, so on cancellation it
        // disposes the subscription assigned below.
        stoppingToken.Register(() => { fwConnectionsChangedSubscription.Dispose(); OnStopped(); });

        Initialize();

        // Only the subscription callback reads and clears this flag. The first notification is
        // dropped, and each later one calls UpdateEntries.
        bool skipNextEvent = true;

        fwConnectionsChangedSubscription = fwConnectionsChanged.Subscribe(_ =>
        {
            if (skipNextEvent) { skipNextEvent = false; return; }
            UpdateEntries();
        });
        // Only the first refresh starts here; later ones are chained through ScheduleRefresh.
        StartRefresh();
    }

    private void ScheduleRefresh()
    {
        // Runs StartRefresh once after 15 minutes. The effective period is therefore 15 minutes
        // plus the duration of the refresh.
        BnnSchedulingExtensions.ScheduleAfter(clock, System.TimeSpan.FromMinutes(15), () => StartRefresh(), StringTable.GetPropertyName(-1584659339));
    }

    private void StartRefresh()
    {
        // This also stops refreshes that were scheduled before cancellation.
        if (stoppingToken.IsCancellationRequested) { return; }
        // The task is not awaited, so the catch below is the only place its failures surface.
        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                await RefreshAsync();
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, "Block list refresh failed.");
                // The success path schedules inside RefreshAsync, so each run queues at most one
                // follow-up.
                if (!stoppingToken.IsCancellationRequested) ScheduleRefresh();
            }
        });
    }

    private void SchedulePublish()
    {
        // Calls PublishEntries once, 12 seconds later, through the same clock.
        BnnSchedulingExtensions.ScheduleAfter(clock, System.TimeSpan.FromSeconds(12), () => PublishEntries(), StringTable.GetPropertyName(-1584658456));
    }

    private void OnStopped() { }

    public string DisplayName => StringTable.GetPropertyName(-1584647221);

    public string SourceName => StringTable.GetPropertyName(-1584647221);

    /// <summary>
    /// Late subscribers receive up to the four most recently published lists.
    /// </summary>
    private readonly System.Reactive.Subjects.ReplaySubject<System.Collections.Generic.IReadOnlyList<PendingChange>> entries = new System.Reactive.Subjects.ReplaySubject<System.Collections.Generic.IReadOnlyList<PendingChange>>(4);
    /// <summary>
    /// Starts as an empty dictionary so that subscribers always have a value.
    /// </summary>
    private readonly ObservableValue<System.Collections.Immutable.ImmutableDictionary<System.Guid, ChangeDetails>> blockListSource = new ObservableValue<System.Collections.Immutable.ImmutableDictionary<System.Guid, ChangeDetails>>(System.Collections.Immutable.ImmutableDictionary<System.Guid, ChangeDetails>.Empty, null);
    public StateObservable<System.Collections.Immutable.ImmutableDictionary<System.Guid, ChangeDetails>> BlockListSource => blockListSource.AsObservable();

    public System.IObservable<System.Collections.Generic.IReadOnlyList<PendingChange>> EntriesStream => System.Reactive.Linq.Observable.AsObservable(entries);

    private System.Guid EntryIdFor(Obvilin.Common.IPRange ip)
    {
        // The input is a fixed prefix plus the range's text, so the same range always yields the
        // same input string.
        string entryIDInput = StringTable.GetPropertyName(-1584659434) + GuidFactory.gae(ip);
        return md5.gaj(entryIDInput).Value;
    }

    private System.Threading.CancellationToken stoppingToken;

    private readonly object syncRoot = new object();

    private PendingChange? ToBlockOption(BlockDatabase.RecommendedBlockWithoutBlockConditionsValues i)
    {
        var iprange = Obvilin.Common.IPRange.ParseOrNull(i.ip);
        // An ip that cannot be parsed produces null instead of a change.
        if ((object)iprange == null) return null;
        return PendingChange.ljx(EntryIdFor(iprange), iprange, StringTable.GetPropertyName(-1584647221), StringTable.GetPropertyName(-1584574620));
    }

    private async System.Threading.Tasks.Task RefreshAsync()
    {
        logger.LogInformation(StringTable.GetPropertyName(-1584659126));
        // A null result skips the database write and the cutoff, but UpdateEntries still runs.
        System.Collections.Generic.IReadOnlyList<DeviceRef> recommended = await globalDisconnectAttacksDataClient.GetNodeCertificatesAsync();
        if (recommended != null)
        {
            logger.LogInformation(StringTable.GetPropertyName(-1584659160), ObjectDumper.DumpToString(recommended));
            // ToDictionary throws on duplicate addn values, which would make the whole
            // RefreshAsync call fail before the entries are updated.
            cfeDatabaseClient.unc(recommended.ToDictionary(item => item.addn, item => new BlockDatabase.GlobalBlockListEntryValues
            {
                entryID = item.addn.ToString(),
                ip = item.addo,
                numberOfCustomers = item.addp,
                numberOfServers = item.addq,
                numberOfBlocks = item.addr,
                score = item.adds,
                dnsHostname = item.addt,
                countryCode = IpOverrideFormatter.qir(item.addu),
                timestamp = BlockDatabase.ToDbTime(item.addv),
            }), clock);
            // The cutoff is 31 days before the clock's current UTC time and is applied after the
            // new records are written.
            var oldestRecord = clock.UtcNow.AddDays(-31);
            cfeDatabaseClient.unj(oldestRecord);
        }
        // This runs even when nothing was fetched.
        UpdateEntries();
        // After a stop, the chain ends here and no further refresh is scheduled.
        if (stoppingToken.IsCancellationRequested) return;
        ScheduleRefresh();
    }
}
