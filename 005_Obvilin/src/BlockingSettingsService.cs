#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Microsoft.Extensions.Logging;
using MimeKit;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

/// <summary>
/// One run of the blocking engine while the service is licensed and has its databases: the IP
/// lists, the rules and their matching, pardons, the mail settings and the queries the consoles
/// make. Started by DetectorHost, stopped with its token.
/// </summary>
internal sealed class BlockingSettingsService
{
    private readonly CancellationToken cancellationToken;
    private readonly AccountStore databases;
    private readonly Root hoster;
    private readonly ReportWriterFactory reportWriterFactory;
    private readonly ICanHoldChanges changeTracker;
    private readonly INameResolver nameResolver;
    private readonly SessionHolder sessionHolder;
    private readonly ILogger<BlockingSettingsService> logger;
    private readonly SmtpReportSender? mailer;
    private readonly LicenseGate licenseGate;
    private readonly ILoggerFactory loggerFactory;
    private readonly AppContext appContext;
    private readonly DiagnosticsSink diagnostics;
    private readonly Clock clock = new SystemClock();
    private readonly ObservableValue<IReadOnlyList<DetectorInfo>?> detectorList = new ObservableValue<IReadOnlyList<DetectorInfo>?>(Array.Empty<DetectorInfo>(), null);
    private readonly Subject<IReadOnlyList<BlipObservationRecord>> observations = new Subject<IReadOnlyList<BlipObservationRecord>>();
    private BlockDatabase? database;
    private ClientStateDatabase? clientState;
    private ConditionConverter? converter;
    private BlipRuleManager? ruleManager;
    private IpListManager? ipLists;

    public BlockingSettingsService(CancellationToken cancellationToken, AccountStore databases, Root hoster, ReportWriterFactory reportWriterFactory, ICanHoldChanges changeTracker,
        KeyedRegistry jobs, NodeCertificateService certificates, StateObservable<NodeInfo?> node, AppContext appContext, ReportSender reportSender, INameResolver nameResolver,
        SessionHolder sessionHolder, ILogger<BlockingSettingsService> logger, SmtpReportSender? mailer, LicenseGate licenseGate, TimerPolicy timerPolicy,
        EnrollmentClient enrollmentClient, ICommandGateway commandGateway, BlipHostController.ValueNotifier<Detector2> detectors, BlipHostController.ValueNotifier<CancelMessage> cancels,
        ILoggerFactory loggerFactory, DiagnosticsSink diagnostics)
    {
        this.cancellationToken = cancellationToken;
        this.databases = databases;
        this.hoster = hoster;
        this.reportWriterFactory = reportWriterFactory;
        this.changeTracker = changeTracker;
        this.nameResolver = nameResolver;
        this.sessionHolder = sessionHolder;
        this.logger = logger;
        this.mailer = mailer;
        this.licenseGate = licenseGate;
        this.loggerFactory = loggerFactory;
        this.appContext = appContext;
        this.diagnostics = diagnostics;
    }

    /// <summary>
    /// The detectors the engine runs, as the consoles list them.
    /// </summary>
    public StateObservable<IReadOnlyList<DetectorInfo>?> DetectorList => detectorList.AsObservable();

    public IObservable<IReadOnlyList<BlipObservationRecord>> GetObservations() => observations;

    public IpListManager? GetIpLists() => ipLists;

    /// <summary>
    /// Waits for both databases, then loads the IP lists and the rules and publishes them.
    /// </summary>
    public void Start()
    {
        ((IObservable<BlockDatabase?>)databases.Databases).Where(value => value != null)
            .CombineLatest(((IObservable<ClientStateDatabase?>)databases.CurrentDatabase).Where(value => value != null), (blocks, state) => (blocks!, state!))
            .FirstAsync()
            .Subscribe(pair => StartWith(pair.Item1, pair.Item2));
    }

