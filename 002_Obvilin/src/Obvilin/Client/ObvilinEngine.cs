/*
 * Starts and runs the protection service. RunAsync checks the local license, starts logging,
 * brings up the firewall blocker and loads detector bundles and blacklist providers into engines.
 * It hands those engines to a Reactor, then starts the repeating report timer and the license
 * checker. The returned task becomes true only after the reactor's first pass completes, false
 * when the license or blocker fails, and faulted when startup or the reactor throws. The
 * detectors, reactor, timer and license checker get one linked cancellation token, so Stop or the
 * caller's token ends them together. Two static subjects carry pardon updates and parameter
 * changes to each observation-based engine, which subscribes in SetEngine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Client.Core;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Constants = Obvilin.Client.Core.Constants;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;
using Requests = Obvilin.BackendTypes.Requests;

namespace Obvilin.Client
{
	/// <summary>
	/// RunAsync sets this engine as universe.BlockConditionFormatter, so block conditions are
	/// formatted through FormatBlockCondition here.
	/// </summary>
	public class ObvilinEngine : IFormatBlockCondition
	{
	    private readonly OnEnd _onEnd;
	    private readonly CancellationToken _cancellationToken;
		private readonly CancellationTokenSource _internalCancellationTokenSource;
		/// <summary>
		/// Links the caller's token with the internal source. Its token is passed to every
		/// component started below, and Stop cancels this linked source directly.
		/// </summary>
		private readonly CancellationTokenSource _combinedCancellationToken;
        /// <summary>
        /// Holds a token only while StartDetectors runs discovery. InitializeDetectorNewBundle is
        /// reached by reflection and reads the token from here instead of from a parameter;
        /// afterwards it is reset to default.
        /// </summary>
        private CancellationToken _detectorStartingCancellationToken;
        /// <summary>
        /// Static, so shared by all engine instances in the process. The reactor's pardon updates
        /// are pushed here, and each observation environment subscribes its engine in SetEngine.
        /// </summary>
        private static readonly Subject<IPAddress[]> _pardonIPAddressesSubject = new Subject<IPAddress[]>();
        private static readonly Subject<Unit> _changedParametersSubject = new Subject<Unit>();
        /// <summary>
        /// The report timer first fires after _sendReportsFirst (25 seconds) and then every 5
        /// minutes.
        /// </summary>
        private static readonly TimeSpan _sendReportsInterval = TimeSpan.FromMinutes(5.0);
		private static readonly TimeSpan _sendReportsFirst = TimeSpan.FromSeconds(25.0);
		/// <summary>
		/// Local date of the last day reports were built. It starts at MinValue, so the first timer
		/// tick builds reports, and later ticks on the same day skip report creation.
		/// </summary>
		private DateTime prevRun = DateTime.MinValue;
		private IProcessor _blocker = null;
		/// <summary>
		/// Detector engines keyed by bundle or provider type. Observation bundles are stored with
		/// the indexer, while blacklist providers use Add, which throws on a type that is already a
		/// key.
		/// </summary>
		private readonly Dictionary<Type, IDetectorEngine> _allNewDetectors = new Dictionary<Type, IDetectorEngine>();
		/// <summary>
		/// Feed for meta detectors. Each non-meta engine republishes its observations here on a
		/// task, and meta detectors receive this subject as an observable.
		/// </summary>
		private Subject<ObservationAndObservationType> _allObservationsForMetaDetectorUseSubject = new Subject<ObservationAndObservationType>();
		private Reactor _reactor;
		private static string nl = Environment.NewLine;

	    public ObvilinEngine(CancellationToken cancellationToken, OnEnd onEnd)
	    {
	        _onEnd = onEnd;
	        _internalCancellationTokenSource = new CancellationTokenSource();
	        _combinedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
	            _internalCancellationTokenSource.Token);
	        _cancellationToken = _combinedCancellationToken.Token;
	    }

	    public delegate void OnEnd();

	    /// <summary>
	    /// Starts the log once, guarded by wLog2.IsStarted. When a universe is given it also
	    /// applies the configured log level, so calling it repeatedly is harmless.
	    /// </summary>
	    public void EnsurewLogStarted(Universe universe = null)
	    {
            if (!wLog2.IsStarted)
				StartwLog2(_cancellationToken);
			if (universe != null)
				ReloadLogLevel(universe);
        }

		/// <summary>
        /// Runs the Obvilin Engine
        /// </summary>
		/// returns completes when startup is successful, or its task status has become erroneous/cancelled
        public Task<bool> RunAsync(Universe universe)
		{
		    // Must be set before detector discovery, because InitializeDetectorNewBundle and the
		    // environments read this field rather than a parameter.
		    _universe = universe;
            universe.BlockConditionFormatter = this;
		    universe.PardonHandler.SetUniverse(universe,_cancellationToken);
		    universe.LogFromService("Starting service...");

            // Completed by whichever path finishes first. All paths use the TrySet calls, so a
            // later attempt cannot overwrite an earlier true, false or exception.
            TaskCompletionSource<bool> returnCompletionSource=new TaskCompletionSource<bool>();
		    
            // Startup work runs on a pool task, so the caller gets the pending task back at once.
            Task.Factory.StartNew(() =>
            {
				Tuple<bool, string> licenseStatus = EnsureLocalLicenseVerified(universe);
				// A failed license check ends startup with false before any blocker or detector is
				// created. The message in Item2 is not used here.
				if (!licenseStatus.Item1)
				{
				    returnCompletionSource.TrySetResult(false);
					return;
				}
				// license good now
				universe.LicenseBecameAvailable();	// update the console GUI if it's running

				// monitor change of log level
				universe.ServiceEventsSubscriber.SubscribeToEvent(
					events =>
					{	// something has happened to possibly change the configured loglevel. Make sure it's right.
						ReloadLogLevel(universe);
					}, "DatabaseChangeLogLevel", "DatabaseChangeTotal");

                var token = _cancellationToken;

                // Remote status enlistment gets the linked token, so it stops together with the
                // engine.
                universe.EnlistInRemoteStatusIfEnabled(token);

                var fromName = "Obvilin on " + Environment.UserDomainName + @"\" + Environment.MachineName + " started";
                var fromMessage = fromName + Environment.NewLine + "Obvilin Version: " + Assembly.GetExecutingAssembly().GetName().Version;
                universe.EventMailer.MailOnEvent(fromName, fromMessage, MailSenderType.StartStop);
                WriteToEventLog.Write(fromName + Environment.NewLine + fromMessage, EventLogEntryType.Information,
                    Constants.OBVILIN_START_EID);

                // The blocker must exist before detectors and the reactor start, because the
                // continuation below calls _blocker.Shutdown, which lets block mails start.
                bool success = StartBlocker(universe,_cancellationToken);
                if (!success)
                {
                    returnCompletionSource.TrySetResult(false);
                    return;
                }
                    
                universe.LogFromService("Starting detectors...");
                // StartDetectors creates _reactor, which the code below depends on. It therefore
                // has to run after StartBlocker succeeds and before the reactor loop.
                StartDetectors(universe,_cancellationToken);

                universe.LogFromService("Starting repeating report sender...");
                // This creates the serialized queue that SendReports uses. The
                // ForceReportTimerSender handler that also calls SendReports is only subscribed
                // after the reactor's first pass, which is later than this point.
                StartRepeatingReportSender(universe,_cancellationToken);

                universe.LogFromService("Starting license validity verifier...");
                StartLicenseValidityVerifier(universe,_cancellationToken);

                

                // Runs a single reactor pass. The engine counts as started only when this task
                // runs to completion.
                Task reactorRunTask = _reactor.RunLoopOnceToStartEngineAsync();
                reactorRunTask.ContinueWith(t =>
                {
                    // Records the bans that are active after the first pass, then shuts the
                    // blocker down as described above.
                    universe.RecordReactorBlocksAtLaunch(universe.FirewallInstructions.BanInstructionsWithLastUpdate);
                    _blocker.Shutdown();

                    universe.LogFromService("Considered started...");
                    universe.ServiceEventsPublisher.SendEvent(new StartedServiceEvent(), false);
                    universe.ServiceEventsSubscriber.SubscribeToEvent(ForceReportTimerSenderServiceEventHandler,
                        "ForceReportTimerSender");
                    WriteToEventLog.Write("Obvilin started", EventLogEntryType.Information, 0);
                    returnCompletionSource.TrySetResult(true);
                },TaskContinuationOptions.OnlyOnRanToCompletion);

                // A faulted first pass is passed on to the caller as the returned task's inner
                // exceptions.
                reactorRunTask.ContinueWith(t =>
                {
                    if (t.Exception != null)
                        returnCompletionSource.TrySetException(t.Exception.InnerExceptions);
                    else
                        returnCompletionSource.TrySetResult(false);
                },TaskContinuationOptions.OnlyOnFaulted);

                // Keeps the startup task alive until the first pass ends. If the pass faults, Wait
                // throws and the outer faulted continuation also runs. Whichever TrySet call runs
                // first decides the result.
                reactorRunTask.Wait();

            }).ContinueWith(t => returnCompletionSource.TrySetException(t.Exception.Flatten().InnerExceptions),
                TaskContinuationOptions.OnlyOnFaulted);
		    return returnCompletionSource.Task;
		}

        /// <summary>
        /// Starts logging and applies the log level first, so the license check's own logging is
        /// captured. It returns whether running is allowed, together with a message.
        /// </summary>
        public Tuple<bool, string> EnsureLocalLicenseVerified(Universe universe)
		{
            EnsurewLogStarted(universe);
            Tuple<bool, string> licenseStatus = VerifyLocalLicenseIntegrity(universe);
			return licenseStatus;
		}

		/// <summary>
		/// Handles the ForceReportTimerSender service event. The run is marked as forced, so errors
		/// go through universe.LogFromService instead of only to wLog2.
		/// </summary>
		private void ForceReportTimerSenderServiceEventHandler(ServiceEvent[] obj)
		{
			bool forcedFromUI = true;
			SendReports(_universe, forcedFromUI);
		}

		/// <summary>
		/// Reads the settings from the repository each time, so each log-level database change
		/// event picks up the current value.
		/// </summary>
		private static void ReloadLogLevel(Universe universe)
		{
			Settings settings = new Settings(universe.RepositoryFactory);
			settings.EnableLicenseLoggingIfEnabled();
			wLog2.Threshold = settings.LogLevel;
			wLog2.SetSpecialLogSections(settings.ItemsInStringSet(SettingsStringSet.SpecialLogSections));

		}

		private Timer _reporterSenderTimer;
		private void StartRepeatingReportSender(Universe universe,CancellationToken cancellationToken)
		{
			// The universe is passed as the timer state, so the callback receives it directly.
			_reporterSenderTimer = new Timer(ReportSendingTimerCallback, universe, _sendReportsFirst, _sendReportsInterval);
		    _reporterSerializedTaskQueue = new SerializedTaskQueue();
			// On cancellation the timer is first stopped with -1 (Timeout.Infinite) for both times
			// and then disposed.
			cancellationToken.Register(() =>
			{
				_reporterSenderTimer.Change(-1, -1);
		        _reporterSenderTimer.Dispose();
			});
		}
        private SerializedTaskQueue _reporterSerializedTaskQueue;
        /// <summary>
        /// Runs on a timer thread. After handing off the report run, it gives each engine that
        /// implements IDetectorPeriodicalCleanup a cleanup pass on every tick, logging before and
        /// after each one.
        /// </summary>
        private void ReportSendingTimerCallback(object state)
        {
            Universe u = state as Universe;
            bool forcedFromUI = false;
            SendReports(u,forcedFromUI);

            foreach (IDetectorEngine detectorEngine in _allNewDetectors.Values)
            {
                IDetectorPeriodicalCleanup p = detectorEngine as IDetectorPeriodicalCleanup;
                if (p != null)
                {
                    wLog2.Log("Performing periodical cleanup for "+detectorEngine.BlockConditionProviderName,0);
                    p.PerformPeriodicalCleanup();
                    wLog2.Log("Done performing periodical cleanup for "+detectorEngine.BlockConditionProviderName,0);
                }
            }
        }

        private Universe _universe;

        private void SendReports(Universe universe, bool forcedFromUI)
		{
            // The queued job starts an inner task and waits on it with an infinite timeout. That
            // task uses CancellationToken.None, so cancellation does not stop a run already in
            // progress.
            _reporterSerializedTaskQueue.RunLongRunning("Sending reports", () =>{
                
			Task.Factory.StartNew(() =>
			{
				GlobalBlacklistRepository globalBlacklistRepository = new GlobalBlacklistRepository(universe.RepositoryFactory);
				Settings setting = new Settings(universe.RepositoryFactory);
				// check if global blacklist needs to be updated, and update it if so

				bool globalUpdateAttemptAgainstMSRBL = globalBlacklistRepository.UpdateEnabled(setting.UseGlobalBlackListDays);

				if (globalUpdateAttemptAgainstMSRBL)
				{
					BlacklistRecommendationsChangedServiceEvent e = new BlacklistRecommendationsChangedServiceEvent("LocalBlacklist");
					universe.ServiceEventsPublisher.SendEvent(e, false);
				}

				var knownGeoIpRepository = new KnownGeoIPRepository(universe.RepositoryFactory);
				// Geo-IP entries older than six months before today are removed on every run, not
				// only once per day.
				knownGeoIpRepository.CleanOutOldEntries(DateTime.Today.AddMonths(-6));
				try
				{
					DateTime a = DateTime.Today;
					// Reports are built at most once per local calendar day in this process.
					// prevRun is set before the reports are created, so a run that throws is not
					// repeated until the next day.
					if (prevRun != a)
					{
						wLog2.Log("SendReports running");
						prevRun = a;
						ReportManager manager = new ReportManager();
					    wLog2.Log("about to create DailyReport");
						ReportManager.Report dailyReport = manager.CreateDailyReport(universe, null,null);
						wLog2.Log(string.Format("dailyReport is null? {0} mail {1}",dailyReport==null,dailyReport==null?"nope":dailyReport.MailMessage==null?"<no mail>":dailyReport.MailMessage.Subject));
						ReportManager.Report weeklyReport = manager.CreateWeeklyReport(universe, null,null);
                        wLog2.Log(string.Format("weeklyReport is null? {0} mail {1}", weeklyReport == null, weeklyReport == null ? "nope" : weeklyReport.MailMessage == null ? "<no mail>" : weeklyReport.MailMessage.Subject));
						
						// When neither report is produced, the method returns without touching the
						// last-sent settings.
						if (dailyReport == null && weeklyReport == null)
							return;
						if (dailyReport != null)
						{
							if (dailyReport.MailMessage != null)
							{
								SendReport(universe, dailyReport, MailSenderType.DailyReport);
							}
							// The last-sent time is stored even when the report had no mail
							// message, so that period counts as handled.
							setting.SendDailyReportLast = dailyReport.LatestDateTime;
						}
						if (weeklyReport != null)
						{
							if (weeklyReport.MailMessage != null)
							{
								SendReport(universe, weeklyReport, MailSenderType.WeeklyReport);
							}
							setting.SendWeeklyReportLast = weeklyReport.LatestDateTime;
						}
					}
				}
				catch (Exception e)
				{
					string message = string.Format("Error sending reports: {0}", e);
					// A forced run reports errors through the service log; a timer run writes them
					// only to wLog2 at ERROR level.
					if (forcedFromUI)
					{
						universe.LogFromService(message);
					}
					else
					{
						wLog2.Log(message, wLog2.ERROR);
					}
				}
			},CancellationToken.None,TaskCreationOptions.None,TaskScheduler.Default).Wait(-1);});
		}
        
		private void SendReport(Universe universe, ReportManager.Report report, MailSenderType mailSenderType)
		{
			Attachment csvA = report.CSVReportAsAttachment;
			// EventMailer receives null, not an empty array, when the report has no CSV
			// attachment.
			Attachment[] cvsAttachments = csvA == null ? null : new Attachment[] { csvA };
			wLog2.Log(string.Format("Mail {0} {1} to {2}",mailSenderType,report==null?"null report":report.MailMessage==null?"null mail message":report.MailMessage.Subject,report==null?"":report.MailMessage==null?"":report.MailMessage.To+""), wLog2.ERROR);
			// Both callers check report.MailMessage before calling, so Subject and Body can be
			// read here.
			universe.EventMailer.MailOnEvent(report.MailMessage.Subject, report.MailMessage.Body, mailSenderType, cvsAttachments);
		}

		private bool StartBlocker(Universe universe,CancellationToken cancellationToken)
		{
		    // The manager is kept in _blocker so that RunAsync can shut it down after the
		    // reactor's first pass. The result of TryProcess decides whether startup continues.
		    _blocker = new FirewallBlockManager();
			return _blocker.TryProcess(universe,cancellationToken);
		}

		#region You don't want to mind this region
		/// <summary>
		/// StartDetectors passes this MethodInfo and this instance to
		/// DetectorBundleDiscovery.Discover, which is how the method gets called. It reads
		/// _universe and _detectorStartingCancellationToken instead of taking them as arguments.
		/// </summary>
		[ObfuscationAttribute(Feature = "renaming", ApplyToMembers = true)]
		[UsedImplicitly]
		// if this gets renamed then detector discovery will break
		private void InitializeDetectorNewBundle<TRule, TObservation>(IDetector<TRule, TObservation> detectorBundle)
			where TRule : BaseRule, new()
			where TObservation : BaseObservation, new()
		{
			ProviderAvailabilityResult available = detectorBundle.CanRunInEnvironment;
			if (available.Available)
			{
				DetectorInfoAdapter<TRule, TObservation> adapter = DetectorInfoAdapter<TRule, TObservation>.Get(detectorBundle);
				// The environment captures the discovery-time token. StartDetectors resets that
				// field once discovery ends, so the environment has to be built during this call.
				EngineObservationEnvironment<TObservation> environment =
					new EngineObservationEnvironment<TObservation>(_universe,
						DetectorTypes.GetObservationType(detectorBundle), detectorBundle.DetectorType,
						_detectorStartingCancellationToken, adapter.RuleCriteriaFields, adapter.ObservationFields);

				string observationType = adapter.ObservationType;
			    // A meta detector consumes the shared observation subject together with the loaded
			    // geographical database. Every other detector gets a behavior that republishes
			    // each observation bo to that subject on a new task, tagged with this detector's
			    // observation type.
			    ObservationDetectorEngineBase<TRule, TObservation> engine =
			        new ObservationDetectorEngineBase<TRule, TObservation>(
			            detectorBundle, environment,
			            _universe,
			            adapter.IsMetaDetector
			                ? new MetaDetectorBehavior(_allObservationsForMetaDetectorUseSubject.AsObservable(),
			                    _universe.CurrentGeographicalLoadedDatabase)
			                : new MetaDetectorBehavior(bo => Task.Factory.StartNew(() =>
			                {
			                    _allObservationsForMetaDetectorUseSubject.OnNext(
			                        new ObservationAndObservationType(bo, observationType));
			                })));
			    
				// SetEngine wires the pardon, parameter and service-event subscriptions. It runs
				// after the engine is created and before Start.
				environment.SetEngine(engine);
				// The bundle is given the folder of its own assembly, which can differ from this
				// engine's folder.
				string directoryName = Path.GetDirectoryName(detectorBundle.GetType().Assembly.Location);
				detectorBundle.UseLocation(directoryName);
				// The indexer means a second bundle of the same type replaces the earlier entry
				// instead of throwing.
				_allNewDetectors[detectorBundle.GetType()] = engine;
				_universe.LogFromService(string.Format("Starting new detector {0} of type {1}...", detectorBundle.DetectorType, detectorBundle.GetType()));
				// Start returns the listener that the bundle then feeds its observations into.
				IDetectorObservationListener<TObservation> observer = engine.Start();
				detectorBundle.StartObserver(observer);
			}
			else
			{
				// An unavailable detector is reported both as a ProviderLogServiceEvent to
				// listeners and to the log at ERROR level.
				Action<string> logger = str =>
				{
					_universe.ServiceEventsPublisher.SendEvent(new ProviderLogServiceEvent(null, str, true), false);
					wLog2.Log(str, wLog2.ERROR);
				};
				string extra = available.UnavailableBecause;
				// For example, an empty reason gives "The detector X is not available.", while "no
				// access" gives "... is not available because no access".
				if (string.IsNullOrWhiteSpace(extra))
				{
					extra = ".";
				}
				else
				{
					extra = " because " + extra;
				}
				logger(string.Format("The detector {0} is not available{1}", detectorBundle.FriendlyDetectorName, extra));
				foreach (Obvilin.ProviderInterface.DiagnosticMessage diagnosticMessage in available.DiagnosticMessages)
				{
					logger(" - " + diagnosticMessage.Warning);
					// A suggested-fix line is printed only when the diagnostic carries a non-blank
					// fix.
					if (!string.IsNullOrWhiteSpace(diagnosticMessage.Fix))
					{
						logger("   Suggested fix: " + diagnosticMessage.Fix);
					}
				}
			}
		}
		#endregion

	    private void StartDetectors(Universe universe,CancellationToken cancellationToken)
		{
			_detectorStartingCancellationToken = cancellationToken;
			// The method is a private instance method, so both NonPublic and Instance flags are
			// needed to find it.
			MethodInfo method = GetType().GetMethod("InitializeDetectorNewBundle", BindingFlags.NonPublic | BindingFlags.Instance);
			bool isService = true;
			// A null result means discovery reported no issues. A non-null array is logged one
			// error per issue.
			string[] issues = DetectorBundleDiscovery.Discover(method, this, isService);

			Action<string, bool> log = (str, isError) =>
			{
				_universe.ServiceEventsPublisher.SendEvent(new ProviderLogServiceEvent(null, str, isError), false);
				wLog2.Log(str, isError ? wLog2.ERROR : wLog2.DEBUG);
			};
			if (issues != null)
			{
				log("One or more detectors could not be loaded due to errors:", true);
				foreach (string issue in issues)
				{
					log(" - " + issue, true);
				}
			}
			else
			{
				log("There were no detector loading errors.", false);
			}
			// Cleared so that the discovery token does not leak into environments created later.
			_detectorStartingCancellationToken = default(CancellationToken);

			var currentAssembly = new [] { GetType().Assembly };
            Type blacklistDetectorInterface =typeof(IBlacklistBlockProvider);
            // Blacklist providers are searched for only in this engine's own assembly. They must
            // be concrete classes marked with DetectorAttribute and assignable to
            // IBlacklistBlockProvider, and each is created through its parameterless constructor.
            var blacklistProviders =
                currentAssembly.SelectMany(a => a.GetTypes())
                    .Where(type => type.IsClass && type.IsAbstract == false && type.GetCustomAttributes(typeof(DetectorAttribute),false).Any())
                    .Where(type => blacklistDetectorInterface.IsAssignableFrom(type))
                    .Select(type => new {type,instance = (IBlacklistBlockProvider) Activator.CreateInstance(type)})
                    .Distinct().ToArray();

            foreach (var b in blacklistProviders)
            {
                var blacklistProvider = b.instance;
                // A provider that needs the universe receives it before its environment and engine
                // are created.
                IUniverseActivated before = blacklistProvider as IUniverseActivated;
                if (before != null)
                    before.SetUniverse(_universe);

                // Blacklist environments get the full linked token, not the discovery token.
                EngineBlacklistEnvironment environment = new EngineBlacklistEnvironment(_universe, blacklistProvider.ProviderName, _cancellationToken);
                BlacklistDetector engine = new BlacklistDetector(blacklistProvider, environment);
                engine.Start();
                // Add throws if this type is already a key in the dictionary.
                _allNewDetectors.Add(b.type, engine);
            }
			// Every engine registered above, observation and blacklist alike, is added to the
			// reactor before SetupDone.
			Reactor reactor = new Reactor(universe,_cancellationToken);
			// Pardon updates from the reactor are forwarded to the static subject that each
			// observation environment subscribed to.
			reactor.PardonUpdateSubject.AsObservable().Subscribe(ip => _pardonIPAddressesSubject.OnNext(ip));
            
				foreach (IDetectorEngine f in _allNewDetectors.Values)
				{
					reactor.AddDetector(f);
				}
			
			reactor.SetupDone();
			_reactor = reactor;
			// Subscribed only after _reactor is assigned, so the handler always has a reactor to
			// call.
			NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
		}

        private void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs eventArgs)
        {
            _reactor.NetworkChange();
        }

        /// <summary>
        /// Cancels the linked source, which stops everything started with _cancellationToken, then
        /// runs the end callback given to the constructor.
        /// </summary>
        internal void Stop()
        {
            _combinedCancellationToken.Cancel();
            _onEnd();
        }

        private void StartLicenseValidityVerifier(Universe universe,CancellationToken cancellationToken)
		{
			ObvilinLicense.SetUpRepeatedCheck(universe,cancellationToken);
		}

		/// <summary>
		/// Writes a separator banner, the entry assembly version, the mode and the start time in
		/// both UTC and local time, all at ERROR level.
		/// </summary>
		internal static void LogStartup(bool isService)
		{
			wLog2.Log("================================================",wLog2.ERROR);
			wLog2.Log("================================================", wLog2.ERROR);
			wLog2.Log("================================================", wLog2.ERROR);
			wLog2.Log(
				"Started Obvilin v" + Assembly.GetEntryAssembly().GetName().Version + " " + (isService ? "service" : "client") + " at " 
				+ DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC, " 
				+ DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " local time"
				, wLog2.ERROR);

			DateTime expiryDate = Program.ExpirationDateTime;
			// DateTime.MaxValue marks a build without expiry; any other value is logged as the
			// expiry date.
			if (expiryDate != DateTime.MaxValue)
			{
				wLog2.Log("This is a prerelease version of Obvilin that will expire on " + expiryDate.ToString("yyyy-MM-dd"), wLog2.ERROR);
			}
		}


		private void StartwLog2(CancellationToken cancellationToken)
		{
			// Logs go to a "log" folder next to the executing assembly. The request library's
			// Important messages map to IMPORTANT, and all others map to DEBUG.
			string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string logDir=Path.Combine(currentDir,"log");
			wLog2.StartwLog(cancellationToken,logDir,"");
			LogStartup(true);
			if (Constants.IsInWindowsServer2003Mode)
			{
				Requests.SetLogger((str, logtype) =>
				{
					int level = logtype == Requests.LogType.Important ? wLog2.IMPORTANT : wLog2.DEBUG;
					wLog2.Log("request " + logtype + " log: " + str, level);
				});
			}
			else
			{
				Requests.SetLogger((str, logtype) =>
				{
					int level = logtype == Requests.LogType.Important ? wLog2.IMPORTANT : wLog2.DEBUG;
					wLog2.Log("request " + logtype + " log: " + str, level);
				});
			}
		}

		private Tuple<bool, string> VerifyLocalLicenseIntegrity(Universe universe)
		{
			// The hash migration runs before OKToRun, so the check sees the migrated local hash.
			ObvilinLicense license = new ObvilinLicense(universe);

			#region Update license hash to a newer fingerprint generation
			// see if we know this license, then migrate its local hash to the newest generation of computer fingerprints if we do.
			license.MigrateLocalLicenseToNewestHashGenerationIfNecessary(_universe.RepositoryFactory());
			#endregion

			return license.OKToRun();
		}

        /// <summary>
        /// This asks all detector engines to reconsider what is in observation store because parameters have been changed, so blocks may turn on or off or change names
        /// </summary>
        public void Reevaluate()
        {
            // Runs in the background. Each observation-based engine is asked to reconsider
            // directly, and then the static subject notifies every engine subscribed in SetEngine.
            Task.Factory.StartNew(() =>
            {
                foreach (var detectorEngine in _allNewDetectors.Values.OfType<IDetectorEngineObservationBasedGeneric>())
                {
                    detectorEngine.ReconsiderAfterChangedParameters();
                }
                _changedParametersSubject.OnNext(Unit.Default);
            });
        }

        public FormattedCondition FormatBlockCondition(BlockCondition condition, bool replaceTabs=false)
        {
            // The condition is converted to the radar model and formatted on a best-effort basis;
            // replaceTabs is passed through unchanged.
            return ConditionFormattingKnowingDetectors.BestEffortFormatCondition(condition.ToRadarModel(), replaceTabs);
        }

        /// <summary>
        /// Per-detector environment backed by a non-specific rule repository and an
        /// ObservationStore located in this assembly's folder. It is created during discovery with
        /// that phase's token.
        /// </summary>
        private class EngineObservationEnvironment<TObservation> :  IDetectorEngineEnvironment where TObservation : BaseObservation
        {
            private readonly Universe _universe;
            private readonly string _observationType;
            private readonly string _detectorType;
            private readonly CancellationToken _cancellationToken;
            private readonly IRuleRepository _ruleRepository;
            private readonly ObservationStore _observationStore;
            private readonly TimeSpan _observationDurationForConsiderationCacheMatching = ObservationDuration.ObservationDurationForConsiderationCacheMatching;

            public EngineObservationEnvironment(Universe universe,string observationType, string detectorType, CancellationToken cancellationToken, IEnumerable<DetectorExtraFieldInfo> ruleCriteriaFields, DetectorExtraFieldInfo[] observationFields)
            {
                _universe = universe;
                _observationType = observationType;
                _detectorType = detectorType;
                _cancellationToken = cancellationToken;
                _ruleRepository = new DetectorRuleRepositoryFactory(universe.RepositoryFactory).GetNonSpecificRepository(detectorType,observationType,ruleCriteriaFields);
                string currentAssemblyDirectory = Path.GetDirectoryName(GetType().Assembly.Location);
                _observationStore = new ObservationStore(detectorType,observationType,observationFields.ToArray(),currentAssemblyDirectory);
            }
            
            public Tuple<Guid, IDetectorRule>[] AllEnabledRulesInPriorityOrder
            {
                get
                {
                    // Keeps only enabled rules, sorted by ascending Priority, and builds a new
                    // array on each read.
                    return _ruleRepository.GetAllRules().Where(t => t.Item2.IsEnabled).OrderBy(t => t.Item2.Priority).ToArray();
                }
            }


            public DateTime GetPardonResetDateTimeUTCForIPAddress(IPAddress address)
            {
                return _universe.PardonHandler.GetPardonResetDateForIPAddress(address);
            }
            
            public CancellationToken CancellationToken { get { return _cancellationToken; } }

            public void ArchiveObservations(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> idListener)
            {
                _observationStore.InsertObservation(observations, idListener);
            }

            public IDetectorObservation[] GetSpecificObservations(MatchingStore.ObservationInfoYearMonthModel yearMonthModel, int[] observationIDs)
            {
                return _observationStore.GetSpecificObservations(yearMonthModel.Year, yearMonthModel.Month, observationIDs);
            }

            public IEnumerable<ObservationStore.IDetectorObservationAndID> EnumerateExistingObservationsOrderedLateToEarly()
            {
                DateTime end = DateTime.UtcNow.AddHours(1); // clock drift
                // The window runs from now minus the consideration duration up to one hour ahead.
                // For example, with a 24-hour duration at 12:00 UTC it covers 12:00 the day before
                // through 13:00 today.
                return _observationStore.QueryStreamObservationsOrderedLateToEarly(DateTime.UtcNow - _observationDurationForConsiderationCacheMatching, end);
            }

            /// <summary>
            /// Left empty for observation detectors; only the blacklist environment publishes this
            /// change.
            /// </summary>
            public void FireBlacklistDetectorChange()
            {
            }

            public void Log(string x)
            {
                _universe.LogFromService(x);
            }

            public void LogException(Exception ex, string extra)
            {
                _universe.LogExceptionFromService(ex, extra);
            }

            public void RecordPhase(string phase, string notes)
            {
                
            }

            public void RecordBlock(BanInstruction banInstruction)
            {
            }

            public void RecordDetectorObservation(IDetectorObservation observation)
            {
            
            }

            

            public void RecordReactorBlocksAtLaunch(Tuple<BanInstruction,DateTime>[] banInstructions)
            {
            }

            public void RecordBlockRemoval(BanInstruction removedInstruction)
            {
            }

            public void RecordPardon(BanPardon pardon)
            {
                // Pardons are recorded on the universe, as in the blacklist environment.
                _universe.RecordPardon(pardon);
            }

            public void SetEngine(IDetectorEngine detectorEngine)
            {
                // Only observation-based engines are wired; any other engine passed here is
                // ignored.
                IDetectorEngineObservationBasedGeneric obsEngine = detectorEngine as IDetectorEngineObservationBasedGeneric;
                if (obsEngine != null)
                {
                    _pardonIPAddressesSubject.AsObservable().Subscribe(ip => obsEngine.ReconsiderAfterPardons(ip));
                    _changedParametersSubject.Subscribe(ip => obsEngine.ReconsiderAfterChangedParameters());
                    // Only the Winlogon observation type receives the RDP special-detector
                    // settings.
                    bool isWinlogonDetector = typeof (TObservation) == typeof (Obvilin.ClientCommon.Core.WinlogonDetectorObservation);
                    // A single subscription covers several event names. A rule change for this
                    // detector triggers RulesChanged, and the switch acts only on the whitelist,
                    // reporting-token and RDP-settings changes. Other subscribed names reach no
                    // case.
                    _universe.ServiceEventsSubscriber.SubscribeToEvent(s =>
                    {
                        if (DetectorRulesChangedServiceEvent.IsChangeOfThisDetector(_detectorType,s))
                        {
                            obsEngine.RulesChanged();
                        }
                        foreach (ServiceEvent serviceEvent in s)
                        {
                            switch (serviceEvent.ServiceEventType)
                            {
                                case "DatabaseChangeWhitelist":
                                    obsEngine.ReconsiderAfterChangedParameters();
                                    break;
                                case "DatabaseChangeDetectorReportingToken":
                                    // Settings are read again on each event, so the newest
                                    // reporting token is used.
                                    Settings settings = new Settings(_universe.RepositoryFactory);
                                    obsEngine.UpdateReportingToken(settings.DetectorReportingToken);
                                    break;
                                case "DatabaseChangeRDPSpecialDetector2008Settings":
                                    if (isWinlogonDetector)
                                    {
                                        Settings s2 = new Settings(_universe.RepositoryFactory);
                                        obsEngine.AdjustRDPSpecialDetector2008Settings(s2.EnableTrafficBasedRDPDetection, s2.RDPPort);
                                    }
                                    break;
                            }
                        }
                    }, "DetectorRulesChanged", "DatabaseChangeWhitelist", "DatabaseChangeTotal", "DatabaseChangePardon", "DatabaseChangeDetectorReportingToken", "DatabaseChangeResetFailCountOnSuccessfulLogin", "DatabaseChangeRDPSpecialDetector2008Settings");
                    // Applies the current settings immediately, because the subscription above
                    // only reacts to later changes.
                    Settings se = new Settings(_universe.RepositoryFactory);
                    obsEngine.UpdateReportingToken(se.DetectorReportingToken);
                    if (isWinlogonDetector)
                    {
                        obsEngine.AdjustRDPSpecialDetector2008Settings(se.EnableTrafficBasedRDPDetection, se.RDPPort);
                    }
                }
            }
        }

        /// <summary>
        /// Environment for blacklist providers. It has no rules and no stored observations, and it
        /// returns a fixed pardon reset date. Its active hooks are logging, recording pardons and
        /// publishing a recommendations-changed event.
        /// </summary>
        private class EngineBlacklistEnvironment : IDetectorEngineEnvironment
		{
			private readonly Universe _universe;
			private readonly string _detectorType;
            
			private CancellationToken _cancellationToken;
			private int _inserts = 0;

			public EngineBlacklistEnvironment(Universe universe, string detectorType, CancellationToken cancellationToken)
			{
				_universe = universe;
				_detectorType = detectorType;
				_cancellationToken = cancellationToken;
			}

			public Tuple<Guid, IDetectorRule>[] AllEnabledRulesInPriorityOrder
			{
				get
				{
					// Returns null rather than an array, because this environment holds no rules.
					return null;
				}
			}


			public DateTime GetPardonResetDateTimeUTCForIPAddress(IPAddress address)
			{
				// Every address gets the same BlacklistDistantDate, whatever address is asked
				// about.
				return BlacklistConstants.BlacklistDistantDate;
			}

			public CancellationToken CancellationToken { get { return _cancellationToken; } }

            public void ArchiveObservations(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> idListener)
			{
			}

			public IDetectorObservation[] GetExistingObservations()
			{
			    return null;
			}

			public IDetectorObservation[] GetSpecificObservations(MatchingStore.ObservationInfoYearMonthModel yearMonthModel, int[] observationIDs)
			{
                return null;
            }

            public IEnumerable<ObservationStore.IDetectorObservationAndID> EnumerateExistingObservationsOrderedLateToEarly()
            {
                return null;
            }

            public void FireBlacklistDetectorChange()
			{
			    // The event carries the provider name this environment was built with, so
			    // listeners can tell which provider changed.
			    _universe.ServiceEventsPublisher.SendEvent(new BlacklistRecommendationsChangedServiceEvent(_detectorType), false);
			}

			public void Log(string x)
			{
				_universe.LogFromService(x);
			}

			public void LogException(Exception ex, string extra)
			{
				_universe.LogExceptionFromService(ex, extra);
			}

			public void RecordPhase(string phase, string notes)
			{

			}

			public void RecordBlock(BanInstruction banInstruction)
			{
			}

			public void RecordDetectorObservation(IDetectorObservation observation)
			{

			}


			public void RecordReactorBlocksAtLaunch(Tuple<BanInstruction, DateTime>[] banInstructions)
			{
			}

			public void RecordBlockRemoval(BanInstruction removedInstruction)
			{
			}

			public void RecordPardon(BanPardon pardon)
			{
				// Pardons are recorded on the universe, as in the observation environment.
				_universe.RecordPardon(pardon);
			}
		}
	}
}
