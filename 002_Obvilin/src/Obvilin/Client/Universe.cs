/*
 * Acts as the shared hub that one process builds once and hands to its other parts: it holds the
 * injected services, wires the geographic database pipeline, answers service-event requests,
 * batches log lines and exports chosen settings as XML. The constructor fixes the order of work.
 * It first creates the change values and the geo provider and maintainers, then subscribes to the
 * request events, then starts the log buffer and the matching-phase broadcasts, and last hooks
 * network address changes. Most state travels as MutableCurrentValue observables, so a change to
 * one value is pushed to its subscribers, which then send service events. ExportSettings reads the
 * groups that LoadExportableSettingsGroupModels builds, so that method must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.RemoteStatus.Common.Communication;
using static Obvilin.RemoteStatus.Common.Communication.RelayLink;

namespace Obvilin.Client
{
	// melds together application service and application gui settings and so on - the things we need to share between the two generic parts - in central spot - broadcasting - settingsservice - remote service too
	public class Universe
	{
        
        #region Fields and top-level properties

        private const bool sendsAllLogsFromServiceEvents = false;
        /// <summary>
        /// Resolved once when the type is first used; the LastKnownLicenseNumber setter overwrites
        /// this file each time it is assigned.
        /// </summary>
        static readonly string _cidFilePath = Utilities.GetFullPathToFileNextToProgram("cid.uninstallInfo");

        private readonly IWhitelist _whitelist;
        private readonly IPardonHandler _pardonHandler;
        private readonly IFirewallInstructions _firewallInstructions;
        private readonly RepositoryFactory _repositoryFactory;
        private readonly IServiceEventsSubscriber _serviceEventsSubscriber;
        private readonly IServiceEventsPublisher _serviceEventsPublisher;
        private readonly IEventMailer _eventMailer;
        private readonly IServerCommunication _serverCommunication;
        private readonly GlobalBlacklistUpdater _globalBlacklistUpdate;
        private readonly IDetectorArchiver _detectorArchiver;
        private readonly GeoIPKnower _geoIPKnower;
        /// <summary>
        /// Splits a composite export key into group and setting, as in "ip-lists#whitelist"; see
        /// ExtractSettingsGroupsAndKeys.
        /// </summary>
        internal const char _settingsGroupKeySeparator = '#';

        /// <summary>
        /// Stays null until LoadExportableSettingsGroupModels runs; ExportSettings searches it by
        /// GroupKey.
        /// </summary>
        private ExportableSettingsGroupModel[] _exportableSettingsGroupModels;
        /// <summary>
        /// Null means the setting has not been read yet; DiagnosticsTracingEnabled fills it on
        /// first access and keeps it afterwards.
        /// </summary>
        private bool? _diagnosticsTracingEnabled;

        private bool _relayIsActive;
        private bool _isRemoteStatusEnabled;

        /// <summary>
        /// Holds an immutable map that is replaced as a whole on each update, and every replacement
        /// triggers RebroadcastPerDetectorMatchingPhases through the constructor's subscription.
        /// </summary>
        private readonly MutableCurrentValue<ImmutableDictionary<string, MatchingPhase>> _perDetectorMatchingPhases;
        /// <summary>
        /// Serialises the read, SetItem and write-back in UpdateDetectorMatchingPhase, so two
        /// detectors updating at once cannot overwrite each other's entry.
        /// </summary>
        private object _perDetectorMatchingPhases_L = new object(); // Lock for _perDetectorMatchingPhases

        private readonly ISettingsExporter _settingsExporter;

        /// <summary>
        /// Starts as Program.IsService and is passed to the geo provider as a CurrentValue.
        /// </summary>
        private readonly MutableCurrentValue<bool> _canUpdateGeoDatabase;

        public IServiceEventsPublisher ServiceEventsPublisher { get { return _serviceEventsPublisher; } }
        /// <summary>
        /// Reads Settings from the repository only on the first get; later changes to the stored
        /// setting are not seen until a new Universe is built.
        /// </summary>
        public bool DiagnosticsTracingEnabled {
            get {
                if (!_diagnosticsTracingEnabled.HasValue)
                {
                    var s = new Settings(_repositoryFactory);
                    _diagnosticsTracingEnabled = s.DiagnosticsTracingEnabled;
                }
		        return _diagnosticsTracingEnabled.Value;
            }
        }
        
        #endregion

        /// <summary>
        /// Every argument except detectorArchiver is checked for null before any wiring happens.
        /// </summary>
        internal Universe(IWhitelist whitelist, IPardonHandler pardonHandler, IFirewallInstructions firewallInstructions, RepositoryFactory repositoryFactory, IServiceEventsSubscriber serviceEventsSubscriber, IServiceEventsPublisher serviceEventsPublisher, IEventMailer eventMailer, IServerCommunication serverCommunication, IDetectorArchiver detectorArchiver)
        {
            if (whitelist == null) throw new ArgumentNullException("whitelist");
            if (pardonHandler == null) throw new ArgumentNullException("pardonHandler");
            if (firewallInstructions == null) throw new ArgumentNullException("firewallInstructions");
            if (repositoryFactory == null) throw new ArgumentNullException("repositoryFactory");
            if (serviceEventsSubscriber == null) throw new ArgumentNullException("serviceEventsSubscriber");
            if (serviceEventsPublisher == null) throw new ArgumentNullException("serviceEventsPublisher");
            if (eventMailer == null) throw new ArgumentNullException("eventMailer");
            if (serverCommunication == null) throw new ArgumentNullException("serverCommunication");
            
            _relayIsActive = false;
            _diagnosticsTracingEnabled = null;
            _perDetectorMatchingPhases = new MutableCurrentValue<ImmutableDictionary<string, MatchingPhase>>(ImmutableDictionary<string, MatchingPhase>.Empty);

            _whitelist = whitelist;
            _pardonHandler = pardonHandler;
            _firewallInstructions = firewallInstructions;
            _repositoryFactory = repositoryFactory;
            _serviceEventsSubscriber = serviceEventsSubscriber;
            _serviceEventsPublisher = serviceEventsPublisher;
            _eventMailer = eventMailer;
            _serverCommunication = serverCommunication;
            _detectorArchiver = detectorArchiver;

            // Database updates are allowed only when the program runs as the service.
            _canUpdateGeoDatabase = new MutableCurrentValue<bool>(Program.IsService);

            SettingsLive.BootChangeBus(this);

			// These two local values collect the provider's callbacks: the raw loaded database and
			// the time it was last updated.
			var geographicalLoadedDatabaseMutableCurrentValue = new MutableCurrentValue<IGeographicalEfficientLoadedDatabase>(null);
            var geographicalLoadedDatabaseUpdatedMutableCurrentValue = new MutableCurrentValue<DateTime?>(null);
            LoadGeographicalDatabaseFromProvider(geographicalLoadedDatabaseMutableCurrentValue, geographicalLoadedDatabaseUpdatedMutableCurrentValue);
            _settingsExporter = new SettingsExporter(this);
            _eventMailer.SetUniverse(this);

            // The override list starts as an empty array, so readers never see null before the
            // maintainer loads entries.
            _allGeoIPOverrideEntriesMutableCurrentValue = new MutableCurrentValue<RGeoIPOverrideEntryModel[]>(new RGeoIPOverrideEntryModel[0]);
            _geoIPOverrideEntryMaintainer = new GeoIPOverrideEntryMaintainer(
                this._repositoryFactory, this._allGeoIPOverrideEntriesMutableCurrentValue, this._serviceEventsSubscriber);
            // Starts as null; GeographicalDatabaseMaintainer publishes the usable lookup into it,
            // combining the raw database with the override entries.
            _geographicalLoadedDatabaseMutableCurrentValue = new MutableCurrentValue<Obvilin.ClientCommon.Core.IGeographicalCountryLookup>(null);
            _geoDatabaseMaintainer = new GeographicalDatabaseMaintainer(
                geographicalLoadedDatabaseMutableCurrentValue.CurrentValue,
                _geographicalLoadedDatabaseMutableCurrentValue,
                this._allGeoIPOverrideEntriesMutableCurrentValue.CurrentValue);
            // Completes with true at the first non-null lookup. If no lookup is ever published,
            // ReadyToRunTask never completes.
            _readyToGo = _geographicalLoadedDatabaseMutableCurrentValue.Observable
                .FirstAsync(look => look != null)
                .Select(lookup => true)
                .ToTask();
            
            // on geographical loads, send the metadata about the database
            geographicalLoadedDatabaseUpdatedMutableCurrentValue.Observable.CombineLatest(
                    this._geographicalLoadedDatabaseMutableCurrentValue.Observable, 
                    (time, lookup) => new {time, lookup})
                .Subscribe(x => SendCurrentGeographicalDatabaseInfo(x.time, x.lookup));
            // Replies on demand with the present values; if nothing has loaded yet,
            // SendCurrentGeographicalDatabaseInfo reports "No database" and "-".
            _serviceEventsSubscriber.SubscribeToEvent((ev) =>
            {
                SendCurrentGeographicalDatabaseInfo(geographicalLoadedDatabaseUpdatedMutableCurrentValue.Value, _geographicalLoadedDatabaseMutableCurrentValue.Value);
            }, "RequestGeographicalDatabaseInfo");
            
            // Answers with whatever SetRemoteStatusRelayActive last stored; before that call the
            // relay info is null and the flag is false.
            _serviceEventsSubscriber.SubscribeToEvent(arr =>
            {
                RemoteStatusRespondRelayActive();
            }, "RemoteStatusCheckRelayActive");

            // Only the first event of that type in a batch is used; its database type and version
            // go to the provider kept by LoadGeographicalDatabaseFromProvider.
            _serviceEventsSubscriber.SubscribeToEvent(evts =>
            {
                var geoReady = evts.OfType<GeographicalDatabaseInfoServiceEvent>().FirstOrDefault();
                if (geoReady != null)
                {
                    _geoProvider.ResyncDatabase(geoReady.GetReadableDatabaseType(), geoReady.GetReadableDatabaseVersion());
                }
            }, "GeographicalDatabaseInfo");

            // The lookup is given the CurrentValue itself rather than its present value, which
            // starts as null.
            this._geoCountryLookup = new GeoCountryLookupFromDatabase(_geographicalLoadedDatabaseMutableCurrentValue.CurrentValue);

            _globalBlacklistUpdate = new GlobalBlacklistUpdater(this);
            this._geoIPKnower = new GeoIPKnower(this);

			// Emits a batch every 0.75 seconds, or as soon as 5000 lines have gathered, whichever
			// comes first. Empty windows are dropped, so LogMany is never called with nothing. For
			// example, 12000 lines arriving at once leave in batches of 5000, 5000 and 2000.
			var disp = _loggingSubject
			   .Buffer(TimeSpan.FromSeconds(0.75), 5000)
			   .Where(o => o.Count > 0)
			   .Subscribe(LogMany);

            // The explicit call sends the starting empty map once, because the subscription alone
            // may not fire at startup. An inquiry event resends the current map.
            _perDetectorMatchingPhases.Observable.Subscribe(_ => RebroadcastPerDetectorMatchingPhases());
			RebroadcastPerDetectorMatchingPhases();
            _serviceEventsSubscriber.SubscribeToEvent(_ => RebroadcastPerDetectorMatchingPhases(), "MatchingPhaseInquiry");

            // A whitelist database change and a local network address change both go to
            // WhitelistChanged. The static NetworkChange event keeps this instance referenced.
            _serviceEventsSubscriber.SubscribeToEvent(WhitelistChanged, "DatabaseChangeWhitelist");
            NetworkChange.NetworkAddressChanged += this.NetworkChangeOnNetworkAddressChanged;
        }

	    private void RemoteStatusRespondRelayActive()
        {
            // _relayServerInfo may still be null here if no relay has been reported.
            _serviceEventsPublisher.SendEvent(new RemoteStatusRelayActiveResponseServiceEvent(_relayServerInfo, _isRemoteStatusEnabled));
        }
        
        internal void SetRemoteStatusRelayActive(RelayServerInfo serverInfo, bool isRemoteStatusEnabled)
        {
            // Both fields are stored before the response, so listeners receive the new state
            // unprompted.
            _isRemoteStatusEnabled = isRemoteStatusEnabled;
            _relayServerInfo = serverInfo;

            RemoteStatusRespondRelayActive();
        }

        private void RebroadcastPerDetectorMatchingPhases()
        {
            // Copies the immutable map into a plain Dictionary for the event payload.
            _serviceEventsPublisher.SendEvent(new MatchingPhaseChangedServiceEvent(_perDetectorMatchingPhases.Value.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)));
        }

        internal void UpdateDetectorMatchingPhase(string detectorType, MatchingPhase phase)
        {
            lock (_perDetectorMatchingPhases_L)
            {
                // SetItem adds a new key or replaces an existing one. Setting phase A and then B
                // for the same detector leaves only B.
                _perDetectorMatchingPhases.Value = _perDetectorMatchingPhases.Value.SetItem(detectorType, phase);
            }
        }
        
		/// <summary>
		/// Builds three groups, keyed "settings", "rules" and "ip-lists". Each setting inside a
		/// group has its own key, and ExportSettings expects the two joined as "group#setting".
		/// </summary>
		internal void LoadExportableSettingsGroupModels()
		{
			// store in root object to share with all UI section edits
			var settingsGroup = new ExportableSettingsGroupModel("Settings", "settings", ImmutableList.ToImmutableList(
                    from groupingAndName in SettingsSectionHandler.GroupingsWithSettings
					let grouping = groupingAndName.Item1
					let name = groupingAndName.Item2
					select new ExportableSettingModel(name, grouping.ToString(), new SettingsSectionHandler(new SettingsGrouping[] {grouping}))));

			// One entry per known detector, in detector order, keyed by DetectorName.
			var ruleConfigurationSettingsGroup = new ExportableSettingsGroupModel("Rules", "rules", ImmutableList.ToImmutableList(
                from detectorMetadata in AllKnownDetectors.GetAllMetadataInDetectorOrder()
				select new ExportableSettingModel(detectorMetadata.FriendlyName + " rules", detectorMetadata.DetectorName,
                    new DetectorRulesSectionHandler(new[] {detectorMetadata.DetectorName}))));

			var ipListsSettingsGroup = new ExportableSettingsGroupModel("IP lists", "ip-lists", ImmutableList.ToImmutableList(new[]
			{
                new ExportableSettingModel(name: "Local blacklist", key: "local-blacklist", handler: new LocalBlacklistSectionHandler()),
                new ExportableSettingModel(name: "Whitelist", key: "whitelist", handler: new LocalWhitelistSectionHandler()),
                new ExportableSettingModel(name: "GeoIP data overrides", key: "geoip-data-overrides", handler: new GeoIPOverrideSectionHandler()),
			}));

			_exportableSettingsGroupModels = new[]
			{
				settingsGroup,
				ruleConfigurationSettingsGroup,
				ipListsSettingsGroup,
			};
        }

		internal static Tuple<string, string> ExtractSettingsGroupsAndKeys(string key)
		{
			// Splits only at the first separator, so "rules#A#B" gives ("rules", "A#B") and "x#"
			// gives ("x", ""). A key with no separator returns null, and a null key throws.
			if (key.IndexOf(_settingsGroupKeySeparator) > -1)
			{
				var splitted = key.Split(new[] { _settingsGroupKeySeparator }, 2);
				return new Tuple<string, string>(splitted[0], splitted[1]);
			}
			return null;
		}

		internal ExportableSettingsGroupModel[] ExportableSettingsGroupModels { get { return _exportableSettingsGroupModels; } }

		internal ISettingsExporter GetSettingsExporter()
		{
			return _settingsExporter;
		}

		/// <summary>
		/// Forwards to Universe.ExportSettings so callers need only the ISettingsExporter
		/// interface.
		/// </summary>
		internal class SettingsExporter : ISettingsExporter
		{
			private readonly Universe _universe;

		    public SettingsExporter(Universe universe)
			{
				_universe = universe;
			}

            public byte[] ExportSettings(string[] keys, bool includeLicenseKey)
			{
				return _universe.ExportSettings(keys, includeLicenseKey);
			}
		}

		internal byte[] ExportSettings(string[] keys, bool includeLicenseKey)
		{
			var sectionHandlers = new List<ISettingsFileSectionHandler>();

			// Keys without the separator are dropped here. Groups keep the order of their first
			// key, so ["ip-lists#whitelist", "rules#D", "ip-lists#local-blacklist"] yields the
			// ip-lists group with two keys, then rules.
			var keysByGroup = (from k in keys
				select ExtractSettingsGroupsAndKeys(k)
				into t
				where t != null
				select t).GroupBy(t => t.Item1).ToArray();

			foreach (var settingsKeyGroup in keysByGroup)
            {
                var groupKey = settingsKeyGroup.Key;
                var msgeGroup = _exportableSettingsGroupModels.FirstOrDefault(m => m.GroupKey == groupKey);
				// Unknown group or setting keys are skipped silently. A key given twice adds its
				// handler twice.
				if (msgeGroup == null) continue;
				foreach (var settingKeys in settingsKeyGroup)
				{
					var msgeSetting = msgeGroup.Settings.FirstOrDefault(s => s.SettingKey == settingKeys.Item2);
					if (msgeSetting == null) continue;
					sectionHandlers.Add(msgeSetting.Handler);
				}
			}
		    var settingsFile = new SettingsFile(sectionHandlers);
		    // The license number is written only when requested; otherwise null is passed.
		    var element = settingsFile.GetFullFile(RepositoryFactory, includeLicenseKey ? LastKnownLicenseNumber : null);
		    using (var ms = new MemoryStream())
		    {
		        // The writer is disposed before ms.ToArray, which flushes its buffered output;
		        // reading the stream earlier could return a truncated document.
		        using (var xmlWriter = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
		            element.WriteTo(xmlWriter);
		        var data = ms.ToArray();
		        return data;
		    }
		}
		
		public Task ReadyToRunTask
		{
		    get { return _readyToGo; }
		}

        private readonly Task<bool> _readyToGo;
        private readonly MutableCurrentValue<RGeoIPOverrideEntryModel[]> _allGeoIPOverrideEntriesMutableCurrentValue;
        private readonly MutableCurrentValue<IGeographicalCountryLookup> _geographicalLoadedDatabaseMutableCurrentValue;
        /// <summary>
        /// Only LogExceptionFromService pushes into this subject; the constructor's Buffer
        /// subscription drains it.
        /// </summary>
        private readonly Subject<string> _loggingSubject = new Subject<string>();
        private GeographicalDatabaseMaintainer _geoDatabaseMaintainer;
        private GeoIPOverrideEntryMaintainer _geoIPOverrideEntryMaintainer;
        private GeoCountryLookupFromDatabase _geoCountryLookup;
        private GeographicalEfficientDatabaseProviderMaxMind _geoProvider;

	    internal CurrentValue<IGeographicalCountryLookup> CurrentGeographicalLoadedDatabase { get { return _geographicalLoadedDatabaseMutableCurrentValue.CurrentValue; } }

        private void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs eventArgs)
		{
			// Just inform that the whitelist _might_ have changed
			WhitelistChanged(null);
		}

		/// <summary>
		/// The event argument is ignored; the current whitelist bag is read instead. This is why
		/// the network handler can pass null.
		/// </summary>
		private void WhitelistChanged(ServiceEvent[] obj)
		{
            RecordWhitelistChanged(Whitelist.WhitelistBag.Value);
		}

        /// <summary>
        /// Each provider callback writes into one of the constructor's local values. Its key-value
        /// settings are stored under "GeographicalDatabaseProvider_" plus the provider name, and
        /// file names resolve next to the program. The provider is kept so that
        /// GeographicalDatabaseInfo events can resync it.
        /// </summary>
        private void LoadGeographicalDatabaseFromProvider(MutableCurrentValue<IGeographicalEfficientLoadedDatabase> geographicalLoadedDatabaseMutableCurrentValue, MutableCurrentValue<DateTime?> geographicalDatabaseUpdateTime)
        {
            var gp = new GeographicalEfficientDatabaseProviderMaxMind();
            gp.Initialize(db => geographicalLoadedDatabaseMutableCurrentValue.Value = db, dt => geographicalDatabaseUpdateTime.Value = dt,
                new LargeKeyValueStorageProviderKeyValueSettings(_repositoryFactory, "GeographicalDatabaseProvider_" + gp.ProviderName, _serviceEventsPublisher, _serviceEventsSubscriber),
                Utilities.GetFullPathToFileNextToProgram, _canUpdateGeoDatabase.CurrentValue);
            _geoProvider = gp;
        }

		#region Logging

        /// <summary>
		/// Sends log lines as service events
		/// </summary>
        /// <param name="strings">log lines</param>
		private void LogMany(IList<string> strings)
		{
		    // Each buffered batch goes out as a single SendManyEvents call, one LogServiceEvent
		    // per line.
		    _serviceEventsPublisher.SendManyEvents(
				strings.Select(str => new LogServiceEvent(str))
				.Cast<ServiceEvent>()
                .ToArray());
		}

		#endregion

        internal void PostSupport(string origin, SupportResult supportResult)
        {
            _serviceEventsPublisher.SendEvent(new SupportServiceEvent(origin, supportResult));
        }

        internal void PostFatalNoSupport(Tuple<string, SupportResult>[] unconfigured, Tuple<string, SupportResult>[] unavailable)
        {
            _serviceEventsPublisher.SendEvent(new FatalNoSupportServiceEvent(unconfigured, unavailable));
        }

	    internal IFormatBlockCondition BlockConditionFormatter { get; set; }
	    internal IVersionUpdateDetector VersionUpdateDetector { get; set; }
        internal IServerCommunication ServerCommunication { get { return _serverCommunication; } }

        public IFirewallInstructions FirewallInstructions { get { return _firewallInstructions; } }
        public RepositoryFactory RepositoryFactory { get { return _repositoryFactory; } }
        public IWhitelist Whitelist { get { return _whitelist; } }
        public IServiceEventsSubscriber ServiceEventsSubscriber { get { return _serviceEventsSubscriber; } }
        internal GlobalBlacklistUpdater GlobalBlacklistUpdate { get { return _globalBlacklistUpdate; } }
        internal GeoIPKnower GeoIPKnower { get { return this._geoIPKnower; } }
        internal IPardonHandler PardonHandler { get { return _pardonHandler; } }
        internal IEventMailer EventMailer { get { return _eventMailer; } }
	    internal IDetectorArchiver DetectorArchiver { get { return this._detectorArchiver; } }

        private Guid? _lastKnownLicenseNumber;
        public Guid? LastKnownLicenseNumber {
            get { return _lastKnownLicenseNumber;  }
            // The field is set before the file write, so if the write throws, the new value is
            // still kept.
            set
            {
                _lastKnownLicenseNumber = value;
                var envFqdnThisHost = Utilities.GetLocalhostFQDN();
                // Produces "<guid>:<fqdn>" or, for null, an empty string, which is still encrypted
                // and written.
                var licenseNoAndFqdn = !_lastKnownLicenseNumber.HasValue ? "" : _lastKnownLicenseNumber + ":" + envFqdnThisHost;
                var encryptedLicenseNoAndFqdn = CipherUtility.EncryptCID(licenseNoAndFqdn);
                var encryptedLicenseNoAndFqdn2 = HttpUtility.UrlEncode(encryptedLicenseNoAndFqdn);
                // Written on every assignment, even when the value has not changed.
                File.WriteAllText(_cidFilePath, encryptedLicenseNoAndFqdn2, Encoding.ASCII);
            }
        }
        /// <summary>
        /// Blank as nil result, so ready to UrlEncode et cetera
        /// </summary>
        public string LastKnownLicenseKeyAsString { get { return LastKnownLicenseNumber.HasValue ? LastKnownLicenseNumber.Value.ToString() : null; } }

        public GeographicalDatabaseMaintainer GeoDatabaseMaintainer { get { return _geoDatabaseMaintainer; } }
        /// <summary>
        /// Unlike most members this one is settable, so the lookup built in the constructor can be
        /// replaced.
        /// </summary>
        internal GeoCountryLookupFromDatabase GeoCountryLookup { get { return this._geoCountryLookup; } set { this._geoCountryLookup = value; } }

        // Radar log tickers do not proceed into release builds - no need to keep a list with these
        [Conditional("RADAR")]
        public void RecordPhase(string phase, string notes)
        {
        }

        public void RecordBlock(BanInstruction banInstruction)
        {
           // The block is stamped with the UTC time of this call, not the time of the ban itself.
           DateTime now = DateTime.UtcNow;
           var radarTickerModelTuple = new Tuple<RBanInstruction, DateTime>(banInstruction.ToRadarModel(), now);
           ServiceEventsPublisher.SendEvent(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>>("TickerTypeBlock", Tuple.Create(radarTickerModelTuple.Item1, radarTickerModelTuple.Item2)));
        }
        
        public void RecordDetectorObservation(IDetectorObservation observation)
        {
            ServiceEventsPublisher.SendEvent(new TickerServiceEvent<RObservation>("TickerTypeDetectorObservation", observation.ToRObservation()));
        }

        /// <summary>
		/// Record an array of blocks that were already known but not renotified
		/// </summary>
        public void RecordReactorBlocksAtLaunch(Tuple<BanInstruction, DateTime>[] banInstructions)
		{
			// Keeps each instruction's own time instead of stamping now, because these blocks
			// predate launch.
			var radarTickerModelTuples = banInstructions.Select(t => Tuple.Create(t.Item1.ToRadarModel(), t.Item2)).ToArray();
			ServiceEventsPublisher.SendEvent(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>[]>("TickerTypeInitialBanInstructions", radarTickerModelTuples));
		}

        public void RecordBlockRemoval(BanInstruction removedInstruction)
        {
            // Same shape as RecordBlock, but sent as the expiry ticker type.
            DateTime now = DateTime.UtcNow;
            var radarTickerModelTuple = new Tuple<RBanInstruction, DateTime>(removedInstruction.ToRadarModel(), now);
            ServiceEventsPublisher.SendEvent(new TickerServiceEvent<Tuple<RBanInstruction, DateTime>>("TickerTypeBlockExpired", radarTickerModelTuple));
        }
        
        public void RecordPardon(BanPardon pardon)
        {
        }
        
        private void RecordWhitelistChanged(IReadOnlyIPBag whitelistBag)
        {
        }

        public void LogFromService(string x)
        {
            // The lambda, and so the string concatenation, runs only when logging is enabled.
            wLog2.IfLogging(() =>
            {
                wLog2.Log("LogFromService " + x, 0);
            });
        }

        public void LogExceptionFromService(Exception ex, string x)
        {
            // The exception goes both into the batched service-event log and straight to wLog2 at
            // level 5.
            var str = x + " exception: " + ex;
            _loggingSubject.OnNext(str);
            wLog2.Log("LogExceptionFromService " + str, 5);
        }

        public void LicenseBecameAvailable()
        {
            LicenseBecameAvailableOrUpdated();
        }

        private readonly MutableCurrentValue<RemoteStatusRelayLicenseInfo> _remoteStatusLicenseInfoMutableCurrentValue = new MutableCurrentValue<RemoteStatusRelayLicenseInfo>(null);

        internal ICurrentValue<RemoteStatusRelayLicenseInfo> RemoteStatusDirectV1LicenseInfo { get { return _remoteStatusLicenseInfoMutableCurrentValue; } }

        /// <summary>
        /// Does nothing when no license row exists, leaving the previous value. Without a ThisHost
        /// row, LastSeen and token expiry stay null.
        /// </summary>
        internal void LicenseBecameAvailableOrUpdated()
        {
            using (var r = RepositoryFactory())
            {
                var license = r.Licenses.FirstOrDefault();
                if (license != null)
                {
                    foreach (var entry in r.ChangeTracker.Entries<LicensedHost>())
                    {
                        entry.Reload(); // The relay might have updated these values behind SQLite's back, so we cause a reload so we can see the data if we already had it in cache
                    }
                    var thisHost = r.LicensedHosts.FirstOrDefault(h => h.ThisHost); // Skip status and such if we are not ThisHost
                    var lastStatus = license.LastStatus;
                    var lastCheck = license.LastCheck;
                    var licenseExpirationDate = license.LicenseExpirationDate;
                    DateTime? lastSeen = null;
                    DateTime? tokenExpires = null;
                    if (thisHost != null)
                    {
                        lastSeen = thisHost.LastSeen;
                        tokenExpires = thisHost.LicenseTokenCheckoutUntil;
                    }
                    var remoteStatusLicenseInfo = new RemoteStatusRelayLicenseInfo
                    {
                        Status = lastStatus,
                        LastCheckedClientUTC = lastCheck,
                        LastSeenServerUTC = lastSeen,
                        LicenseExpirationDate = licenseExpirationDate,
                        TokenExpiresUTC = tokenExpires
                    };
                    // Assigning pushes the new info to RemoteStatusDirectV1LicenseInfo
                    // subscribers.
                    _remoteStatusLicenseInfoMutableCurrentValue.Value = remoteStatusLicenseInfo;
                }
            }
        }

        public void ReportIncomingObservation(int observationID, IDetectorInfoAdapterGeneric detectorInfoAdapter, Obvilin.ProviderInterface.BaseObservation observation)
        {
            // Converts the provider observation to the radar model and collects the account and
            // extra text before sending.
            var ta = detectorInfoAdapter.ToIDetectorObservation(observation);
            var obs = ta.ToRObservation();
            var accountExtra = detectorInfoAdapter.GetAccessReportFormattedAccount(observation);
            var extra = detectorInfoAdapter.GetAccessReportFormattedExtra(observation);
            // Format placeholders are out of order on purpose of the arguments: {0} IP, {1}
            // timestamp, {2} user name, {3} observation ID.
            if (wLog2.IfSection("observationDetail"))
            {
                wLog2.Log(string.Format("$##3N {0} Observation ID={3} UTC={1} {2}", obs.IPAddress, obs.Timestamp, obs.UserName, observationID));
            }
            // The two log lines around this send let the section's output show how long the send
            // took.
            _serviceEventsPublisher.SendEvent(new LiveObservationServiceEvent(observationID, obs, accountExtra, extra));
            if (wLog2.IfSection("observationDetail"))
            {
                wLog2.Log(string.Format("$##3N done sending {0} Observation ID={3} UTC={1} {2}", obs.IPAddress, obs.Timestamp, obs.UserName, observationID));
            }
        }

        private RemoteStatusHandler _remoteStatusHandler;
        private long _extraTimeInTicks;
        private RelayServerInfo _relayServerInfo;

        private void SendCurrentGeographicalDatabaseInfo(DateTime? time, IGeographicalCountryLookup lookup)
        {
            // A null lookup is reported as "No database" with version "-".
            var dbtype = lookup == null ? "No database" : lookup.ReadableDatabaseType;
            var dbver = lookup == null ? "-" : lookup.ReadableDatabaseVersion;
            _serviceEventsPublisher.SendEvent(new GeographicalDatabaseInfoServiceEvent(dbtype, dbver, time), true);
        }

        /// <summary>
        /// Each call creates and starts a new handler that is given this Universe and the token,
        /// and stores it in _remoteStatusHandler in place of any earlier one.
        /// </summary>
        public void EnlistInRemoteStatusIfEnabled(CancellationToken cancellationToken)
        {
             _remoteStatusHandler = new RemoteStatusHandler(this, cancellationToken);
            _remoteStatusHandler.Start();
        }

	    public void AllowExtraTimeForServiceStop()
	    {
			// Grants 4 seconds, stored as ticks so GetAllowedExtraTime can swap it atomically.
			_extraTimeInTicks = TimeSpan.FromSeconds(4).Ticks;
	    }
		public TimeSpan GetAllowedExtraTime()
		{
			// Reads and resets to zero in one step, so the extra time is handed out once: after
			// AllowExtraTimeForServiceStop, the first call returns 4 seconds and the next returns
			// zero.
			var extraTime = Interlocked.Exchange(ref _extraTimeInTicks, TimeSpan.Zero.Ticks);
			return TimeSpan.FromTicks(extraTime);
	    }
    }
}