    private void StartWith(BlockDatabase blocks, ClientStateDatabase state)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }
        database = blocks;
        clientState = state;
        converter = new ConditionConverter();
        var sync = new RuleSyncManager(loggerFactory.CreateLogger<RuleSyncManager>(), blocks, nameResolver, null, null, clock, diagnostics);
        sync.SetConfigRoots(hoster.Configuration.Settings, hoster.Status.ReloadInfo);
        sync.SetRuleSet(converter);
        var peers = new PeerAddressCache(loggerFactory.CreateLogger<PeerAddressCache>(), converter, sync, false);
        ruleManager = new BlipRuleManager(blocks, sync, converter, peers, null, cancellationToken, reportWriterFactory, clock);
        ipLists = new IpListManager(state, hoster.Configuration.Settings, changeTracker, new BlipHinge(), sessionHolder, nameResolver, new ArvWrapper(sessionHolder), logger);
        ipLists.LoadAllLists(state);
        ipLists.Start(cancellationToken);
        observations.Subscribe(records => blocks.InsertObservations(records));
    }

    public void SetRule(BlipSetRuleMessageToService args) => ruleManager?.SetRule(args);

    public void DeleteRule(BlipDeleteRuleMessageToService args) => ruleManager?.DeleteRule(args);

    public void SwapRules(BlipSwapRulesMessageToService args) => ruleManager?.SwapRules(args);

    public void AddRuleGroup(BlipAddRuleGroupMessageToService args) => ruleManager?.AddRuleGroup(args);

    public void SwapRuleGroups(BlipSwapRuleGroupsMessageToService args) => ruleManager?.SwapRuleGroups(args);

    public void RenameRuleGroup(BlipRenameRuleGroupMessageToService args) => ruleManager?.RenameRuleGroup(args);

    public void MoveRule(BlipMoveRuleMessageToService args) => ruleManager?.MoveRule(args);

    public void MoveRuleGroup(BlipMoveRuleGroupMessageToService args) => ruleManager?.MoveRuleGroup(args);

    public void DeleteRuleGroup(BlipDeleteRuleGroupMessageToService args) => ruleManager?.DeleteRuleGroup(args);

    public void ChangeBlockingProviderSettings(BlipChangeSetBlockingProviderSettingsMessageToService args) => clientState?.GetSession().SetBlockingProvider(args.BlockingProvider);

    public void ChangeAllowLoopback(bool allowLoopbackWhenAccountAssociated) => clientState?.GetSession().SetAllowLoopback(allowLoopbackWhenAccountAssociated);

    /// <summary>
    /// The address is pardoned in the block database and shown among the pardons.
    /// </summary>
    public void PardonIpAddress(IPAddress address, string description)
    {
        if (database == null)
        {
            return;
        }
        DateTime pardonedAt = database.PardonAddress(address, description, clock, true);
        string ip = IpAddressConverter2.FormatAddress(address);
        hoster.Status.IPInfo.PardonInfo.AddOrSetItems(new Dictionary<string, PardonInfo> { [ip] = new PardonInfo(ip, pardonedAt, description) });
    }

    public void ForgiveSharedBlockGlobally(BlipForgiveSharedBlockGloballyMessageToService args) => logger.LogInformation(nameof(ForgiveSharedBlockGlobally) + " {Blocks}", args.SourceBlockIDs.Count);

    public void ForgiveSharedBlockLocallyOnly(BlipForgiveSharedBlockLocallyOnlyMessageToService args) => logger.LogInformation(nameof(ForgiveSharedBlockLocallyOnly) + " {Blocks}", args.SourceBlockIDs.Count);

    public void ChangeGlobalBlockListSettings(BlipChangeGlobalBlockListSettingsMessageToService args) => clientState?.GetSession().SetGlobalBlockListDays(args.Days.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// The stored observations the condition matches, as a rule made of it would match them.
    /// </summary>
    public ImmutableList<(long, BlipObservationRecord)>? QueryObservations(BlipQueryObservationsMessageToService args)
    {
        if (database == null || converter == null)
        {
            return null;
        }
        return database.ApplyRule(Rule.FromNode(args.ConditionComponent, converter), null!, null!, -1).Matches;
    }

    public void LookupIpActivityInfo(BlipLookupIPActivityInfoMessageToService args, Action<BlipLookupIPActivityResponseMessageFromService> respond)
    {
        IPAddress? address = IpAddressConverter2.ParseAddress(args.IP);
        if (database == null || address == null)
        {
            return;
        }
        var found = new List<BlipObservation>();
        database.ReplayObservations(DateTime.MinValue, batch => found.AddRange(batch.Where(entry => address.Equals(entry.Item2.GetAddress())).Select(BlipHostController.DetectorMappings.ObservationProjector.ToBlipObservation)), null!);
        respond(new BlipLookupIPActivityResponseMessageFromService(found, false, args.JobID, args.IP, nameResolver?.ResolveName(address, null!), null));
    }

    public void AccessReportQuery(BlipAccessReportQueryMessageToService args, Action<BlipAccessReportResponseMessageFromService> respond)
    {
        if (database == null)
        {
            return;
        }
        var found = new List<BlipObservation>();
        database.ReplayObservations(args.StartUTC, batch => found.AddRange(batch.Where(entry => entry.Item2.GetObservedAtUtc() < args.EndUTC).Select(BlipHostController.DetectorMappings.ObservationProjector.ToBlipObservation)), null!);
        respond(new BlipAccessReportResponseMessageFromService(found, false, args.QueryID));
    }

    public void SetRdpDetectorSettings(BlipSetRDPDetectorSettingsMessageToService args)
    {
        var remoteAccess = new RemoteAccessManager(appContext, loggerFactory.CreateLogger<RemoteAccessManager>());
        remoteAccess.Configure(args.UseRDPSpecialDetection, args.RDPPort);
    }

    /// <summary>
    /// Stores the mail settings the way the mail sender reads them, then lets it apply them.
    /// </summary>
    public void SetSmtpSettings(BlipSetSMTPSettingsMessageToService args)
    {
        if (clientState == null)
        {
            return;
        }
        SettingsStore settings = clientState.GetSession();
        bool clear = args.EmptySettings;
        settings.SetTextSetting32(clear ? null : args.Host);
        settings.SetTextSetting33(clear ? null : args.Port?.ToString(CultureInfo.InvariantCulture));
        settings.SetTextSetting34(clear ? null : args.TLSMode);
        settings.SetTextSetting35(clear ? null : args.Username);
        settings.SetBlobSetting36(clear ? null : args.PasswordEncrypted);
        settings.SetBlobSetting37(clear ? null : args.PasswordSalt);
        settings.SetTextSetting38(clear ? null : args.SendFrom);
        mailer?.ApplySettings(clientState);
    }

    /// <summary>
    /// Sends a verification mail with the given settings (not the stored ones) and answers with
    /// the code it carries, or with the error.
    /// </summary>
    public void VerifySmtpSettings(BlipVerifySMTPSettingsMessageToService args, Action<BlipVerifySMTPResponseMessageFromService> respond)
    {
        string code = Guid.NewGuid().ToString("N").Substring(0, 8);
        string? password = SMTPSettingsPasswordEncryption.TryDecryptPassword(args.PasswordEncrypted, args.PasswordSalt);
        if (mailer == null || password == null || ModeNames.ParseMode(args.TLSMode) is not ModeKind tls || !MailboxAddress.TryParse(args.SendFrom ?? string.Empty, out var sender))
        {
            respond(new BlipVerifySMTPResponseMessageFromService(args.VerificationID, code, string.Empty, nameof(VerifySmtpSettings)));
            return;
        }
        var config = new SmtpReportSender.SmtpConfig(args.Host, (ushort)args.Port, tls, args.Username, password, args.VerificationID);
        mailer.QueueToAddresses(new NotificationMessage(ReportKind.LicenseInfo, code, code), args.SendVerificationTo, config, sender,
            outcome => respond(new BlipVerifySMTPResponseMessageFromService(args.VerificationID, code, outcome.LogText(), (outcome.GetConnectError() ?? outcome.GetSendError())?.Message)));
    }

    public void SendTestMail(string emailAddress, string which)
    {
        mailer?.QueueToAddresses(new NotificationMessage(ReportKind.StartStop, which, which), emailAddress);
    }

    /// <summary>
    /// Stores the recipients of each kind of report the way the mail sender reads them.
    /// </summary>
    public void SetReportRecipients(BlipSetReportRecipientsMessageToService args)
    {
        if (clientState == null)
        {
            return;
        }
        SettingsStore settings = clientState.GetSession();
        settings.SetTextSetting24(args.LicenseInfo);
        settings.SetTextSetting25(args.StartStopInfo);
        settings.SetTextSetting26(args.BlockAdd);
        settings.SetTextSetting27(args.BlockRemove);
        settings.SetTextSetting28(args.DailyReport);
        settings.SetTextSetting29(args.WeeklyReport);
        mailer?.ApplySettings(clientState);
    }

    public void SendReportNow(BlipSendReportNowMessageToService args, Action<BlipReportSentResponseMessageFromService> respond)
    {
        if (mailer == null)
        {
            respond(new BlipReportSentResponseMessageFromService(args.JobID, false));
            return;
        }
        mailer.QueueToAddresses(new NotificationMessage(args.ReportType == BlipReportType.WeeklyReport ? ReportKind.WeeklyReport : ReportKind.DailyReport, args.ReportType.ToString(), args.ReportType.ToString()), args.Recipients);
        respond(new BlipReportSentResponseMessageFromService(args.JobID, true));
    }

    public void UpdateDistributedBlockSettings(BlipUpdateDistributedBlockSettingsMessageToService args) => logger.LogInformation(nameof(UpdateDistributedBlockSettings) + " {Contribute} {Follow}", args.Contribute, args.Follow);

    public void UpdateSharedBlockSettings(BlipUpdateSharedBlockSettingsMessageToService args) => logger.LogInformation(nameof(UpdateSharedBlockSettings) + " {Enabled}", args.Enabled);

    public void UpdateNodeIdentityExtraInfo(BlipUpdateNodeIdentityExtraInformationMessageToService args)
    {
        if (clientState == null)
        {
            return;
        }
        SettingsStore settings = clientState.GetSession();
        settings.SetNickname(args.Nickname);
        settings.SetColor(args.Color);
        settings.SetNotes(args.Notes);
    }

    public void UpdateAccountIpListOptions(BlipUpdateAccountIPListOptMessageToService args) => logger.LogInformation(nameof(UpdateAccountIpListOptions) + " {List} {Opt}", args.IPListID, args.Opt);
}
