/*
 * Holds the client's contracts for detectors, firewall instructions, pardons, mailing and service
 * events, plus the string identifiers for service events. Detector engines produce BanInstruction
 * arrays, and IFirewallInstructions combines their write and read sides, raising
 * BanInstructionsChanged through the BanInstructionHandler delegate. Observation-based engines
 * receive rules, cancellation, archiving and recording through IDetectorEngineEnvironment. The
 * pardon handler's PardonsUpdated callback has the same shape as the engines'
 * ReconsiderAfterPardons. Service events travel through a publisher and a subscriber, and
 * subscriptions name the event types they want by the ServiceEventTypes strings.
 */
using System;
using System.Collections.Generic;
using System.Web;
using S = System;
using C = System.Collections;
using P = System.Diagnostics;
using Text = System.Text;
using Numerics = System.Numerics;
using Net = System.Net;
using NetHttp = System.Net.Http;
using NCore = System.Net.Http.Headers;
using Tasks = System.Threading.Tasks;
using Thread = System.Threading;
using WPF = Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
    /// <summary>
    /// The whole instruction set is passed in one array, matching the BanInstructionsChanged event
    /// of IFirewallInstructions.
    /// </summary>
    public delegate void BanInstructionHandler(BanInstruction[] instructions);

    public interface IBlocker
    {
        /// <summary>
        /// The caller supplies both the universe and the cancellation token, and the bool result
        /// reports the outcome of starting.
        /// </summary>
        bool Start(Universe universe, Thread::CancellationToken cancellationToken);
        void MayStartSendingBlockMails();
    }

    interface IDetectorArchiver
    {
        /// <summary>
        /// A single call can both read data for a type and, when the flag is set, drop older data;
        /// DropOlderData performs only the drop.
        /// </summary>
        WPF.ArchiveData[] GetArchiveDataDroppingOlderData(string type, DateTime sinceTimestampUTC, bool dropOlderData);
        void DropOlderData(string type, DateTime sinceBeforeTimestampUTC);
        void Archive(WPF.ArchiveData[] data);
    }

    /// <summary>
    /// Because this extends IDisposable, a batch of SetBan and SetNoBan calls can be scoped with a
    /// using statement. HasChanged can be read apart from the bool results of the setters.
    /// </summary>
    interface IDetectorBanResultBagMutation : IDisposable
    {
        bool SetBan(Net.IPAddress address, DateTime endDateUTC, BlockCondition[] conditions);
        bool SetNoBan(Net.IPAddress address);
        bool HasChanged { get; }
    }

    public interface IDetectorEngine
    {
        event EventHandler<DetectorActivityEventArgs> Activity;

        bool CanRunInEnvironment();

        BanInstruction[] GetInstructions();

        string BlockConditionProviderName { get; }
        /// <summary>
        /// The name "Attempt" and the paired provider name allow a caller to try several engines to
        /// format a radar block condition.
        /// </summary>
        WPF.FormattedCondition AttemptFormatBlockCondition(WPF.RadarModels.RBlockCondition blockCondition);
    }

    /// <summary>
    /// Start takes nothing and returns nothing here, unlike the observation-based engine, whose
    /// Start hands back a typed listener.
    /// </summary>
    public interface IDetectorEngineBlacklistBased : IDetectorEngine
    {
        void Start();
    }

    public interface IDetectorEngineEnvironment
    {
        /// <summary>
        /// Each rule is paired with a Guid in a tuple, and the array is ordered by priority as the
        /// property states.
        /// </summary>
        Tuple<Guid, IDetectorRule>[] AllEnabledRulesInPriorityOrder { get; }
        DateTime GetPardonResetDateTimeUTCForIPAddress(Net.IPAddress address);
        Thread::CancellationToken CancellationToken { get; }
        /// <summary>
        /// Archiving reports back through idListener, which receives a dictionary that maps each
        /// archived observation to an int.
        /// </summary>
        void ArchiveObservations(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> idListener);
        IDetectorObservation[] GetSpecificObservations(Core.MatchingStore.ObservationInfoYearMonthModel yearMonthModel, int[] observationIDs);
        /// <summary>
        /// Existing observations are enumerated lazily, from the latest to the earliest.
        /// </summary>
        IEnumerable<Core.ObservationStore.IDetectorObservationAndID> EnumerateExistingObservationsOrderedLateToEarly();
        void FireBlacklistDetectorChange();
        void Log(string x);
        void LogException(Exception ex, string extra);
        void RecordPhase(string phase, string notes);
        void RecordBlock(BanInstruction banInstruction);
        void RecordDetectorObservation(IDetectorObservation observation);
        /// <summary>
        /// Uses the same tuple shape of instruction plus DateTime as BanInstructionsWithLastUpdate
        /// on IFirewallInstructionsRead.
        /// </summary>
        void RecordReactorBlocksAtLaunch(Tuple<BanInstruction, DateTime>[] banInstructions);
        void RecordBlockRemoval(BanInstruction removedInstruction);
        void RecordPardon(WPF.BanPardon pardon);
    }

    public interface IDetectorEngineObservationBasedGeneric : IDetectorEngine
    {
        /// <summary>
        /// Each Reconsider method takes only what has changed (expired instructions, pardoned
        /// addresses, or nothing for a parameter change), so an engine re-evaluates from that
        /// input.
        /// </summary>
        void ReconsiderAfterExpiredBan(BanInstruction[] banInstructions);
        void ReconsiderAfterPardons(Net.IPAddress[] addresses);
        void ReconsiderAfterChangedParameters();
        void RulesChanged();
        void UpdateReportingToken(string detectorReportingToken);
        void AdjustRDPSpecialDetector2008Settings(bool settingsEnableTrafficBasedRDPDetection, ushort settingsRDPPort);
    }

    /// <summary>
    /// TObservation must derive from BaseObservation, and Start returns a listener for that same
    /// type, so observations enter the engine through the returned object.
    /// </summary>
    public interface IDetectorEngineObservationBased<TObservation> : IDetectorEngineObservationBasedGeneric
        where TObservation : ProviderInterface.BaseObservation
    {
        ProviderInterface.IDetectorObservationListener<TObservation> Start();
    }

    interface IDetectorPeriodicalCleanup
    {
        void PerformPeriodicalCleanup();
    }

    public interface IEnsureSupport
    {
        SupportResult GetSupport();
        string SupportOrigin { get; }
    }

    interface IEventMailer
    {
        void SetUniverse(Universe universe);
        /// <summary>
        /// Returns a Task so callers can await sending. Attachments default to null and wait
        /// defaults to false, and the recipient is chosen by the MailSenderType enum.
        /// </summary>
        Tasks::Task MailOnEvent(string subject, string body, Core.MailSenderType recipient,
            Net.Mail.Attachment[] attachments = null, bool wait = false);
    }

    /// <summary>
    /// The adjuster combines a support check (GetSupport and SupportOrigin) with disposal, so
    /// callers hold it for its whole lifetime and then release it.
    /// </summary>
    interface IFirewallAdjuster : IEnsureSupport, IDisposable
    {
        /// <summary>
        /// A fingerprint string of the current instructions travels with the instructions
        /// themselves.
        /// </summary>
        void InstallRulesAndClearOldRules(BanInstruction[] banInstructions, string currentInstructionsFingerprint);
        void EstablishStructure(
            IEnumerable<ProviderInterface.FirewallOpening> localMachineFirewallOpenings,
            ProviderInterface.IProviderLog logger);
    }

    /// <summary>
    /// Readers and writers can depend on just one half, and the full interface adds the change
    /// event.
    /// </summary>
    public interface IFirewallInstructions : IFirewallInstructionsWrite, IFirewallInstructionsRead
    {
        event BanInstructionHandler BanInstructionsChanged;
    }

    public interface IFirewallInstructionsRead
    {
        BanInstruction[] BanInstructions { get; }
        Tuple<BanInstruction, DateTime>[] BanInstructionsWithLastUpdate { get; }
        Net.IPAddress[] ReportedAddresses { get; }
    }

    public interface IFirewallInstructionsWrite
    {
        /// <summary>
        /// afterStoring is optional, and when given it is an Action with no arguments.
        /// </summary>
        void SetBanInstructions(BanInstruction[] instructions, Action afterStoring = null);
    }

    interface IFormatBlockCondition
    {
        WPF.FormattedCondition FormatBlockCondition(BlockCondition condition, bool replaceTabs = false);
    }

    /// <summary>
    /// One converter works in both directions: it turns an observation into a DetectorLog row and
    /// rebuilds an observation from the ArchiveData that IDetectorArchiver returns.
    /// </summary>
    public interface IObservationConverter<TObservation>
        where TObservation : class, WPF.IObservation
    {
        LocalDatabase.DetectorLog ConvertObservationToDetectorLog(TObservation observation);
        TObservation ConvertArchiveDataToObservation(WPF.ArchiveData archiveData);
    }

    interface IPardonHandler
    {
        WPF.BanPardon GetPardonForIPAddress(Net.IPAddress address);
        DateTime GetPardonResetDateForIPAddress(Net.IPAddress address);
        WPF.BanPardon[] AllPardons { get; }
        void AddPardon(WPF.BanPardon pardon, bool startedFromService = false);
        void SetUniverse(Universe u, Thread::CancellationToken cancellationToken);
        /// <summary>
        /// The Action&lt;IPAddress[]&gt; type matches ReconsiderAfterPardons, so that engine method
        /// can be assigned here as a method group.
        /// </summary>
        Action<Net.IPAddress[]> PardonsUpdated { get; set; }
    }

    /// <summary>
    /// Adds a per-observation match test on top of the WPF rule model, restricted to reference
    /// types that implement IObservation.
    /// </summary>
    public interface IRuleMatching<TObservation> : WPF.IRuleMatchingModel
        where TObservation : class, WPF.IObservation
    {
        bool ObservationMatchesRule(TObservation observation);
    }

    interface IServerCommunication
    {
        string ServerEndpoint { get; }
        string ServerEndpointAuthority { get; }
    }

    public interface IServiceEventsPublisher
    {
        /// <summary>
        /// includingToSelf defaults to false in both methods, so the publisher's own side is left
        /// out unless a caller asks for it.
        /// </summary>
        void SendEvent(ServiceEvent serviceEvent, bool includingToSelf = false);
        void SendManyEvents(ServiceEvent[] serviceEvents, bool includingToSelf = false);
    }

    public interface IServiceEventsSubscriber
    {
        /// <summary>
        /// Splitting the types into firstEventType plus a params array makes at least one event
        /// type required when compiling. The handler receives events as an array.
        /// </summary>
        IDisposable SubscribeToEvent(Action<ServiceEvent[]> serviceEventHandler, string firstEventType, params string[] extraEventTypes);
    }

    public interface ISettingsExporter
    {
        byte[] ExportSettings(string[] keys, bool includeLicenseKey);
    }

    interface IUniverseActivated
    {
        void SetUniverse(Universe universe);
    }

    interface IVersionUpdateDetector
    {
        void VersionAvailable(string version);
    }

    /// <summary>
    /// These are public const strings, so their values are copied into every assembly that
    /// references them, and changing a value needs those assemblies rebuilt.
    /// </summary>
    public static class ServiceEventTypes
    {
        public const string DatabaseChangeResetFailCountOnSuccessfulLogin = "DatabaseChangeResetFailCountOnSuccessfulLogin";
        public const string DatabaseChangeRDPSpecialDetector2008Settings = "DatabaseChangeRDPSpecialDetector2008Settings";
        public const string DatabaseChangeTotal = "DatabaseChangeTotal";
        public const string DatabaseChangeWhitelist = "DatabaseChangeWhitelist";
        public const string DatabaseChangePardon = "DatabaseChangePardon";
        public const string DatabaseChangeReports = "DatabaseChangeReports";
        public const string DatabaseChangeBlockingProvider = "DatabaseChangeBlockingProvider";
        public const string DatabaseChangeDetectorReportingToken = "DatabaseChangeDetectorReportingToken";
        /// <summary>
        /// This is the only constant whose value differs from its field name, so any code that
        /// matches on the raw string must use the value shown here.
        /// </summary>
        public const string LargeKeyValueStoragePartitionInvalidate = "DatabaseChangeLargeKeyValueStoragePartition";
        public const string DatabaseChangeLogLevel = "DatabaseChangeLogLevel";
        public const string DatabaseChangeFirewallInstructions = "DatabaseChangeFirewallInstructions";

        public const string Log = "Log";
        public const string Support = "Support";

        public const string FatalNoSupport = "FatalNoSupport";

        public const string GoingDown = "GoingDown";

        public const string Started = "Started";

        public const string StatusInquiry = "StatusInquiry";

        public const string VersionUpdate = "VersionUpdate";

        public const string UserActionToStopService = "UserActionToStopService";

        public const string DatabaseChangeGeographicalDatabase = "DatabaseChangeGeographicalDatabase";
        public const string DatabaseChangeGeographicalDatabaseOverrides = "DatabaseChangeGeographicalDatabaseOverrides";

        public const string LiveObservation = "LiveObservation";

        public const string RequestGeographicalDatabaseInfo = "RequestGeographicalDatabaseInfo";

        public const string GeographicalDatabaseInfo = "GeographicalDatabaseInfo";

        public const string DetectorRulesChanged = "DetectorRulesChanged";
        public const string BlacklistRecommendationsChanged = "BlacklistRecommendationsChanged";
        public const string ForceReportTimerSender = "ForceReportTimerSender";
        public const string Ticker = "Ticker";
        public const string ProviderStarted = "ProviderStarted";
        public const string ProviderLog = "ProviderLog";
        public const string MatchingPhaseChanged = "MatchingPhaseChanged";
        public const string MatchingPhaseInquiry = "MatchingPhaseInquiry";
        public const string SettingValueChange = "SettingValueChange";

        /// <summary>
        /// These form trigger and response pairs for RTT and relay-active checks, in the same way
        /// as the Inquiry and Info constants above.
        /// </summary>
        public const string RemoteStatusTriggerRTT = "RemoteStatusTriggerRTT";
        public const string RemoteStatusRTTResults = "RemoteStatusRTTResults";
        public const string RemoteStatusCheckRelayActive = "RemoteStatusCheckRelayActive";
        public const string RemoteStatusRelayActiveResponse = "RemoteStatusRelayActiveResponse";
    }
}
