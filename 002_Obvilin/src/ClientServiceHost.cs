/*
 * Serves as the hub that the client service's parts share. It holds the injected stores, publisher
 * and subscriber, and turns internal state changes into events published to the user interface.
 * The constructor starts the geographical database provider, then builds the override sync,
 * database maintainer and helpers, and subscribes to request events so that relay status, database
 * info and matching phases are pushed again on demand. Matching phases, license info and the
 * country lookup live in MutableCurrentValue holders; the observables of the matching phases,
 * database date and country lookup drive publishing. Exception messages are batched before they go
 * out as log events, and BuildSettingsPages must run before settings payloads can resolve any page
 * key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Obvilin.Client;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;
using Obvilin.RemoteStatus.Common.Communication;

public sealed class ClientServiceHost
{
    /// <summary>
    /// Resolved once, when the type is initialized, against the assembly location; SetComputerGuid
    /// overwrites this file on every call.
    /// </summary>
    private static readonly string cidFilePath = EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036210269));
    private readonly IWhitelist whitelist;
    private readonly IBanPardonStore banPardonStore;
    private readonly IBanEventSource banEventSource;
    private readonly RepositoryFactory repositoryFactory;
    private readonly IServiceEventSubscriber subscriber;
    private readonly IEventPublisher eventPublisher;
    private readonly IEmailSender emailSender;
    private readonly IDisplayInfoProvider displayInfoProvider;
    private readonly GlobalBlacklistUpdater globalBlacklistUpdater;
    private readonly IArchiveStore archiveStore;
    private readonly GeoIPRecorder geoIPRecorder;
    /// <summary>
    /// Stays null until BuildSettingsPages runs, so GetSettingsPages returns null before then.
    /// </summary>
    private NamedItemGroup[] settingsPages = null;

    /// <summary>
    /// Null means the setting has not been read yet; after the first read the cached value is
    /// returned and later changes to the stored setting are not picked up.
    /// </summary>
    private bool? diagnosticsTracingEnabled = null;

    private bool relayActive = false;
    /// <summary>
    /// The immutable dictionary is replaced as a whole on each change, so every observable
    /// notification carries a complete snapshot rather than a dictionary being mutated.
    /// </summary>
    private readonly MutableCurrentValue<ImmutableDictionary<string, MatchingPhase>> matchingPhases = new MutableCurrentValue<ImmutableDictionary<string, MatchingPhase>>(ImmutableDictionary<string, MatchingPhase>.Empty);
    /// <summary>
    /// Guards the read-modify-write in SetMatchingPhase so that two concurrent updates cannot lose
    /// each other's entry.
    /// </summary>
    private readonly object matchingPhaseLock = new object();
    private readonly ISerializer serializer;
    /// <summary>
    /// Read once at construction and passed to the geographical provider's Initialize.
    /// </summary>
    private readonly MutableCurrentValue<bool> forced = new MutableCurrentValue<bool>(ClientProgram.IsForced());
    /// <summary>
    /// Completes with true when the country lookup first becomes non-null.
    /// </summary>
    private readonly Task<bool> geoDatabaseReady;
    private readonly MutableCurrentValue<RGeoIPOverrideEntryModel[]> geoIPOverrides;
    private readonly MutableCurrentValue<IGeographicalCountryLookup> countryLookup;
    /// <summary>
    /// Fed by LogException and drained by the buffered subscription set up in the constructor.
    /// </summary>
    private readonly Subject<string> exceptionMessages = new Subject<string>();
    private GeographicalDatabaseMaintainer databaseMaintainer;
    private GeoIPOverrideSync geoIPOverrideSync;
    private GeoIpResolver geoIpResolver;
    private GeographicalEfficientDatabaseProviderMaxMind databaseProvider;
    private Guid? computerGuid = null;
    private MutableCurrentValue<RemoteStatusRelayLicenseInfo> licenseInfo = new MutableCurrentValue<RemoteStatusRelayLicenseInfo>(null);
    private LicenseRefresher licenseRefresher = null;
    /// <summary>
    /// Holds a one-shot delay in ticks, accessed only through Interlocked so RequestDelay and
    /// TakeDelay can run on different threads.
    /// </summary>
    private long pendingDelayTicks = TimeSpan.Zero.Ticks;
    private RelayClient.ServerEndpoints relayEndpoints = null;
    private IConditionFormatter conditionFormatter;
    private INameSetter nameSetter;

    /// <summary>
    /// Order matters here: the geographical provider must be created before the subscription that
    /// calls databaseProvider.ResyncDatabase, and the lookup holders before the maintainer and
    /// resolver that receive them. archiveStore is stored without a null check, so GetArchiveStore
    /// may return null.
    /// </summary>
    internal ClientServiceHost(IWhitelist whitelist, IBanPardonStore banPardonStore, IBanEventSource banEventSource, RepositoryFactory repositoryFactory, IServiceEventSubscriber subscriber, IEventPublisher eventPublisher, IEmailSender emailSender, IDisplayInfoProvider displayInfoProvider, IArchiveStore archiveStore)
    {
        if (whitelist == null) throw new ArgumentNullException(StringResolver.GetString(2036210181));
        if (banPardonStore == null) throw new ArgumentNullException(StringResolver.GetString(2036210190));
        if (banEventSource == null) throw new ArgumentNullException(StringResolver.GetString(2036210195));
        if (repositoryFactory == null) throw new ArgumentNullException(StringResolver.GetString(2036210212));
        if (subscriber == null) throw new ArgumentNullException(StringResolver.GetString(2036210217));
        if (eventPublisher == null) throw new ArgumentNullException(StringResolver.GetString(2036210226));
        if (emailSender == null) throw new ArgumentNullException(StringResolver.GetString(2036210247));
        if (displayInfoProvider == null) throw new ArgumentNullException(StringResolver.GetString(2036210248));

        this.whitelist = whitelist;
        this.banPardonStore = banPardonStore;
        this.banEventSource = banEventSource;
        this.repositoryFactory = repositoryFactory;
        this.subscriber = subscriber;
        this.eventPublisher = eventPublisher;
        this.emailSender = emailSender;
        this.displayInfoProvider = displayInfoProvider;
        this.archiveStore = archiveStore;

        #pragma warning disable S1699 // Constructors should only call non-overridable methods
        // At this point the serializer, lookups, updaters and recorder fields are still null while
        // this is passed out.
        SettingsStore.Connect(this);

        // Local holders whose values are written by the provider callbacks; only the views and
        // observables derived from them outlive the constructor.
        MutableCurrentValue<IGeographicalEfficientLoadedDatabase> currentGeographicalDatabase = new MutableCurrentValue<IGeographicalEfficientLoadedDatabase>(null);
        MutableCurrentValue<DateTime?> databaseDate = new MutableCurrentValue<DateTime?>(null);
        InitializeGeographicalProvider(currentGeographicalDatabase, databaseDate);

        // Routes ISerializer.Serialize to BuildSettingsPayload on this host.
        this.serializer = new PayloadBuilderAdapter(this);
        this.emailSender.Initialize(this);

        geoIPOverrides = new MutableCurrentValue<RGeoIPOverrideEntryModel[]>(new RGeoIPOverrideEntryModel[0]);
        this.geoIPOverrideSync = new GeoIPOverrideSync(this.repositoryFactory, geoIPOverrides, this.subscriber);

        countryLookup = new MutableCurrentValue<IGeographicalCountryLookup>(null);
        // countryLookup is handed over as the writable holder, while the loaded database and the
        // overrides are passed as read-only CurrentValue views.
        this.databaseMaintainer = new GeographicalDatabaseMaintainer(currentGeographicalDatabase.CurrentValue, countryLookup, geoIPOverrides.CurrentValue);

        // Wait for the geographical database to be initialized,
        // then publish the database information whenever it changes

        geoDatabaseReady = countryLookup.Observable.FirstAsync(lookup => lookup != null).Select(lookup => true).ToTask();

        // CombineLatest emits only once both the date and the lookup have produced a value, then
        // again on each later change of either, so the published info always pairs the latest date
        // with the latest lookup.
        databaseDate.Observable.CombineLatest(countryLookup.Observable, (a, b) => new {time = a, lookup = b}).Subscribe(a => PublishGeographicalDatabaseInfo(a.time, a.lookup));

        // The incoming events array is ignored; any matching request simply re-publishes the
        // stored relay status.
        this.subscriber.Subscribe(events => PublishRelayStatus(), StringResolver.GetString(2036213518), new string[0]);

        // Reads the holders' values at request time, so the reply reflects the current database
        // even if no change has occurred since the last push.
        this.subscriber.Subscribe(events => PublishGeographicalDatabaseInfo(databaseDate.Value, countryLookup.Value), StringResolver.GetString(2036208911), new string[0]);

        this.subscriber.Subscribe(events =>
        {
            // Only the first database-info event in the batch is used; if the batch has none,
            // nothing is resynced.
            GeographicalDatabaseInfoServiceEvent info = events.OfType<GeographicalDatabaseInfoServiceEvent>().FirstOrDefault();
            if (info != null)
            {
                databaseProvider.ResyncDatabase(info.GetDatabaseType(), info.GetDatabaseVersion());
            }
        }, StringResolver.GetString(2036237325), new string[0]);

        // The resolver receives a read-only view of the lookup, so it sees later lookup changes;
        // SetGeoIpResolver can replace it.
        geoIpResolver = new GeoIpResolver(countryLookup.CurrentValue);

        // Created after the publisher, serializer and geographical fields are assigned, so these
        // helpers receive a host whose fields are already set.
        this.globalBlacklistUpdater = new GlobalBlacklistUpdater(this);
        this.geoIPRecorder = new GeoIPRecorder(this);

        // Collects messages into a list every 0.75 seconds, or sooner once 5000 are queued; empty
        // windows are dropped, so 12 exceptions within one window produce a single PublishAll with
        // 12 log events.
        exceptionMessages.Buffer(TimeSpan.FromSeconds(0.75), 5000)
            .Where(buffer => buffer.Count > 0)
            .Subscribe(logMessages => PublishLogMessages(logMessages));

        // Each replacement of the matching-phase dictionary re-publishes the full set, so
        // SetMatchingPhase needs no explicit publish call.
        matchingPhases.Observable.Subscribe(phases =>
        {
            this.PublishMatchingPhases();
        });

        //
        // Initial service push
        //

        PublishMatchingPhases();

        //
        // Re-push service state again if requested
        //

        this.subscriber.Subscribe(events => this.PublishMatchingPhases(), StringResolver.GetString(2036221683), new string[0]);

        // ReevaluateWhitelist already has the event-handler signature, so it is passed directly.
        this.subscriber.Subscribe(ReevaluateWhitelist, StringResolver.GetString(2036244123), new string[0]);

        // new network address detected, reevaluate the whitelist
        NetworkChange.NetworkAddressChanged += delegate
        {
            // The event's sender and arguments are not used; both are passed as null.
            this.OnNetworkAddressChanged(null, null);
        };

        #pragma warning restore S1699 // Constructors should only call non-overridable methods
    }

    /// <summary>
    /// Returns the event distribution bus
    /// </summary>
    public IEventPublisher GetEventPublisher()
    {
        return eventPublisher;
    }

    /// <summary>
    /// Whether the diagnostics tracing/logging is enabled
    /// </summary>
    public bool IsDiagnosticsTracingEnabled()
    {
        // Loads settings from the repository only on the first call and caches the result in the
        // nullable field.
        if (!diagnosticsTracingEnabled.HasValue)
        {
            Settings info = new Settings(repositoryFactory);
            diagnosticsTracingEnabled = info.DiagnosticsTracingEnabled;
        }
        return diagnosticsTracingEnabled.Value;
    }

    /// <summary>
    /// Requests RSR relay information to be sent to the UI
    /// </summary>
    private void PublishRelayStatus()
    {
        // Publishes even when no endpoints have been set, in which case the event carries null
        // endpoints and false.
        RemoteStatusRelayActiveResponseServiceEvent response = new RemoteStatusRelayActiveResponseServiceEvent(relayEndpoints, relayActive);
        eventPublisher.Publish(response, false);
    }

    internal void SetRelayStatus(RelayClient.ServerEndpoints endpoints, bool active)
    {
        // Both fields are updated before publishing so that the event reflects the new values.
        relayActive = active;
        relayEndpoints = endpoints;
        PublishRelayStatus();
    }

    private void PublishMatchingPhases()
    {
        // Copies the immutable snapshot into a plain dictionary for the event.
        eventPublisher.Publish(new MatchingPhaseChangedServiceEvent(matchingPhases.Value.ToDictionary(a => a.Key, a => a.Value)), false);
    }

    internal void SetMatchingPhase(string name, MatchingPhase phase)
    {
        // Works the same as a lock statement: the flag makes sure Monitor.Exit runs only if Enter
        // actually took the lock.
        bool lockWasTaken = false;
        object temp = matchingPhaseLock;
        try
        {
            Monitor.Enter(temp, ref lockWasTaken);
            // SetItem adds the name or replaces its phase, and assigning Value triggers the
            // publish subscription.
            matchingPhases.Value = matchingPhases.Value.SetItem(name, phase);
        }
        finally { if (lockWasTaken) Monitor.Exit(temp); }
    }

    /// <summary>
    /// Builds three pages in a fixed order: general groupings, detectors and lists. Each Setting2
    /// pairs a display name with a key and the handler that produces its entry, and payload
    /// requests find settings by page title and key.
    /// </summary>
    internal void BuildSettingsPages()
    {
        Tuple<SettingsGrouping, string>[] groupDescriptions = SettingsSerializer.GetGroupDescriptions();
        List<Setting2> generalSettings = new List<Setting2>();

        foreach (var description in groupDescriptions)
        {
            SettingsGrouping grouping = description.Item1;
            String displayName = description.Item2;
            // Each grouping gets its own serializer restricted to that single grouping; the
            // grouping's ToString value becomes the setting key.
            generalSettings.Add(new Setting2(displayName, grouping.ToString(), new SettingsSerializer(new SettingsGrouping[] { grouping })));
        }
        NamedItemGroup generalPage = new NamedItemGroup(StringResolver.GetString(2036232799), StringResolver.GetString(2036246571),
            ImmutableList.ToImmutableList(generalSettings));

        List<Setting2> detectorSettings = new List<Setting2>();
        // Detectors appear in detector order; detector.friendly plus a fixed suffix is the display
        // name and detector.Second is the key.
        foreach (var detector in AllKnownDetectors.GetAllMetadataInDetectorOrder().Select(a => new ValuePair2<string, string>(a.FriendlyName, a.DetectorName)))
        {
            detectorSettings.Add(new Setting2(string.Concat(detector.friendly, StringResolver.GetString(2036210293)), detector.Second, new RuleSyncService(new string[] { detector.Second })));
        }
        NamedItemGroup detectorPage = new NamedItemGroup(StringResolver.GetString(2036210296), StringResolver.GetString(2036210316), ImmutableList.ToImmutableList(detectorSettings));

        List<Setting2> listSettings = new List<Setting2>();
        var entries = new DetectorHandlerEntry<string, string, IXmlRepositoryEntry>[] {
            new DetectorHandlerEntry<string, string, IXmlRepositoryEntry>(StringResolver.GetString(2036234759), StringResolver.GetString(2036210320), new BlacklistXmlSerializer()),
            new DetectorHandlerEntry<string, string, IXmlRepositoryEntry>(StringResolver.GetString(2036210350), StringResolver.GetString(2036210366), new WhitelistXmlSection()),
            new DetectorHandlerEntry<string, string, IXmlRepositoryEntry>(StringResolver.GetString(2036210382), StringResolver.GetString(2036210403), new GeoOverrideXmlSection())
        };
        foreach (var entry in entries)
        {
            listSettings.Add(new Setting2(entry.name, entry.key, entry.handler));
        }
        NamedItemGroup listPage = new NamedItemGroup(StringResolver.GetString(2036210436), StringResolver.GetString(2036210453), ImmutableList.ToImmutableList(listSettings));

        // Replaces any earlier pages at once, so readers see either the old set or the new one.
        settingsPages = new NamedItemGroup[] { generalPage, detectorPage, listPage };
    }

    /// <summary>
    /// Splits at the first '#' only: "Page#Key#x" gives ("Page", "Key#x") and "#abc" gives ("",
    /// "abc"). A key without '#' returns null, and a null key throws.
    /// </summary>
    internal static Tuple<string, string> SplitPageKey(string pageKey)
    {
        if (pageKey.IndexOf('#') > -1)
        {
            string[] parts = pageKey.Split(new[] { '#' }, 2);
            return new Tuple<string, string>(parts[0], parts[1]);
        }
        else
        {
            return null;
        }
    }

    internal NamedItemGroup[] GetSettingsPages()
    {
        return settingsPages;
    }

    internal ISerializer GetSerializer()
    {
        return serializer;
    }

    internal byte[] BuildSettingsPayload(String[] keys, bool includeComputerGuid)
    {
        List<IXmlRepositoryEntry> entries = new List<IXmlRepositoryEntry>();

        // Keys without '#' are dropped silently.
        var pairs = keys.Select(SplitPageKey).Where(pair => !(pair == null));
        // Groups keys by page title, so ["A#x", "A#y", "B#z"] yields page A with x and y, then
        // page B with z. Entries follow the order in which each page first appears, unknown pages
        // or keys are skipped, and a repeated key adds its entry twice.
        foreach (var group in pairs.GroupBy(pair => pair.Item1).ToArray())
        {
            NamedItemGroup page = settingsPages.FirstOrDefault(p => p.GetTitle() == group.Key);
            if (page == null)
            {
                continue;
            }
            foreach (var pair in (IEnumerable<Tuple<string, string>>)group)
            {
                Setting2 setting = page.GetItems().FirstOrDefault(a => a.GetKey() == pair.Item2);
                if (setting == null)
                {
                    continue;
                }
                entries.Add(setting.GetEntry());
            }
        }
        // The computer GUID goes into the document only when it is requested and has been set;
        // otherwise null is passed.
        var document = new SettingsDocument(entries).ToXml(GetRepositoryFactory(), includeComputerGuid ? GetComputerGuid() : (Guid?)null);

        using (MemoryStream stream = new MemoryStream())
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.Encoding = Encoding.UTF8;
            // The writer must be disposed before ToArray so that all buffered output has reached
            // the stream.
            using (XmlWriter writer = XmlWriter.Create(stream, writerSettings))
            {
                document.WriteTo(writer);
            }
            return stream.ToArray();
        }
    }

    private void PublishGeographicalDatabaseInfo(DateTime? databaseDate, IGeographicalCountryLookup lookup)
    {
        // When no lookup exists yet, fixed placeholder texts stand in for the database type and
        // version.
        var databaseType = lookup == null ? StringResolver.GetString(2036210458) : lookup.ReadableDatabaseType;
        var databaseVersion = lookup == null ? StringResolver.GetString(2036255052) : lookup.ReadableDatabaseVersion;
        eventPublisher.Publish(new GeographicalDatabaseInfoServiceEvent(databaseType, databaseVersion, databaseDate), true);
    }

    /// <summary>
    /// The provider reports a new database and its date through the two callbacks, which write into
    /// the holders whose observables drive the maintainer and the publishing pipeline. Its settings
    /// are stored under a fixed prefix plus the provider name.
    /// </summary>
    private void InitializeGeographicalProvider(MutableCurrentValue<IGeographicalEfficientLoadedDatabase> loadedDatabase, MutableCurrentValue<DateTime?> databaseDate)
    {
        var provider = new GeographicalEfficientDatabaseProviderMaxMind();

        Action<IGeographicalEfficientLoadedDatabase> databaseCallback = newDatabase => loadedDatabase.Value = newDatabase;
        Action<DateTime?> callback = newDatabaseDate => databaseDate.Value = newDatabaseDate;

        Func<string, string> pathResolver = path => EnvironmentInfo.ResolveAssemblyPath(path);

        provider.Initialize(databaseCallback, callback, new LargeKeyValueStorageProviderKeyValueSettings(repositoryFactory,
            StringResolver.GetString(2036210484) + provider.ProviderName, eventPublisher, subscriber), pathResolver, forced.CurrentValue);

        this.databaseProvider = provider;
    }

    /// <summary>
    /// Stays incomplete until a non-null country lookup is set.
    /// </summary>
    public Task WhenGeographicalDatabaseReady()
    {
        return geoDatabaseReady;
    }

    internal CurrentValue<IGeographicalCountryLookup> GetCountryLookup()
    {
        return countryLookup.CurrentValue;
    }

    private void OnNetworkAddressChanged(object sender, EventArgs e)
    {
        this.ReevaluateWhitelist(null);
    }

    private void ReevaluateWhitelist(ServiceEvent[] events)
    {
        // Reads the current whitelist bag on each call, so a network change applies whatever
        // whitelist is current at that moment.
        this.ApplyWhitelist(GetWhitelist().WhitelistBag.Value);
    }

    private void PublishLogMessages(IList<string> messages)
    {
        // A whole buffered batch goes out in one PublishAll call.
        eventPublisher.PublishAll(messages.Select(message => new LogServiceEvent(message)).Cast<ServiceEvent>().ToArray(), false);
    }

    internal void PublishSupport(string name, SupportResult result)
    {
        eventPublisher.Publish(new SupportServiceEvent(name, result), false);

    }

    internal void PublishFatalNoSupport(Tuple<string, SupportResult>[] first, Tuple<string, SupportResult>[] second)
    {
        eventPublisher.Publish(new FatalNoSupportServiceEvent(first, second), false);
    }

    internal IConditionFormatter GetConditionFormatter() => conditionFormatter;
    internal void SetConditionFormatter(IConditionFormatter formatter) => conditionFormatter = formatter;

    internal INameSetter GetNameSetter() => nameSetter;
    internal void SetNameSetter(INameSetter setter) => nameSetter = setter;
    internal IDisplayInfoProvider GetDisplayInfoProvider()
    {
        return displayInfoProvider;
    }

    /// <summary>
    /// Returns the ban event source
    /// </summary>
    public IBanEventSource GetBanEventSource()
    {
        return banEventSource;
    }

    /// <summary>
    /// Offers database actions
    /// </summary>
    public RepositoryFactory GetRepositoryFactory()
    {
        return repositoryFactory;
    }

    /// <summary>
    /// Returns whitelist information
    /// </summary>
    public IWhitelist GetWhitelist()
    {
        return whitelist;
    }

    /// <summary>
    /// Returns the service event subscriber
    /// </summary>
    public IServiceEventSubscriber GetSubscriber()
    {
        return subscriber;
    }

    internal GlobalBlacklistUpdater GetGlobalBlacklistUpdater()
    {
        return globalBlacklistUpdater;
    }
    internal GeoIPRecorder GetGeoIPRecorder()
    {
        return geoIPRecorder;
    }

    internal IBanPardonStore GetBanPardonStore()
    {
        return banPardonStore;
    }

    internal IEmailSender GetEmailSender()
    {
        return emailSender;
    }

    internal IArchiveStore GetArchiveStore()
    {
        return archiveStore;
    }

    /// <summary>
    /// Returns the computer GUID, if any.
    /// </summary>
    public Guid? GetComputerGuid()
    {
        return computerGuid;
    }

    /// <summary>
    /// Set the computer GUID after setup.
    /// </summary>
    public void SetComputerGuid(Guid? guid)
    {
        computerGuid = guid;
        // The field is set before the file write, so if writing throws, the in-memory GUID has
        // already changed.
        string hostName = EnvironmentInfo.GetFullHostName();
        // With a GUID, the text is the GUID, a fixed separator and the host name; with null, it is
        // an empty string.
        string cid = computerGuid.HasValue ? computerGuid.Value.ToString() + StringResolver.GetString(2036243514) + hostName : string.Empty;
        string encryptedCid = CipherUtility.EncryptCID(cid);
        // URL encoding turns any non-ASCII output into percent escapes, so the ASCII file write
        // loses nothing.
        string encryptedCidUrlEncoded = HttpUtility.UrlEncode(encryptedCid);

        File.WriteAllText(cidFilePath, encryptedCidUrlEncoded, Encoding.ASCII);
    }

    /// <summary>
    /// Returns the computer GUID as a string, or null if there is none.
    /// </summary>
    public string GetComputerGuidText()
    {
        // Returns the GUID's default string form, or null when none has been set.
        return GetComputerGuid().HasValue ? GetComputerGuid().Value.ToString() : null;
    }

    /// <summary>
    /// Return the geographical database maintainer
    /// </summary>
    public GeographicalDatabaseMaintainer GetDatabaseMaintainer()
    {
        return databaseMaintainer;
    }

    internal GeoIpResolver GetGeoIpResolver()
    {
        return geoIpResolver;
    }
    internal void SetGeoIpResolver(GeoIpResolver resolver)
    {
        geoIpResolver = resolver;
    }

    /// <summary>
    /// Calls to this method are dropped at compile time unless the calling code defines RADAR.
    /// </summary>
    [Conditional("RADAR")]
    public void RadarTrace(string str, string str2)
    {

    }

    /// <summary>
    /// Delivers a ban instruction to the user interface
    /// </summary>
    public void PushBanInstruction(BanInstruction banInstruction)
    {
        // The timestamp is taken at push time, in UTC.
        var timestamp = DateTime.UtcNow;

        var entry = new Tuple<RBanInstruction, DateTime>(banInstruction.ToRadarModel(), timestamp);

        GetEventPublisher().Publish(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>>(StringResolver.GetString(2036210512), Tuple.Create(entry.Item1, entry.Item2)), false);
    }

    public void PushObservation(IDetectorObservation detectorObservation)
    {
        GetEventPublisher().Publish(new TickerServiceEvent<RObservation>(StringResolver.GetString(2036210542), detectorObservation.ToRObservation()), false);

    }

    public void PushPausedBanInstructions(Tuple<BanInstruction, DateTime>[] banInstructions)
    {
        // Keeps each instruction's original timestamp rather than stamping it now, unlike
        // PushBanInstruction.
        var entries = banInstructions.Select(c => Tuple.Create(c.Item1
            .ToRadarModel(), c.Item2)).ToArray();

        GetEventPublisher().Publish(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>[]>(StringResolver.GetString(2036210570), entries), false);
    }

    /// <summary>
    /// Delivers a ban maintenance instruction to the user interface
    /// </summary>
    public void PushBanMaintenance(BanInstruction banInstruction)
    {
        // Same shape as PushBanInstruction, but published under a separate ticker name.
        var timestamp = DateTime.UtcNow;
        var entry = new Tuple<RBanInstruction, DateTime>(banInstruction.ToRadarModel(), timestamp);

        GetEventPublisher().Publish(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>>(StringResolver.GetString(2036210611), entry), false);
    }

    public void PushPardon(BanPardon banDiff)
    {
    }

    private void ApplyWhitelist(IReadOnlyIPBag whitelist)
    {
    }

    public void LogOnDemand(string message)
    {
        // The message is concatenated only inside the delegate, so nothing is built when logging
        // is off.
        wLog2.IfLogging(delegate
        {
            wLog2.Log(StringResolver.GetString(2036210159) + message, 0);
        }, 0, null);
    }

    public void LogException(Exception exc, string desc)
    {
        // Combines the description, a fixed separator and the exception's full text; it goes to
        // the batched UI stream and is also logged immediately at level 5.
        var msg = desc + StringResolver.GetString(2036210646) + exc;

        exceptionMessages.OnNext(msg);

        wLog2.Log(StringResolver.GetString(2036210659) + msg, 5);
    }

    /// <summary>
    /// Refreshes the license information from the local database
    /// </summary>
    public void RefreshLicense()
    {
        LoadLicenseInfo();
    }

    internal ICurrentValue<RemoteStatusRelayLicenseInfo> GetLicenseInfo()
    {
        return licenseInfo;
    }

    /// <summary>
    /// Reads only the first license row; if there is none, licenseInfo keeps its previous value,
    /// which is null before any load.
    /// </summary>
    internal void LoadLicenseInfo()
    {
        using (var context = GetRepositoryFactory().Invoke())
        {
            var license = context.Licenses.FirstOrDefault();
            if (license != null)
            {
                // Reloads any LicensedHost entities this context already tracks, so their values
                // come from the database rather than from the context's cache.
                foreach (var hostEntry in context.ChangeTracker.Entries<LicensedHost>())
                {
                    hostEntry.Reload();
                }

                // Without a host marked ThisHost, lastSeen and tokenExpires stay null in the
                // published info.
                var thisHost = context.LicensedHosts.FirstOrDefault(a => a.ThisHost);

                var status = license.LastStatus;
                var lastCheck = license.LastCheck;
                var expirationDate = license.LicenseExpirationDate;

                DateTime? lastSeen = null;
                DateTime? tokenExpires = null;
                if (thisHost != null)
                {
                    lastSeen = thisHost.LastSeen;
                    tokenExpires = thisHost.LicenseTokenCheckoutUntil;
                }

                var info = new RemoteStatusRelayLicenseInfo { Status = status, LastCheckedClientUTC = lastCheck, LastSeenServerUTC = lastSeen, LicenseExpirationDate = expirationDate, TokenExpiresUTC = tokenExpires };
                // Assigning Value notifies observers of the license holder.
                licenseInfo.Value = info;
            }
        }
    }

    public void PushLiveObservation(int handlerId, IDetectorInfoAdapterGeneric adapter, BaseObservation observation)
    {
        // The adapter turns the raw observation into the generic detector form, which is then
        // converted to the radar model that the event carries.
        IDetectorObservation detectorObservation = adapter.ToIDetectorObservation(observation);
        RObservation radarObservation = detectorObservation.ToRObservation();

        string account = adapter.GetAccessReportFormattedAccount(observation);
        string extra = adapter.GetAccessReportFormattedExtra(observation);

        // The two log lines before and after the publish use the same arguments with different
        // formats, so the log shows whether publishing returned.
        if (wLog2.IfSection(StringResolver.GetString(2036248112)))
        {
            wLog2.Log(string.Format(StringResolver.GetString(2036204552), new object[]
            {
                radarObservation.SourceIPAddress,
                radarObservation.Timestamp,
                radarObservation.UserName,
                handlerId
            }), 0);
        }

        eventPublisher.Publish(new LiveObservationServiceEvent(handlerId, radarObservation, account, extra), false);

        if (wLog2.IfSection(StringResolver.GetString(2036248112)))
        {
            wLog2.Log(string.Format(StringResolver.GetString(2036204601), new object[]
            {
                radarObservation.SourceIPAddress,
                radarObservation.Timestamp,
                radarObservation.UserName,
                handlerId
            }), 0);
        }
    }

    public void StartLicenseRefresher(CancellationToken cancellationToken)
    {
        // Each call creates and starts a new refresher bound to the given token and keeps only the
        // latest reference.
        licenseRefresher = new LicenseRefresher(this, cancellationToken);
        licenseRefresher.Start();
    }

    public void RequestDelay()
    {
        // Sets rather than adds, so requests made twice in a row still give 4 seconds: TakeDelay
        // then returns 4 seconds, and the next TakeDelay returns zero.
        Interlocked.Exchange(ref pendingDelayTicks, TimeSpan.FromSeconds(4).Ticks);
    }

    public TimeSpan TakeDelay()
    {
        // Reads and resets in one atomic step, so a concurrent RequestDelay is either returned now
        // or kept for the next call, never lost.
        return TimeSpan.FromTicks(Interlocked.Exchange(ref pendingDelayTicks, TimeSpan.Zero.Ticks));
    }

    /// <summary>
    /// Lets code that only knows ISerializer produce settings payloads by forwarding the keys and
    /// the GUID flag to BuildSettingsPayload.
    /// </summary>
    internal sealed class PayloadBuilderAdapter : ISerializer
    {
        private readonly ClientServiceHost host;
        public PayloadBuilderAdapter(ClientServiceHost outer)
        {
            this.host = outer;
        }
        public byte[] Serialize(string[] a, bool b)
        {
            return this.host.BuildSettingsPayload(a, b);
        }
    }
}
