#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.UpdateCommon;

/// <summary>
/// The engine: opens the databases, hosts the state tree the consoles mirror, starts the
/// background services (mail, licence notices, relay, detectors) and answers the consoles that
/// connect over WebSocket.
/// </summary>
internal sealed partial class BlipHostController : ConfiguredService
{
    readonly ILoggerFactory loggerFactory;
    readonly AppContext settingsStore;
    readonly ServiceHostState blockRegistry;
    readonly UptimeService licenseService;
    readonly NodeCertificateService hostContext;
    readonly Root hoster = new Root();
    readonly AccountStore ruleEngine;
    readonly LicenseChecker runtimeHost;
    readonly EnrollmentClient? clock;
    readonly IHttpClientFactory? httpClientFactory;
    readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    readonly ILogger periodicLogger;
    readonly SignalGate renewalTrigger = new SignalGate();
    readonly SignalGate updateCheckTrigger = new SignalGate();
    readonly HealthCheckHandle healthCheck = new HealthCheckHandle();
    readonly Subject<Unit> restartRequested = new Subject<Unit>();
    readonly StatusProperties statusProperties = new StatusProperties();
    readonly AccountProperties accountProperties = new AccountProperties();
    EventHub eventHub = null!;
    readonly GeoIpDatabase geoIpDatabase = new GeoIpDatabase();
    readonly SessionHolder cacheProvider = new SessionHolder();
    readonly Subject<BlipDataIncrementalUpdates> incrementalUpdates = new Subject<BlipDataIncrementalUpdates>();
    readonly ObservableValue<BlipDataSnapshots?> snapshots = new ObservableValue<BlipDataSnapshots?>(null, null);

    // Upgrade selection: the release groups a server-offered upgrade may come from, each with its
    // priority (a higher one clears lower groups offering an older version).
    readonly IReadOnlyDictionary<string, int> portMap = ImmutableDictionary<string, int>.Empty;
    ImmutableList<AccountEntry> primaryRules = ImmutableList<AccountEntry>.Empty;
    ImmutableList<AccountEntry> secondaryRules = ImmutableList<AccountEntry>.Empty;
    UpgradeOptionDispatcher? activeListener;
    Guid? activeInstallId;

    // Metric refresh (RefreshSnapshot): where the settings pair comes from and the last view.
    readonly DefaultFactory configSource = new DefaultFactory();
    BlipMetricCollection blockingProvider = new BlipMetricCollection(ImmutableDictionary<EntryKey, bool>.Empty, ImmutableDictionary<EntryKey, string>.Empty, ImmutableDictionary<EntryKey, long>.Empty, ImmutableDictionary<EntryKey, EntryValue2>.Empty, false);
    int retryCount;
    Task? lastTask;

    ReportSettingsWatcher messageRouter = null!;
    LicenseEmailNotifier licenseNotifier = null!;
    RelayMessage relayMessage = null!;
    DetectorHost detectorHost = null!;
    RelayLinkHandler relayLinkHandler = null!;
    MessageRouter blipRouter = null!;
    BlipDataHost dataHost = null!;
    Timer? metricsTimer;

    public BlipHostController(
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        AppContext appContext,
        ServiceHostState hostState,
        EnrollmentClient? enrollmentClient,
        IHttpClientFactory? httpClientFactory
    ) : base(configuration, loggerFactory.CreateLogger<ConfiguredService>()) {
        this.loggerFactory = loggerFactory;
        this.settingsStore = appContext;
        this.blockRegistry = hostState;
        this.clock = enrollmentClient;
        this.httpClientFactory = httpClientFactory;
        this.periodicLogger = loggerFactory.CreateLogger<HostedConfigurationSync>();
        this.hostContext = new NodeCertificateService();
        this.licenseService = new UptimeService(hostContext);
        this.ruleEngine = new AccountStore(appContext, loggerFactory);
        this.runtimeHost = new LicenseChecker(enrollmentClient!, ruleEngine, hostContext, appContext, loggerFactory.CreateLogger<LicenseChecker>());
    }

    /// <summary>
    /// The node's identity, as LAN discovery announces it.
    /// </summary>
    public NodeCertificateService GetNodeCertificates() => hostContext;

    public UptimeService GetUptime() => licenseService;

    public override void StartCore() {
        var stopping = cancellation.Token;
        var logger = GetLogger();
        HookAppDomainErrors(loggerFactory);

        var sync = new HostedConfigurationSync();
        sync.Host = this;
        sync.HostLogger = loggerFactory.CreateLogger<BlipHostController>();
        sync.SnapshotLogger = sync.HostLogger;
        sync.InfoLogger = logger;
        sync.HostRoot = hoster;
        sync.NodeIdentityRoot = hoster.Basic.NodeIdentity;
        sync.LicenseRoot = hoster.Basic.License;
        sync.EnvironmentRoot = hoster.Basic.NodeEnvironment;
        sync.SyncLock = new object();
        sync.Detector = new DetectorEngine();
        sync.Provider = new ConfigurationProvider(hoster.Configuration.Settings);
        sync.CurrentState = ConfigurationState.Unconfigured;

        Obvilin.Core.Common.LocalDatabase.LocalDatabase.Initialize(sync.LogFailure);
        ruleEngine.Open(stopping);
        Task.Run(sync.LoadConfigurationAsync);

        // The state tree is published as a snapshot now and after every (throttled) change.
        dataHost = new BlipDataHost(hoster, VocabularyCalculator.CalculateVocabulary(hoster));
        sync.DataHost = dataHost;
        dataHost.ValueChangedObservable.Subscribe(sync.PublishSnapshots);

        ruleEngine.CurrentDatabase.Subscribe(sync.BindHostedValues);
        ruleEngine.CurrentDatabase.Subscribe(sync.HandleSessionChanged);
        ruleEngine.Databases.Subscribe(sync.ApplyConfiguration);
        hostContext.CurrentSession.Subscribe(sync.ApplyNodeIdentity);
        hostContext.GetConfigurationState().Subscribe(sync.SetConfigurationState);
        restartRequested.Subscribe(_ => sync.OnEngineStartRequested());
        stopping.Register(sync.StopDetector);

        var versionSource = ((IObservable<ReportSnapshot>)runtimeHost.GetLicenseState())
            .Select((snapshot, index) => (snapshot, (long)index))
            .Select(sync.CreateSessionRecord);
        var versions = new ObservableValue<TraceRecord?>(null, null);
        versionSource.Subscribe(versions.Update);
        var nodes = new ObservableValue<NodeInfo?>(null, null);
        ((IObservable<ClientSession>)hostContext.CurrentSession).Select(session => session == null ? null : new NodeInfo(session.GetId(), session.DeviceName)).Subscribe(nodes.Update);

        var detectorNotifier = new ValueNotifier<Detector2>();
        var cancelNotifier = new ValueNotifier<CancelMessage>();

        messageRouter = new ReportSettingsWatcher(loggerFactory, ruleEngine.CurrentDatabase, hoster.Configuration.Settings.SMTPSettings, hoster.Configuration.Settings.ReportRecipient);
        licenseNotifier = new LicenseEmailNotifier(loggerFactory, messageRouter.MailReporters, runtimeHost, ruleEngine.CurrentDatabase, hoster);
        relayMessage = new RelayMessage(loggerFactory, hostContext, hostContext.CurrentSession, ruleEngine.CurrentDatabase, ruleEngine.Databases, settingsStore, sync.ForwardEvent);
        detectorHost = new DetectorHost(loggerFactory, ruleEngine, hostContext.CurrentNodeConfig, hostContext, licenseService, new TimerPolicy(), nodes, hoster,
            new ReportWriterFactory(hoster.Text), new SessionNameResolver(cacheProvider), dataHost, runtimeHost.GetLicenseState(), versions.AsObservable(), new ReportSender(),
            new KeyedRegistry(), settingsStore, clock!, new RemoteStatusClient(httpClientFactory!, loggerFactory.CreateLogger<RemoteStatusClient>()), cacheProvider, new LicenseGate(runtimeHost), new DiagnosticsSink(false, false),
            messageRouter.MailReporters, detectorNotifier, cancelNotifier);
        relayLinkHandler = new RelayLinkHandler(loggerFactory, new CancellationTokenCallback(token => { }), new TokenIssuer(hostContext.CurrentSession, () => (ushort)ListenPortResolver.GetListenPort()),
            new LinkHealthSource(), hostContext.CurrentSession, clock!, hoster.Status.RelayLink, detectorNotifier, cancelNotifier);
        detectorHost.Detectors.Subscribe(sync.ApplyDetectorInfos);

        var handlers = new MessageHandlers();
        handlers.service = this;
        handlers.cancellation = stopping;
        var commands = new NodeCommandHandlers();
        commands.Logger = logger;
        commands.ActionLogger = logger;
        commands.OperationsRoot = hoster.Basic.Operations;
        commands.ServiceScope = handlers;
        eventHub = new EventHub(stopping, ruleEngine.CurrentDatabase, settingsStore, commands.ImportCertificateFile, () => true, loggerFactory.CreateLogger<EventHub>());
        eventHub.Start();
        blipRouter = new MessageRouter(handlers.RequestRestart, commands.TryAcceptNodeAssignment, commands.TryApplyLicenseUpdate, commands.TryClearIdentity, commands.TryResetDetector, commands.ResetDetector, CreateHandlers(handlers, commands));

        foreach (ServiceBase service in new ServiceBase[] { messageRouter, licenseNotifier, relayMessage, detectorHost, relayLinkHandler }) {
            service.Start(stopping);
        }

        hoster.Basic.Operations.EngineStarted.Update(true);
        sync.LogEngineStarted(0);
        // The first snapshot holds what the start set; later ones follow each (throttled) change.
        sync.PublishSnapshots(Unit.Default);
        Task.Run(sync.RunPeriodicChecksAsync);
        Task.Run(() => RunUpdateChecksAsync(stopping));
        RefreshSnapshot();
        metricsTimer = new Timer(OnTimerTick, null, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10));
        stopping.Register(() => metricsTimer.Dispose());
    }

    /// <summary>
    /// The handlers of the messages a console sends once authenticated, one per message type.
    /// </summary>
    static BlipHandler[] CreateHandlers(MessageHandlers h, NodeCommandHandlers c) => new[] {
        BlipHandler.For<BlipAddToIPListMessageToService>((m, e, r, x) => h.AddToIpList(m, e)),
        BlipHandler.For<BlipAddMultiToIPListMessageToService>((m, e, r, x) => { foreach (var entry in m.Entries) h.AddToIpList(new BlipAddToIPListMessageToService(m.ListID, entry.EntryID, entry.IP, entry.Description, null), e); }),
        BlipHandler.For<BlipRemoveFromIPListMessageToService>((m, e, r, x) => h.RemoveFromIpList(m, e)),
        BlipHandler.For<BlipEditIPListEntryMessageToService>((m, e, r, x) => h.EditIpListEntry(m, e)),
        BlipHandler.For<BlipAddIPListMessageToService>((m, e, r, x) => h.AddIpList(m, e)),
        BlipHandler.For<BlipRenameIPListMessageToService>((m, e, r, x) => h.RenameIpList(m, e)),
        BlipHandler.For<BlipDeleteIPListMessageToService>((m, e, r, x) => h.DeleteIpList(m, e)),
        BlipHandler.For<BlipUpdateAccountIPListOptMessageToService>((m, e, r, x) => h.UpdateAccountIpListOptions(m, e)),
        BlipHandler.For<BlipSetRuleMessageToService>((m, e, r, x) => h.SetRule(m, e)),
        BlipHandler.For<BlipDeleteRuleMessageToService>((m, e, r, x) => h.DeleteRule(m, e)),
        BlipHandler.For<BlipSwapRulesMessageToService>((m, e, r, x) => h.SwapRules(m, e)),
        BlipHandler.For<BlipAddRuleGroupMessageToService>((m, e, r, x) => h.AddRuleGroup(m, e)),
        BlipHandler.For<BlipSwapRuleGroupsMessageToService>((m, e, r, x) => h.SwapRuleGroups(m, e)),
        BlipHandler.For<BlipRenameRuleGroupMessageToService>((m, e, r, x) => h.RenameRuleGroup(m, e)),
        BlipHandler.For<BlipMoveRuleMessageToService>((m, e, r, x) => h.MoveRule(m, e)),
        BlipHandler.For<BlipMoveRuleGroupMessageToService>((m, e, r, x) => h.MoveRuleGroup(m, e)),
        BlipHandler.For<BlipDeleteRuleGroupMessageToService>((m, e, r, x) => h.DeleteRuleGroup(m, e)),
        BlipHandler.For<BlipChangeMaxMindSettingsMessageToService>((m, e, r, x) => h.ChangeMaxMindSettings(m, e)),
        BlipHandler.For<BlipChangeSetBlockingProviderSettingsMessageToService>((m, e, r, x) => h.ChangeBlockingProviderSettings(m, e)),
        BlipHandler.For<BlipMeasureRelayRTTMessageToService>((m, e, r, x) => h.MeasureRelayRtt(m, e)),
        BlipHandler.For<BlipChangeAllowLoopbackMessageToService>((m, e, r, x) => h.ChangeAllowLoopback(m, e)),
        BlipHandler.For<BlipPardonIPAddressMessageToService>((m, e, r, x) => h.PardonIpAddress(m, e)),
        BlipHandler.For<BlipChangeGlobalBlockListSettingsMessageToService>((m, e, r, x) => h.ChangeGlobalBlockListSettings(m, e)),
        BlipHandler.For<BlipQueryObservationsMessageToService>((m, e, r, x) => h.QueryObservations(m, e, r)),
        BlipHandler.For<BlipSimulateUnlicensedMessageToService>((m, e, r, x) => h.SimulateUnlicensed(m, e, r)),
        BlipHandler.For<BlipSetRDPDetectorSettingsMessageToService>((m, e, r, x) => h.SetRdpDetectorSettings(m, e, r)),
        BlipHandler.For<BlipSetSMTPSettingsMessageToService>(h.SetSmtpSettings),
        BlipHandler.For<BlipVerifySMTPSettingsMessageToService>(h.VerifySmtpSettings),
        BlipHandler.For<BlipSendTestMailMessageToService>(h.SendTestMail),
        BlipHandler.For<BlipSetReportRecipientsMessageToService>(h.SetReportRecipients),
        BlipHandler.For<BlipSendReportNowMessageToService>(h.SendReportNow),
        BlipHandler.For<BlipLookupIPActivityInfoMessageToService>(h.LookupIpActivityInfo),
        BlipHandler.For<BlipAccessReportQueryMessageToService>(h.AccessReportQuery),
        BlipHandler.For<BlipPrepareSpecificVersionUpgradeMessageToService>((m, e, r, x) => h.PrepareSpecificVersionUpgrade(m, e, r)),
        BlipHandler.For<BlipStartVersionUpgradePreflightMessageToService>((m, e, r, x) => h.StartVersionUpgradePreflight(m, e, r)),
        BlipHandler.For<BlipFinishVersionUpgradePreflightMessageToService>((m, e, r, x) => h.FinishVersionUpgradePreflight(m, e)),
        BlipHandler.For<BlipPokeHealthCheckMessageToService>((m, e, r, x) => h.PokeHealthCheck(m, e)),
        BlipHandler.For<BlipTriggerUpdateCheckMessageToService>((m, e, r, x) => h.TriggerUpdateCheck(m, e)),
        BlipHandler.For<BlipUpdateDistributedBlockSettingsMessageToService>((m, e, r, x) => h.UpdateDistributedBlockSettings(m, e)),
        BlipHandler.For<BlipUpdateSharedBlockSettingsMessageToService>((m, e, r, x) => h.UpdateSharedBlockSettings(m, e)),
        BlipHandler.For<BlipForgiveSharedBlockGloballyMessageToService>((m, e, r, x) => h.ForgiveSharedBlockGlobally(m, e)),
        BlipHandler.For<BlipForgiveSharedBlockLocallyOnlyMessageToService>((m, e, r, x) => h.ForgiveSharedBlockLocallyOnly(m, e)),
        BlipHandler.For<BlipUpdateNodeIdentityExtraInformationMessageToService>((m, e, r, x) => h.UpdateNodeIdentityExtraInfo(m, e)),
        BlipHandler.For<BlipTriggerCertificateRenewMessageToService>((m, e, r, x) => c.RenewCertificateIfDue(m, e, r)),
    };

    /// <summary>
    /// Runs the update check now and then whenever a console asks for one, at least every 18 hours.
    /// </summary>
    async Task RunUpdateChecksAsync(CancellationToken stopping) {
        while (!stopping.IsCancellationRequested) {
            if (clock != null) {
                try {
                    await CheckForUpdatesAsync();
                }
                catch (Exception e) {
                    GetLogger().LogError(e, nameof(CheckForUpdatesAsync));
                }
            }
            await updateCheckTrigger.WaitAsync(TimeSpan.FromHours(18));
        }
    }

    Task CheckForUpdatesAsync() {
        var stateMachine = new UpgradeCheckStateMachine();
        stateMachine.builder = AsyncTaskMethodBuilder.Create();
        stateMachine.service = this;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }

    /// <summary>
    /// Downloads the release an upgrade option names into the configuration folder, reporting the
    /// progress as it goes, and tells when the download is over.
    /// </summary>
    Task<UpdateSharedConstants.FailureCode> ApplyUpgradeAsync(AccountEntry account, Action<DownloadProgressSnapshot> onReport, Action onComplete, ILogger logger) {
        var stateMachine = new FailureReportStateMachine();
        stateMachine.builder = AsyncTaskMethodBuilder<UpdateSharedConstants.FailureCode>.Create();
        stateMachine.service = this;
        stateMachine.account = account;
        stateMachine.onReport = onReport;
        stateMachine.onComplete = onComplete;
        stateMachine.logger = logger;
        stateMachine.state = -1;
        stateMachine.builder.Start(ref stateMachine);
        return stateMachine.builder.Task;
    }

    /// <summary>
    /// The release's bytes, or null when it could not be downloaded.
    /// </summary>
    async Task<byte[]?> DownloadAsync(AccountEntry account, Action<DownloadProgressSnapshot> onReport, ILogger logger) {
        if (httpClientFactory == null || account.DownloadUrl == null) {
            return null;
        }
        try {
            using var response = await httpClientFactory.CreateClient().GetAsync(account.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            int? total = (int?)response.Content.Headers.ContentLength;
            using var body = await response.Content.ReadAsStreamAsync();
            using var buffer = new MemoryStream();
            var chunk = new byte[81920];
            int read;
            while ((read = await body.ReadAsync(chunk, 0, chunk.Length)) > 0) {
                buffer.Write(chunk, 0, read);
                onReport(new DownloadProgressSnapshot((int)buffer.Length, total, total.HasValue && total.Value > 0 ? buffer.Length / (double)total.Value : null));
            }
            return buffer.ToArray();
        }
        catch (HttpRequestException e) {
            logger.LogInformation(e, nameof(UpdateSharedConstants.FailureCode.DownloadingConnectionFailure));
            return null;
        }
    }

    /// <summary>
    /// The GeoIP database's type and version as loaded.
    /// </summary>
    void ApplyLoadedState(bool loaded) {
        hoster.Status.GeoIPDatabaseStatus.DatabaseType.Update(loaded ? geoIpDatabase.GetDatabaseType() : null);
        hoster.Status.GeoIPDatabaseStatus.DatabaseVersion.Update(loaded ? geoIpDatabase.GetDatabaseVersion() : null);
    }

    private partial struct FailureReportStateMachine {
        void IAsyncStateMachine.MoveNext() {
            int num = state;
            UpdateSharedConstants.FailureCode result;
            try {
                TaskAwaiter<byte[]> awaiter;
                if (num != 0) {
                    config = service.settingsStore.GetConfigDirectory().GetFile(account.TargetVersion);
                    currentConfig = ConfigPaths.AppendSuffix(config, nameof(DownloadAsync));
                    awaiter = service.DownloadAsync(account, onReport, logger).GetAwaiter()!;
                    if (!awaiter.IsCompleted) {
                        state = 0;
                        downloadAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else {
                    awaiter = downloadAwaiter;
                    downloadAwaiter = default(TaskAwaiter<byte[]>);
                    state = -1;
                }
                byte[] download = awaiter.GetResult();
                onComplete();
                if (download == null) {
                    result = UpdateSharedConstants.FailureCode.DownloadingConnectionFailure;
                }
                else if (account.Sha256 == null || !Convert.ToHexString(SHA256.HashData(download)).Equals(account.Sha256, StringComparison.OrdinalIgnoreCase)) {
                    result = UpdateSharedConstants.FailureCode.ReleaseDidNotVerifyHashes;
                }
                else {
                    File.WriteAllBytes(currentConfig.GetFullPath(), download);
                    File.Move(currentConfig.GetFullPath(), config.GetFullPath(), true);
                    result = UpdateSharedConstants.FailureCode.None;
                }
            }
            catch (Exception exception) {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(result);
        }
    }

    static Version? ParseVersionOrNull(string version) => UpgradeWorkflow.ParseVersion(version);

    /// <summary>
    /// The metrics whose values differ from the previous view (a metric gone counts with its
    /// default value).
    /// </summary>
    BlipMetricCollection DiffMetrics(BlipMetricCollection before, BlipMetricCollection after) => new BlipMetricCollection(
        DiffDictionaries(before.GetBooleanMetrics(), after.GetBooleanMetrics()),
        DiffDictionaries(before.GetTextMetrics(), after.GetTextMetrics()),
        DiffDictionaries(before.GetLongMetrics(), after.GetLongMetrics()),
        DiffDictionaries(before.GetEnumMetrics(), after.GetEnumMetrics()),
        false);

    /// <summary>
    /// Restart: the engine stops, the service manager starts it again.
    /// </summary>
    void RestartService() => restartRequested.OnNext(Unit.Default);

    /// <summary>
    /// A console asks to prepare the named release: checked and downloaded in the background.
    /// </summary>
    void StartUpgradePreflight(string releaseId, Guid upgradeId, Action<BlipMessageFromService> reply) {
        var context = new DispatchContext();
        context.Owner = this;
        context.Target = releaseId;
        context.RequestId = upgradeId;
        context.Handler = reply;
        Task.Run(context.SendAsync);
    }

    /// <summary>
    /// The console confirms the preflight it started with the token it was given.
    /// </summary>
    void FinishUpgradePreflight(string releaseId, Guid syncToken) {
        activeListener?.MarkTokenReceived(syncToken);
    }

    /// <summary>
    /// The operational Upgrade command: runs the named upgrade option.
    /// </summary>
    bool TryAssignNode(EndpointDescriptor endpoint, string upgradeName) {
        if (!endpoint.IsEnabled()) {
            return false;
        }
        RunInBackground(upgradeName, Guid.NewGuid(), _ => { });
        return true;
    }

    /// <summary>
    /// Pairs the node with the account whose pairing key is given; it is kept only when asked.
    /// </summary>
    void ApplyLicenseKey(string pairingKey, bool remember) {
        ClientStateDatabase? database = ruleEngine.CurrentDatabase.Value();
        if (database != null && remember) {
            database.SaveAccountPairing(TextEncodings.Utf8().GetBytes(pairingKey), null);
        }
        hostContext.RefreshNodeState();
        runtimeHost.ScheduleCheck();
    }

    /// <summary>
    /// Unpairs the node: the stored pairing is dropped and the licence checked again.
    /// </summary>
    void ClearIdentity() {
        ruleEngine.CurrentDatabase.Value()?.SaveAccountPairing(null, null);
        hostContext.RefreshNodeState();
        runtimeHost.ScheduleCheck();
    }

    /// <summary>
    /// Once the client state is open, its stored upgrade outcome is published and watched.
    /// </summary>
    void AttachSession(ClientStateDatabase database) {
        ParseAndApplyUpgrade(database.GetSession(), hoster.Basic.Operations);
        Task.Run(() => MonitorUpgradeResultAsync(database, hoster.Basic.Operations, cancellation.Token));
    }
}
