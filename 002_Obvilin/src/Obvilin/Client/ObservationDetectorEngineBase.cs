/*
 * Runs one detector's observation pipeline and turns rule matches into ban instructions.
 * Observations arrive through the nested listener, are validated and filtered, then buffered by a
 * synchronized Rx subject into batches that run in turn on an event-loop scheduler. Each batch is
 * archived through the engine environment and written into the MatchingStore cache per rule. Its
 * addresses are then re-evaluated against each rule's occurrence window to update triggered rules,
 * which are replayed into the cached ban bag that GetInstructions returns. Start must run first,
 * since it primes the cache and creates the subject. Pardons, expired bans, rule changes and
 * cleanup share that scheduler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Obvilin.Client.Core;
using static Obvilin.Client.Core.ObservationStore;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using RadarModels = Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.Client
{
	/// <summary>
	/// Generic engine for one detector. TRule and TObservation are the detector's rule and
	/// observation types. The detector object passed to the constructor supplies the matching,
	/// duplicate and ignore decisions. Cache and ban state is kept mainly in the MatchingStore and
	/// in the two ban bags declared below.
	/// </summary>
	internal class ObservationDetectorEngineBase<TRule, TObservation> : IDetectorEngineObservationBased<TObservation>, IDetectorEngineObservationBasedGeneric, IDetectorEngine, IDetectorPeriodicalCleanup
		where TRule : BaseRule, new()
		where TObservation : BaseObservation, new()
	{
		private const bool _useCache = true;
		private const bool _useCacheInsteadOfRegular = true;
		private const bool _useCacheInsteadOfRegularNoRegularLoading = true;
		private const int _cacheChunkIPAddressesBy = 250;

		private void RecordObservationFromListener(TObservation observation)
		{
			// Once the engine environment is cancelled, late observations from the provider are
			// discarded instead of being queued.
			if (_engineEnvironment.CancellationToken.IsCancellationRequested)
			{
				return;
			}

			// IPv6 observations are logged and dropped here, after the listener has already
			// accepted them as valid, so they are never archived or matched.
			if (observation.IPAddress != null && observation.IPAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
			{
				_engineEnvironment.Log("IPv6 observation quietly dropped until IPv6 support is active.");
				return;
			}

			// HandleObservation applies the remaining filters and enqueues the observation for
			// batched processing.
			HandleObservation(observation);
		}

		private class DetectorEngineObservationListener : IDetectorObservationListener<TObservation>, IProviderLog
		{
			/// <summary>
			/// The listener is the object Start hands to the provider. It validates each incoming
			/// observation and forwards it to the enclosing engine, and its Log method reports
			/// provider messages.
			/// </summary>
			private readonly ObservationDetectorEngineBase<TRule, TObservation> _outer;
			private readonly CancellationToken _cancellationToken;
			private readonly Universe _universe;
			private readonly MetaDetectorBehavior _metaDetectorBehavior;

			/// <summary>
			/// Holds the token last set through UpdateReportingToken. It starts as null, so until a
			/// token is set, any non-null token passed to the two-argument RecordObservation is
			/// rejected.
			/// </summary>
			private string _reportingToken = null;

			public DetectorEngineObservationListener(
				ObservationDetectorEngineBase<TRule, TObservation> outer,
				CancellationToken cancellationToken,
				Universe universe,
				MetaDetectorBehavior metaDetectorBehavior
			)
			{
				_outer = outer;
				_cancellationToken = cancellationToken;
				_universe = universe;
				_metaDetectorBehavior = metaDetectorBehavior;
			}

			public void RecordObservation(TObservation observation)
			{
				// Validation problems, including the exceptions thrown on purpose below, are
				// caught and written to the log as important instead of being thrown back to the
				// provider.
				try
				{
					// A missing address is rejected here even though HandleObservation checks for
					// null again later.
					if (observation.IPAddress == null)
					{
						throw new ArgumentException("Observation provided without IP address", "observation");
					}
					// Only IPv4 and IPv6 addresses are accepted; IPv6 ones are still dropped later
					// in RecordObservationFromListener.
					if (observation.IPAddress.AddressFamily != AddressFamily.InterNetworkV6 && observation.IPAddress.AddressFamily != AddressFamily.InterNetwork)
					{
						throw new ArgumentException("Observation provided with non-IPv4/IPv6 IP address", "observation");
					}
					// LockForChanges is called on every observation that got this far. A false
					// result is treated as an attempt to resubmit or alter an already locked
					// observation, so the observation is rejected.
					bool changedFromUnlocked = observation.LockForChanges();
					if (!changedFromUnlocked)
					{
						throw new ArgumentException("Observation may not be changed and/or reused; please provide new observations only", "observation");
					}

					// Forwarding goes through RecordObservationFromListener, which checks
					// cancellation and IPv6 before HandleObservation.
					_outer.RecordObservationFromListener(observation);
				}
				catch (Exception e)
				{
					Log(string.Format("Problem recording observation: {0}", e), important: true);
				}
			}

			/// <summary>
			/// This is the token-checked variant. A whitespace-only token drops the observation
			/// without logging. So does a non-null token that differs from the current reporting
			/// token. A null token skips the check and records the observation as usual.
			/// </summary>
			public void RecordObservation(TObservation observation, string reportingToken)
			{
				if (string.IsNullOrWhiteSpace(reportingToken) && !string.IsNullOrEmpty(reportingToken))
				{
					return;
				}
				if (reportingToken != null && reportingToken != _reportingToken)
				{
					return;
				}

				RecordObservation(observation);
			}

			public CancellationToken CancellationToken
			{
				get { return _cancellationToken; }
			}

			/// <summary>
			/// Each message goes to the service event publisher, tagged with the detector type. It
			/// also goes to wLog2, prefixed with the observation type. Important messages are
			/// written at log level 5, others at level 0.
			/// </summary>
			public void Log(string log, bool important)
			{
				_universe.ServiceEventsPublisher.SendEvent(new ProviderLogServiceEvent(_outer._adapter.DetectorType, log, important), false);
				int logLevel = important ? 5 : 0;
				wLog2.Log(string.Format("Detector {0}: {1}", _outer._adapter.ObservationType, log), logLevel);
			}

			public void UpdateReportingToken(string detectorReportingToken)
			{
				_reportingToken = detectorReportingToken;
			}
		}

		private class ObservationWrapper
		{
			/// <summary>
			/// Wraps an observation as it enters the buffer. It stamps the enqueue time and a fresh
			/// GUID, which log lines use to follow the observation from receipt into its batch.
			/// </summary>
			private readonly DateTime _created;
			private readonly TObservation _observation;
			private readonly Guid _id;

			public ObservationWrapper(TObservation observation)
			{
				_observation = observation;
				_created = DateTime.UtcNow;
				_id = Guid.NewGuid();
			}

			public Guid ScheduledID
			{
				get { return _id; }
			}

			public DateTime Created
			{
				get { return _created; }
			}

			public TObservation Observation
			{
				get { return _observation; }
			}
		}

		public struct ThisObservationAndID
		{
			/// <summary>
			/// Pairs a typed observation with the archive ID assigned to it. Cache rows store that
			/// ID so the observation can later be loaded back for block conditions.
			/// </summary>
			private readonly TObservation _observation;
			private readonly int _observationID;

			public ThisObservationAndID(TObservation observation, int observationID)
			{
				_observation = observation;
				_observationID = observationID;
			}

			public TObservation Observation
			{
				get { return _observation; }
			}

			public int ObservationID
			{
				get { return _observationID; }
			}
		}

		static readonly IPAddress _ipAddressAllZeroes = IPAddress.Parse("0.0.0.0");
		static readonly IPRange _loopbackRange = IPRange.TryParse("127.0.0.0/8");

		private readonly DetectorEngineObservationListener _listener;
		private readonly IDetector<TRule, TObservation> _info;
		private readonly IDetectorEngineEnvironment _engineEnvironment;
		private readonly Universe _universe;
		private readonly MetaDetectorBehavior _metaDetectorBehavior;
		public event EventHandler<DetectorActivityEventArgs> Activity;

		private readonly BehaviorSubject<bool> _coalesceWinlogonNetworkSuccessSubject;
		private readonly MutableCurrentValue<bool> _shouldIgnoreObservationsFromWhitelistMutableCurrentValue =
			new MutableCurrentValue<bool>(ReadShouldIgnoreObservationsFromWhitelist());
		private readonly Lazy<DetectorActivityEventArgs> _thisDetectorActivityEventArgsLazy;
		private ISubject<ObservationWrapper, ObservationWrapper> _observationSubject;
		private readonly EventLoopScheduler _eventLoopScheduler = new EventLoopScheduler();
		protected bool _coalesceWinlogonNetworkSuccess = false;
		protected IDetectorSettingsShouldIgnoreObservation _detectorSettingsShouldIgnoreObservation;
		private Dictionary<int, BlockCondition[]> _cachedBlockConditionsByTriggeredRuleID = new Dictionary<int, BlockCondition[]>();
		private readonly DetectorBanResultBag _currentlyDeemedAsBlocked;
		private DetectorBanResultBag _cachedCurrentlyDeemedAsBlocked;
		private bool _cachedCurrentlyDeemedAsBlockedIsFresh;
		private readonly bool _isCountryMetaDetector;

		public ObservationDetectorEngineBase(
			IDetector<TRule, TObservation> info,
			IDetectorEngineEnvironment engineEnvironment,
			Universe universe,
			MetaDetectorBehavior metaDetectorBehavior
		)
		{
			// The constructor wires up settings and detector hooks but does not start processing;
			// Start does that.
			_info = info;
			_adapter = DetectorInfoAdapter<TRule, TObservation>.Get(_info);

			_engineEnvironment = engineEnvironment;
			_universe = universe;
			_metaDetectorBehavior = metaDetectorBehavior;

			// The country meta detector is recognised by its rule type. Later steps treat it
			// specially: it never writes success rows and never asks the store to apply
			// reset-on-success.
			_isCountryMetaDetector = typeof(TRule) == typeof(CountryMetaDetectorBundle.CountryMetaDetectorRule);

			var assemblyLocation = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
			// The matching cache is given the directory this assembly was loaded from.
			_matchingStore = new MatchingStore(_adapter, assemblyLocation);

			// Only detectors that accept settings receive the coalesce flag, as an observable. For
			// other detectors the subject stays null, and ReadResetOnSuccess skips publishing to
			// it.
			var iCanHaveDetectorSettings = info as ICanHaveDetectorSettings;
			if (iCanHaveDetectorSettings != null)
			{
				_coalesceWinlogonNetworkSuccessSubject = new BehaviorSubject<bool>(_coalesceWinlogonNetworkSuccess);
				iCanHaveDetectorSettings.SetDetectorSettings(_coalesceWinlogonNetworkSuccessSubject.AsObservable());
			}

			// This must run after the subject is created. That way the value read from settings,
			// rather than the default false the subject was created with, is pushed to the
			// detector.
			ReadResetOnSuccess();

			// Observations are ignored when both the whitelist-ignore flag and the universe
			// whitelist say so. The flag is passed as the current-value view of the mutable holder
			// that ReadResetOnSuccess updates.
			_detectorSettingsShouldIgnoreObservation = new DetectorSettingsShouldIgnoreObservationIfOnWhitelist(
				_shouldIgnoreObservationsFromWhitelistMutableCurrentValue.CurrentValue,
				new CurrentValue<IWhitelist>(universe.Whitelist)
			);

			// Two bags are kept. This one is mutated by the per-address re-evaluation in the
			// pardon and expired-ban paths. The cached bag below is rebuilt from triggered rules
			// and is the one GetInstructions returns.
			_currentlyDeemedAsBlocked = new DetectorBanResultBag(reportableBans: true);
			_cachedCurrentlyDeemedAsBlocked = new DetectorBanResultBag(reportableBans: true);
			// Fresh means the cached bag has not been announced yet. The first reanimation
			// therefore fires Activity even when nothing in the bag changed.
			_cachedCurrentlyDeemedAsBlockedIsFresh = true;

			// Meta detectors consume other detectors' observations. A detector that supports this
			// is given the shared observation source and the country lookup from the meta
			// behavior.
			if (metaDetectorBehavior.IsMetaDetector)
			{
				var iCanHaveOtherObservations = info as ICanHaveOtherDetectorObservations;
				if (iCanHaveOtherObservations != null)
				{

					iCanHaveOtherObservations.SetOtherDetectorObservations(
						metaDetectorBehavior.MetaDetectorObservationSource,
						metaDetectorBehavior.CurrentGeographicalCountryLookup
					);

				}
			}

			// The listener is created last, after the engine fields it reaches through its outer
			// reference have been set.
			_listener = new DetectorEngineObservationListener(this, engineEnvironment.CancellationToken, universe, metaDetectorBehavior);
			// The Activity event arguments are built on first use and reused for every later
			// raise.
			_thisDetectorActivityEventArgsLazy = new Lazy<DetectorActivityEventArgs>(() => new DetectorActivityEventArgs(this));
		}

		private void ReadResetOnSuccess()
		{
			// Rereads the reset-on-success and coalesce settings, republishes the coalesce value
			// and re-checks the whitelist marker file. ReconsiderAfterChangedParameters calls this
			// before rebuilding rules, because the reset flag is part of every rule's match hash.
			var s = new Settings(_universe.RepositoryFactory);
			_resetFailCountOnSuccessfulLogin = s.ResetFailCountOnSuccessfulLogin;
			_coalesceWinlogonNetworkSuccess = s.CoalesceWinlogonNetworkSuccess;
			if (_coalesceWinlogonNetworkSuccessSubject != null)
			{
				_coalesceWinlogonNetworkSuccessSubject.OnNext(_coalesceWinlogonNetworkSuccess);
			}
			_shouldIgnoreObservationsFromWhitelistMutableCurrentValue.Value = ReadShouldIgnoreObservationsFromWhitelist();
		}

		private static bool ReadShouldIgnoreObservationsFromWhitelist()
		{
			// Ignoring whitelisted observations is switched on by a marker file next to the
			// program, not by a stored setting.
			return System.IO.File.Exists(Core.Utilities.GetFullPathToFileNextToProgram("enable-ignore-whitelist-observations.txt"));
		}

		protected void FireActivity()
		{
			// Copying the event into a local keeps a handler removed between the null check and
			// the call from causing a null invocation.
			EventHandler<DetectorActivityEventArgs> receiver = Activity;
			if (receiver != null)
			{
				receiver.Invoke(this, _thisDetectorActivityEventArgsLazy.Value);
			}
		}

		protected void WhenCancelled()
		{
		}

		public bool CanRunInEnvironment()
		{
			return _info.CanRunInEnvironment.Available;
		}

		public IDetectorObservationListener<TObservation> Start()
		{
			try
			{
				// Start primes everything synchronously on the calling thread. No observation can
				// arrive during priming, because the listener is only returned at the end.
				_universe.ServiceEventsPublisher.SendEvent(new ProviderStartedServiceEvent(_adapter.DetectorType), false);

				_engineEnvironment.Log("Starting " + _info.DetectorType + " detector...");

				// Building the ordered rules first records their match hashes; later rule changes
				// are compared against these.
				var orderedRules = GetOrderedRules();

				var cancellationToken = _engineEnvironment.CancellationToken;
				cancellationToken.Register(() => WhenCancelled());

				_engineEnvironment.Log("Thawing observations...");

				var frozen = ThawObservations();

				// Triggered rules whose ban expired while the service was stopped are removed
				// before priming. No change tracker is passed, and the first reanimation that
				// follows replays every remaining trigger anyway.
				RecalculateCacheClearOutExpiredBansWhenServiceWasNotRunning();
				// Backfills cache rows for new or changed rules and produces the initial set of
				// cached bans.
				RecalculateCacheForRules(orderedRules);

				// Cleanup runs directly here rather than through the scheduler, so old matches are
				// dropped and the affected addresses re-evaluated before any batch is scheduled.
				PeriodicalCleanupWithoutSynchronization();

				// Synchronize serializes OnNext calls, because providers may record observations
				// from several threads at once.
				_observationSubject = Subject.Synchronize(new Subject<ObservationWrapper>());

				// Buffer emits a list every 5 seconds, or as soon as 300 observations have
				// gathered, whichever comes first. Timer ticks with nothing buffered yield empty
				// lists, which are skipped below.
				var subscription = _observationSubject
					.Buffer(TimeSpan.FromSeconds(5), 300)
					.Subscribe(b =>
				{
					if (b.Count == 0)
					{
						return;
					}

					// The batch number is used only to name the scheduled work in the logs.
					var n = Interlocked.Increment(ref _manyObservationsIteration);

					var name = "HandleManyObservations:" + _info.DetectorType + ", batch " + n + ", scheduled at " +
					           DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") +
					           " UTC";
					// Batch handling is queued on the event loop. It therefore runs in sequence
					// with pardons, expired-ban handling, rule changes and cleanup, never
					// alongside them.
					RunWithoutConflictingWithEventProcessing(name, () =>
					{
						HandleManyObservations(b, name);
					});
				});
				// Cancellation disposes the subscription, so no further batches are scheduled.
				_engineEnvironment.CancellationToken.Register(subscription.Dispose);

				_engineEnvironment.Log("Done starting " + _info.FriendlyDetectorName + " detector.");

				return _listener;
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void RecalculateCacheClearOutExpiredBansWhenServiceWasNotRunning()
		{
			_matchingStore.RemoveExpiredRuleTriggered(DateTime.UtcNow, null);
		}

		private void HandleManyObservations(IList<ObservationWrapper> newObservations, string name)
		{
			// Handles one buffered batch on the event loop. Observations are grouped by address,
			// then archived, written into the cache and reported. Afterwards, all addresses noted
			// as changed are re-evaluated together and the cached bans are reanimated.
			var hobid = Guid.NewGuid();
			wLog2.Log($"$##H {hobid} {name}; x{newObservations.Count}; UTC={DateTime.UtcNow}");
			wLog2.IfLogging(() =>
			{
				wLog2.Log($"$##H {hobid} Handle many observations; x{newObservations.Count}; UTC={DateTime.UtcNow}");
			}, 0, "observationDetail");
			var nth = 0;

			// Grouping by address lets each address be archived and cached as one unit, with its
			// observations sorted newest first within the group.
			var pregroupedObservations = newObservations.GroupBy(o => o.Observation.IPAddress);
			var changes = new CacheIPAddressChanges();
			// The rules are fetched once per batch, so every group in this batch is matched
			// against the same rule list.
			var interlockedOrderedRules = GetOrderedRules();

			foreach (var newObservationGroup in pregroupedObservations)
			{
				var ipAddress = newObservationGroup.Key; //Should not be null, which would indicate that the observation.IPAddress was null!

				var observations = newObservationGroup.Select(g => g.Observation).ToArray();

				var inThisGroup = observations.Count();

				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$##H {hobid} Handle many observations; x{inThisGroup} for {ipAddress}; UTC={DateTime.UtcNow}; {string.Join(", ", newObservationGroup.Select(o => o.ScheduledID))}");
				}, 0, "observationDetail");

				// Keys are the detector-neutral observation form used by the archive. Each maps
				// back to its typed observation so the archive's ID callback can be matched to it.
				var iobservations = observations.ToDictionary(o => _adapter.ToIDetectorObservation(o), o => o);

				var observationAndIDs = new List<BaseObservationAndID>();
				// The archive reports each observation's assigned ID through the callback. Only
				// observations found again in that lookup are kept, so an observation without an
				// ID is neither cached nor reported.
				_engineEnvironment.ArchiveObservations(iobservations.Keys.ToArray(), idLookup =>
				{
					foreach (var idlookedup in idLookup)
					{
						var obs_iobs = idlookedup.Key;
						var obs = iobservations.GetOrDefault(obs_iobs);
						if (obs != null)
						{
							var id = idlookedup.Value;
							observationAndIDs.Add(new BaseObservationAndID(obs, id));
						}
					}
				});
				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$##H {hobid} post-archiveobservations, UTC={DateTime.UtcNow}");
				}, 0, "observationDetail");

				// Successes from new observations are always offered to the cache; the cache step
				// itself turns this off for the country meta detector.
				var acceptSuccesses = true;

				// The cache step expects observations newest first, so the group is sorted by
				// timestamp descending. That order lets it drop a rule as soon as an observation
				// falls behind that rule's lockout horizon.
				CacheAssembleSuccessAndRuleMatchesForObservations(
					observationAndIDsOrderedLateToEarly: observationAndIDs
						.Select(b => new ThisObservationAndID(observation: (TObservation)b.Observation, observationID: b.ObservationID))
						.OrderByDescending(o => o.Observation.UTCTimestamp),
					rules: interlockedOrderedRules,
					justArrived: true,
					fillIntoSuccess: acceptSuccesses,
					changes: changes
				);

				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$##3 {ipAddress} Observation processed; UTC={DateTime.UtcNow} {hobid}");
				});

				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$##H {hobid} post-cache, UTC={DateTime.UtcNow}");
				}, 0, "observationDetail");

				// Reporting happens after caching. Each archived observation goes to the meta
				// detector, and to the universe together with its archive ID.
				foreach (var obi in observationAndIDs)
				{
					_metaDetectorBehavior.ReportObservationForMetaDetection(obi);
					_universe.ReportIncomingObservation(obi.ObservationID, _adapter, obi.Observation);
				}

				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$##H {hobid} post-reporting, UTC={DateTime.UtcNow}");
				}, 0, "observationDetail");

				nth += inThisGroup;
			}

			wLog2.IfLogging(() =>
			{
				wLog2.Log($"$##H {hobid} Half done handling many observations; x{nth}; UTC={DateTime.UtcNow}");
			}, 0, "observationDetail");

			// Re-evaluation and ban reanimation run only when at least one address was noted
			// during this batch.
			if (!changes.ChangedIPAddresses.IsEmpty)
			{
				wLog2.IfLogging(() =>
				{
					wLog2.Log("CACHED PIPELINE: CHANGES MADE");
				}, 0, "observationDetail");
				// This flag only changes the wording of the re-evaluation reason logged for each
				// chunk.
				var shouldReanimateWhenNothingHasChanged = true;
				RecalculateAndReanimateBans(changes, shouldReanimateWhenNothingHasChanged);
			}

			wLog2.IfLogging(() =>
			{
				wLog2.Log($"$##H {hobid} All done handling many observations; x{nth}; UTC={DateTime.UtcNow}");
			}, 0, "observationDetail");
		}

		private static readonly IDetectorObservation[] _emptyObservations = new IDetectorObservation[0];

		protected void HandleObservation(TObservation observation)
		{
			if (observation.IPAddress == null)
			{
				return;
			}
			if (observation.IPAddress.Equals(_ipAddressAllZeroes))
			{
				return;
			}
			if (_loopbackRange.IsIPAddressInRange(observation.IPAddress))
			{
				return;
			}
			if (_info.IsIgnorableOtherReason(observation))
			{
				return;
			}
			if (_detectorSettingsShouldIgnoreObservation.ShouldIgnoreObservation(observation))
			{
				return;
			}

			var obsWr = new ObservationWrapper(observation);

			wLog2.IfLogging(() =>
			{
				wLog2.Log($"$##2 {observation.IPAddress} Observation from UTC={observation.UTCTimestamp} received ({obsWr.ScheduledID})");
			});

			// _observationSubject is created in Start, so this must not run before Start. The call
			// returns at once, and the observation is processed when the buffer flushes.
			_observationSubject.OnNext(obsWr);
		}

		protected bool ThawObservations()
		{
			return false;
		}

		private string GetHashKeyForRuleMatching(TRule rule, bool resetOnSuccess)
		{
			// Builds the key that identifies a rule's cached matches: reset flag, count, window,
			// lockout and the criteria fields, hashed with MD5. For example, 5 occurrences in 10
			// minutes with a 1 hour lockout and reset enabled start the key as
			// RS#5in00:10:00=01:00:00, followed by the criteria. Changing any of these values
			// changes the hash, so the rule's old cached matches no longer apply.
			var iRule = _adapter.ToIDetectorRule(rule);

			var key = new StringBuilder();
			if (resetOnSuccess)
			{
				key.Append("RS#");
			}
			key.Append(rule.OccurrencesCount);
			key.Append("in");
			key.Append(rule.TriggerWindow);
			key.Append("=");
			key.Append(rule.LockoutDuration);

			iRule.Criteria.AppendFieldNamesAndValuesForHashing(key);

			var keyString = key.ToString();

			return MD.GetMD5Hash(keyString);
		}

		protected void CacheAssembleSuccessAndRuleMatchesForObservations(IEnumerable<ThisObservationAndID> observationAndIDsOrderedLateToEarly, IReadOnlyList<OrderedRule> rules, bool justArrived, bool fillIntoSuccess, CacheIPAddressChanges changes)
		{
			// Writes cache rows for observations ordered newest first. When fillIntoSuccess is
			// set, a success row is written per successful observation. A rule-match row is
			// written per rule that a failing observation matches. Every address that is not
			// skipped is noted in changes for re-evaluation. Used for new batches and for
			// backfilling from the archive.
			_engineEnvironment.Log("CACHE Append " + (justArrived ? "just arrived" : "") + " observations...");

			var observations = observationAndIDsOrderedLateToEarly;
			// latest holds the most recently processed observation per address, together with its
			// ID. Because the scan runs newest first, that observation is the newer neighbour, and
			// duplicate detection compares against it.
			var latest = new Dictionary<IPAddress, Tuple<TObservation, int>>();
			var previousObservationsFromSource = new Dictionary<IPAddress, int>();
			var utcNow = DateTime.UtcNow;

			// A rule's horizon is now minus its lockout duration; matches older than that could
			// not produce a ban still in force. With a 1 hour lockout at 12:00, the horizon is
			// 11:00.
			var rulesHorizon = rules.ToDictionary(r => r.RuleID, r => utcNow - r.Rule.LockoutDuration);

			foreach (var kvp in rulesHorizon)
			{
				var r = rules.First(or => or.RuleID == kvp.Key);

				var horizon = kvp.Value;
				_engineEnvironment.Log("CACHE Will make matches for " + r + " back to " + horizon.ToString("yyyy-MM-dd HH:mm:ss"));
			}

			var i = 0;
			var latestSuccessUTCTimestamp = DateTime.MinValue;

			// The dumpers write one address's pending list into the store. A flush caused by a
			// full batch is followed by a generation-1 garbage collection.
			Action<IPAddress, List<MatchingStore.CachedSuccess>, DumpReason> tooManySuccessesDumper = (ipAddr, successes, reason) =>
			{
				if (successes.Count == 0) return;

				_matchingStore.AddCachedSuccesses(IPInterning.ToString(ipAddr), successes);
				if (reason == DumpReason.BatchSizeReached)
				{
					GC.Collect(1);
				}
			};

			Action<IPAddress, List<Tuple<Guid, string, MatchingStore.CachedRuleMatches>>, DumpReason> tooManyRuleMatchesDumper = (ipAddr, matches, reason) =>
			{
				if (matches.Count == 0) return;
				// Rows are grouped by rule ID and match hash, so each store call receives rows for
				// a single rule version.
				foreach (var ruleIDMatchHashGroupings in matches.GroupBy(t => new { t.Item1, t.Item2 }).ToArray())
				{
					var guid = ruleIDMatchHashGroupings.Key.Item1;
					var matchHash = ruleIDMatchHashGroupings.Key.Item2;
					var items = ruleIDMatchHashGroupings.Select(x => x.Item3).ToArray();

					_matchingStore.AddCachedRuleMatches(IPInterning.ToString(ipAddr), guid, matchHash, items);
				}
				if (reason == DumpReason.BatchSizeReached)
				{
					GC.Collect(1);
				}
			};

			// Rows are buffered per address and flushed when an address reaches 5000 rows, or at
			// the end through CompletedAdding.
			var pendingSuccesses = new PendingBatchDumperList<IPAddress, MatchingStore.CachedSuccess>(tooManySuccessesDumper, 5000);
			var pendingRuleMatches = new PendingBatchDumperList<IPAddress, Tuple<Guid, string, MatchingStore.CachedRuleMatches>>(
				tooManyRuleMatchesDumper, 5000);

			// Rules are removed from this immutable list as the scan passes their horizons.
			// Reassigning it inside the loop below is allowed, because the foreach keeps
			// enumerating the snapshot it started with.
			var remainingRules = rules.ToImmutableList();

			// The country meta detector never writes success rows, whatever the caller asked for.
			if (fillIntoSuccess && _isCountryMetaDetector)
			{
				fillIntoSuccess = false;
			}

			try
			{
				foreach (var observationAndID in observations)
				{
					var currentObservation = observationAndID.Observation;
					var currentObservationID = observationAndID.ObservationID;
					var currentAddress = currentObservation.IPAddress;

					// Loopback and detector-ignorable observations are skipped entirely. They are
					// not noted as changed and do not update latest.
					if (_loopbackRange.IsIPAddressInRange(currentAddress))
					{
						continue;
					}

					if (_info.IsIgnorableOtherReason(currentObservation))
					{
						continue;
					}

					// Success rows do not depend on rules; they are written even if no rule
					// matches.
					if (currentObservation.Success && fillIntoSuccess)
					{
						pendingSuccesses.Add(currentAddress,
							new MatchingStore.CachedSuccess(currentObservation.UTCTimestamp, currentObservationID));
					}

					// This is the newer observation already seen for this address, or null for the
					// first one.
					var previousForAddress = latest.GetOrDefault(currentAddress);

					int? newLatestObservationIDForSourceAddress = null;
					// Observations come newest first, so once one is older than a rule's horizon,
					// all later ones are too, and the rule is removed for the rest of the scan.
					// With the 11:00 horizon above, an observation at 10:59 removes that rule.
					foreach (var rule in remainingRules)
					{
						var ruleID = rule.RuleID;
						var ruleHorizon = rulesHorizon[ruleID];
						if (ruleHorizon > currentObservation.UTCTimestamp)
						{
							_engineEnvironment.Log($"CACHE observation {i}: {currentObservation} is before block horizon for rule {rule}; skip rule from now on");
							remainingRules = remainingRules.Remove(rule);
							continue;
						}

						var ruleToMatchObservation = rule.Rule;
						// Only rules that the detector says match this observation get a row.
						if (!_info.RuleMatchesObservation(ruleToMatchObservation, currentObservation))
						{
							continue;
						}
						if (_info.IsIgnorableOtherReason(currentObservation))
						{
							continue;
						}

						// Normally only failures are cached as rule matches. A success only moves
						// latestSuccessUTCTimestamp forward.
						var mustStoreForCaching = !currentObservation.Success;

						// For the country meta detector, a rule whose OnlyFailure is not true also
						// counts successful observations as matches.
						if (_isCountryMetaDetector)
						{
							var cmdRule = (CountryMetaDetectorBundle.CountryMetaDetectorRule)(object)ruleToMatchObservation;
							if (cmdRule.OnlyFailure != true)
							{
								if (currentObservation.Success)
								{
									mustStoreForCaching = true;
								}
							}
						}

						if (!mustStoreForCaching)
						{
							if (currentObservation.UTCTimestamp > latestSuccessUTCTimestamp)
							{
								latestSuccessUTCTimestamp = currentObservation.UTCTimestamp;
							}
							continue;
						}

						// Runs of duplicates are thinned. Take newest-first IDs 40, 39, 38, 37,
						// each a duplicate of the one before. 40 is kept as the first. 39 is
						// skipped and its ID recorded. 38 is kept because the record equals its
						// predecessor's ID, and the record resets to 0. 37 is skipped again. So
						// every other duplicate in a run yields a row.
						bool dupe = previousForAddress != null &&
						            _info.IsIgnorableDuplicate(currentObservation, previousForAddress.Item1);
						if (dupe)
						{
							var previousOccurredFrequentlyFrom = previousObservationsFromSource.GetOrDefault(currentAddress);
							if (previousOccurredFrequentlyFrom == previousForAddress.Item2)
							{
								newLatestObservationIDForSourceAddress = 0;
							}
							else
							{
								newLatestObservationIDForSourceAddress = currentObservationID;
								continue;
							}
						}

						// Each row carries the rule ID and its current match hash, so rows written
						// under an older version of the rule can be told apart.
						var matchHash = rule.MatchHash;

						pendingRuleMatches.Add(currentAddress, new Tuple<Guid, string, MatchingStore.CachedRuleMatches>(
							rule.RuleID, matchHash,
							new MatchingStore.CachedRuleMatches(currentObservation.UTCTimestamp, currentObservationID)));
					}

					if (newLatestObservationIDForSourceAddress != null)
					{
						// The record is applied after all rules, so every rule sees the same
						// duplicate record for this observation.
						previousObservationsFromSource[currentAddress] = (int)newLatestObservationIDForSourceAddress;
					}

					// Updated for every observation that got past the skips, whether or not any
					// rule matched. Duplicate checks therefore always compare against the
					// immediately newer observation.
					latest[currentAddress] = Tuple.Create(currentObservation, currentObservationID);

					// changes may be null. When it is given, the address is noted even if no row
					// was written for it.
					if (changes != null)
					{
						changes.NoteChanges(currentAddress);
					}

					// With no rules left and no success rows wanted, older observations cannot add
					// anything, so the scan ends. Called with an empty rule list and no success
					// rows, this ends the scan after the first observation that is not skipped.
					if (remainingRules.IsEmpty && !fillIntoSuccess)
					{
						_engineEnvironment.Log(
							"No remaining rules to create rule matches for and not creating success rows; stop early");
						break;
					}

					i++;
				}

				// Flushes whatever is left for each address; the dumpers return at once on empty
				// lists.
				pendingSuccesses.CompletedAdding();
				wLog2.IfLogging(() => {
					wLog2.Log("CACHE done with dumping remaining pending successes");
				});
				pendingRuleMatches.CompletedAdding();
				wLog2.IfLogging(() => {
					wLog2.Log("CACHE done with dumping remaining pending rule matches");
				});
			}
			catch (Exception e)
			{
				_engineEnvironment.LogException(e,
					"Exception appending " + (justArrived ? "just arrived" : "") + " observations to cache");
				// Exceptions are logged and rethrown. Rows flushed before the failure stay in the
				// store, while rows still pending are not written.
				throw;
			}
		}

		private enum DumpReason
		{
			BatchSizeReached,
			CompletedAdding
		}

		private class PendingBatchDumperList<TKey, TItem>
		{
			/// <summary>
			/// Collects items per key and hands a key's list to the dumper whenever it reaches the
			/// batch size. CompletedAdding then hands over every remaining list, empty ones
			/// included, with a different dump reason.
			/// </summary>
			private readonly Action<TKey, List<TItem>, DumpReason> _dumper;
			private readonly int _dumpBatchItemSize;
			private readonly Dictionary<TKey, List<TItem>> _pendingBatches = new Dictionary<TKey, List<TItem>>();

			public PendingBatchDumperList(Action<TKey, List<TItem>, DumpReason> dumper, int dumpBatchItemSize)
			{
				// Batch sizes below 1 are rejected.
				if (dumpBatchItemSize < 1) throw new ArgumentOutOfRangeException("dumpBatchItemSize");
				_dumper = dumper;
				_dumpBatchItemSize = dumpBatchItemSize;
			}

			public void Add(TKey key, TItem item)
			{
				// GetOrAddNew creates an empty list the first time a key appears.
				var list = _pendingBatches.GetOrAddNew(key);
				list.Add(item);
				DumpIfEnough(key, list);
			}

			private void DumpIfEnough(TKey key, List<TItem> list)
			{
				if (list.Count >= _dumpBatchItemSize)
				{
					_dumper(key, list, DumpReason.BatchSizeReached);
					// The dumper receives the live list, which is cleared as soon as it returns;
					// the key stays in the dictionary for reuse.
					list.Clear();
				}
			}

			public void CompletedAdding()
			{
				foreach (var kvp in _pendingBatches)
				{
					var list = kvp.Value;
					_dumper(kvp.Key, list, DumpReason.CompletedAdding);
					list.Clear();
				}
			}
		}

		private void ReanimateBansFromCachedTriggeredRules(ImmutableHashSet<string> changeTrackerChangesForIPAddresses)
		{
			// Rebuilds the cached ban bag from every triggered rule in the store. The set passed
			// in lists addresses whose triggered state changed. Each address that still has a
			// known trigger is removed from that set, and whatever remains is set to no ban.
			bool hasMadeChanges = false;

			// Mutate groups the edits. HasChanged is read before the using block ends.
			using (var bag = _cachedCurrentlyDeemedAsBlocked.Mutate())
			{
				var rulesByID = GetOrderedRules().ToLookup(r => r.RuleID);
				var triggered = _matchingStore.GetAllRuleTriggered();

				wLog2.IfLogging(() =>
				{
					wLog2.Log($"CACHED review {triggered.Length} triggered bans");
				});

				foreach (var trig in triggered)
				{
					wLog2.IfLogging(() =>
					{
						wLog2.Log($"CACHED current triggered ban: {trig.IPAddress} ruleID: {trig.RuleID}");
					});

					// Triggers whose rule ID is not in the current ordered rules are skipped.
					// Their addresses therefore stay in the change set and may be set to no ban
					// below.
					var rule = rulesByID[trig.RuleID].FirstOrDefault();
					if (rule == null)
					{
						continue; //Rule not (or no longer?) active/known
					}

					// Block conditions list the rule's parameters and the observations behind the
					// trigger, loaded back from the archive.
					var blockConditions = GetBlockConditionsForCached(rule, trig);
					bag.SetBan(trig.IPAddress, trig.ExpirationUTCDateTime, blockConditions);
					wLog2.IfLogging(() =>
					{
						wLog2.Log($"CACHED keep or maintain ban for {trig.IPAddress}");
					});
					// The change set holds IPInterning strings, so the address is converted the
					// same way before it is removed.
					changeTrackerChangesForIPAddresses = changeTrackerChangesForIPAddresses.Remove(IPInterning.ToString(trig.IPAddress));
				}

				foreach (var ip in changeTrackerChangesForIPAddresses)
				{
					var ipiped = IPInterning.TryParse(ip);
					bag.SetNoBan(ipiped);
					wLog2.IfLogging(() =>
					{
						wLog2.Log($"CACHED removing seemingly abandoned ban for: {ipiped}");
					});
				}

				hasMadeChanges = bag.HasChanged;
				wLog2.IfLogging(() =>
				{
					wLog2.Log($"CACHED has changed? {hasMadeChanges} is fresh? {_cachedCurrentlyDeemedAsBlockedIsFresh}");
				});
			}

			// Activity fires when the bag changed, and also on the first reanimation after the bag
			// was created, so the initial set of bans is announced.
			if (hasMadeChanges || _cachedCurrentlyDeemedAsBlockedIsFresh)
			{
				FireActivity();
			}

			if (_cachedCurrentlyDeemedAsBlockedIsFresh)
			{
				_cachedCurrentlyDeemedAsBlockedIsFresh = false;
			}

			CompareCachedAndRegular();
		}

		private void CompareCachedAndRegular()
		{
			wLog2.IfLogging(() =>
			{
				wLog2.Log("=== no regular loading; can't compare");
			});
		}

		private BlockCondition[] GetBlockConditionsForCached(
			OrderedRule rule,
			MatchingStore.TriggeredRule triggered
		)
		{
			// Builds the single block condition shown for a cached ban. It holds the rule's
			// template entries plus a PreviousObservations entry listing the triggering
			// observations newest first, one per tab-indented line.
			var blockConditions = new List<BlockCondition>();
			var conditionEntries = new Dictionary<string, string>();
			rule.PopulateConditionEntries(_info, conditionEntries);

			// Observation IDs are stored grouped by year and month, and each group is fetched from
			// the archive and read back into the detector's type. Items that do not read back as
			// TObservation are dropped by OfType.
			var previousObservations = triggered.ObservationInfo.ObservationsGroupedByYearMonth.SelectMany(
				kvp => _engineEnvironment.GetSpecificObservations(kvp.Key, kvp.Value))
				.Select(i => _adapter.ReadBackObservation(i))
				.OfType<TObservation>();
			var previousObservationsByMostRecent = previousObservations.OrderByDescending(o => o.UTCTimestamp)
				.ToArray();

			// PreviousObservations is left out when no observation could be loaded.
			if (previousObservationsByMostRecent != null && previousObservationsByMostRecent.Any())
			{
				conditionEntries["PreviousObservations"] = string.Join(Environment.NewLine,
					previousObservationsByMostRecent.Select(wo =>
						"\t" + _info.FormatObservationInfoBrief(wo)));
			}

			blockConditions.Add(new BlockCondition(
				_info.DetectorType,
				rule.Rule.Name,
				conditionEntries,
				previousObservationsByMostRecent.Select(o => _adapter.ToIDetectorObservation(o))
			));
			return blockConditions.ToArray();
		}

		protected void RecalculateCacheForRules(IReadOnlyList<OrderedRule> rules)
		{
			// Primes the cache at start and after rule changes. Rules whose match hash changed are
			// invalidated first. Then any rules still needing backfill, plus success rows if they
			// were never backfilled, are filled from the whole archive newest first. The addresses
			// involved are re-evaluated and bans reanimated.
			var backfilledAlreadyBefore = _matchingStore.IsBackfilledSuccess();
			var needsBackfillForSuccess = !backfilledAlreadyBefore;

			ChangeMatchingPhase(MatchingPhase.Matching);

			foreach (var r in rules)
			{
				_engineEnvironment.Log("CACHE invalidate rule " + r.RuleID + " " + r.Rule.Name +
				                       " if no longer hash <" + r.MatchHash + ">");
				// A rule's old matches are invalidated only if its stored hash differs from the
				// current one.
				_matchingStore.InvalidateRuleIfMatchHashHasChanged(r.RuleID, r.MatchHash);
			}

			//Where are there rules that need to be backfilled?
			var survivingRuleIDs = _matchingStore.GetRuleIDsNeedingBackfill(rules.Select(r => r.RuleID).ToArray());

			// Only rules the store reports as still needing backfill are scanned, so unchanged
			// rules keep their existing rows.
			var stillNeedToBackfillRules =
				rules.Where(r => survivingRuleIDs.Contains(r.RuleID)).ToImmutableList();

			if (stillNeedToBackfillRules.Any() || needsBackfillForSuccess)
			{
				var ruleNames = string.Join(", ",
					rules.Select(r => r.RuleID + " " + r.Rule.Name + "<" + r.MatchHash + ">"));
				_engineEnvironment.Log(
					"CACHE backfill observations to prime cache; rules: " + ruleNames + "; needs to backfill success? " +
					needsBackfillForSuccess);

				// The full archive is enumerated newest first, so the scan can stop early once
				// every rule's horizon has passed.
				var allObservationsOrderedLateToEarly = _engineEnvironment.EnumerateExistingObservationsOrderedLateToEarly();
				var allObservationsOrderedLateToEarlyMapped = allObservationsOrderedLateToEarly
					.Select(o => new ThisObservationAndID((TObservation)_adapter.ReadBackObservation(o.Observation), o.ObservationID));
				var changes = new CacheIPAddressChanges();
				var fillIntoSuccess = needsBackfillForSuccess;
				CacheAssembleSuccessAndRuleMatchesForObservations(
					allObservationsOrderedLateToEarlyMapped,
					stillNeedToBackfillRules,
					justArrived: false,
					fillIntoSuccess: fillIntoSuccess,
					changes: changes
				);
				// Backfill completion is recorded only after the scan returns. If the scan throws,
				// these rules stay marked as needing backfill.
				_matchingStore.StoreRuleIDsCompletedBackfill(stillNeedToBackfillRules.Select(r => r.RuleID).ToArray());
				if (needsBackfillForSuccess)
				{
					_matchingStore.SetIsBackfilledSuccess();
				}
				_engineEnvironment.Log(
					"CACHE completed backfill observations to prime cache; rules: " + ruleNames +
					"; needs to backfill success? " +
					needsBackfillForSuccess);

				var justArrived = false;

				// Passing false here only affects the logged reason text.
				RecalculateAndReanimateBans(changes, justArrived);
			}
			else
			{
				_engineEnvironment.Log("CACHE no rules need backfilling to prime cache");

				// With nothing to backfill, the scan gets an empty rule list and no success rows.
				// It stops after the first observation it does not skip, noting that address as
				// changed.
				var allObservationsOrderedLateToEarly = _engineEnvironment.EnumerateExistingObservationsOrderedLateToEarly();
				var allObservationsOrderedLateToEarlyMapped = allObservationsOrderedLateToEarly
					.Select(o => new ThisObservationAndID((TObservation)_adapter.ReadBackObservation(o.Observation), o.ObservationID));
				var changes = new CacheIPAddressChanges();

				CacheAssembleSuccessAndRuleMatchesForObservations(
					allObservationsOrderedLateToEarlyMapped,
					stillNeedToBackfillRules,
					justArrived: false,
					fillIntoSuccess: false,
					changes: changes
				);

				//Touch bans that are still in the cache...
				foreach (var ip in _matchingStore.GetAllRuleTriggered().Select(r => r.IPAddress))
				{
					changes.NoteChanges(ip);
				}
				// Every address with a triggered rule was noted above, so all existing bans are
				// re-evaluated against current matches and the cached bag is filled.
				var shouldReanimateWhenNothingHasChanged = false;
				RecalculateAndReanimateBans(changes, shouldReanimateWhenNothingHasChanged);
			}
		}
		
		private void RecalculateAndReanimateBans(CacheIPAddressChanges changes, bool justArrived)
		{
			// Re-evaluates the changed addresses in chunks of 250, all sharing one change tracker.
			// Bans are then reanimated if any triggered rule changed, or if no reanimation has run
			// since the cache was last reset. The phase returns to Idle at the end.
			var changeTracker = _matchingStore.MakeTriggeredRuleChangeTracker();
			foreach (var ipChunk in changes.ChangedIPAddresses.ChunkEnumerable(_cacheChunkIPAddressesBy))
			{
				RecalculateCacheProcessObservationsForBunchOfIPs(
					ipAddresses: ipChunk.ToImmutableList(),
					reasonForReevaluation: "CACHE observations appended " + (justArrived ? "just arrived" : "") +
											" involving " + string.Join(", ",
											   ipChunk.Select(IPInterning.ToString)),
					changeTracker: changeTracker);
			}

			wLog2.IfLogging(() =>
			{
				wLog2.Log("CACHE after observations appended, anything changed? " + changeTracker.HasChanges + " (" +
						  string.Join(", ", changeTracker.ChangesForIPAddresses) + ")");
			});

			// The first run always reanimates, so the cached bag is built even when the store
			// already held every trigger unchanged.
			if (changeTracker.HasChanges || !_hasRecalculatedCacheOnce)
			{
				_hasRecalculatedCacheOnce = true;

				wLog2.IfLogging(() =>
				{
					wLog2.Log("CACHE needs to reanimate bans");
				});
				ReanimateBansFromCachedTriggeredRules(changeTracker.ChangesForIPAddresses);
			}

			ChangeMatchingPhase(MatchingPhase.Idle);
		}
		
		protected ObservationDetectorNewBaseInfo MakeInfo(DateTime maxDate, ObservationDetectorNewBaseInfo.Trigger[] triggers)
		{
			return new ObservationDetectorNewBaseInfo(maxDate, triggers);
		}

		private MatchingPhase _currentPhase = MatchingPhase.Idle;
		private bool _hasSentInitialPhase = false;

		private void ChangeMatchingPhase(MatchingPhase newPhase)
		{
			// This skips only while nothing has been sent yet and the phase is unchanged, so the
			// initial Idle is not reported. Once any phase has been sent, every call reports
			// again, even with the same phase.
			if (newPhase == _currentPhase && !_hasSentInitialPhase)
			{
				return;
			}
			_hasSentInitialPhase = true;

			_currentPhase = newPhase;
			wLog2.IfLogging(() =>
			{
				wLog2.Log("CACHE " + _adapter.DetectorType + " change phase to " + newPhase);
			});
			_universe.UpdateDetectorMatchingPhase(_adapter.DetectorType, _currentPhase);
		}

		private void RecalculateCacheProcessObservationsForBunchOfIPs(
			IReadOnlyList<IPAddress> ipAddresses,
			string reasonForReevaluation,
			MatchingStore.ITriggeredRuleChangeTracker changeTracker
		)
		{
			// Recomputes triggered rules for a set of addresses from their cached rule matches,
			// writing the outcome through the change tracker. Per rule and address, matches within
			// the horizon are scanned newest first while a sliding window of the rule's length is
			// kept. The first window reaching the occurrence count yields a ban lasting the
			// lockout from its newest match, unless that ban has already ended.
			var sw = Stopwatch.StartNew();
			var ipAddressStrings = ipAddresses.Select(IPInterning.ToString).ToArray();
			var ipAddressStringsString = string.Join(", ", ipAddressStrings);

			_engineEnvironment.Log($"CACHE #reevaluating: {reasonForReevaluation}; {_info.DetectorType} for {ipAddressStringsString}");

			var now = DateTime.UtcNow;

			var inOrder = ipAddresses;
			// Addresses are grouped by their pardon reset time, so one store query per rule covers
			// all addresses sharing that time.
			var pardonResetsByAddress = inOrder.ToDictionary(a => a, a => _engineEnvironment.GetPardonResetDateTimeUTCForIPAddress(a));
			var pardonResetsByAddressBatched = pardonResetsByAddress.GroupBy(kvp => kvp.Value).ToArray();

			// Per address, this holds the ban end, the rule that produced it and that rule's
			// matches. A rule later in priority order that yields a ban replaces an earlier rule's
			// entry.
			var latestBlockTerms = ImmutableDictionary<string, Tuple<DateTime, OrderedRule, List<MatchingStore.CachedRuleMatches>>>.Empty;
			var orderedRules = GetOrderedRules();

			foreach (var rule in orderedRules)
			{
				var r = rule;
				var ru = r.Rule;

				var occurrences = ru.OccurrencesCount;

				var ruleTimeFrame = ru.TriggerWindow;
				var ruleLockoutDuration = ru.LockoutDuration;

				foreach (var batch in pardonResetsByAddressBatched)
				{
					// The horizon starts at the cache matching window and moves forward to the
					// pardon reset when that is later, so matches before a pardon no longer count.
					var horizon = now -
					              ObservationDuration
						              .ObservationDurationForConsiderationCacheMatching;

					var pardonReset = batch.Key;

					if (pardonReset > horizon)
					{
						horizon = pardonReset;
						_engineEnvironment.Log($"pardon time at {pardonReset.ToString("yyyy-MM-dd HH:mm:ss")}");
					}

					// Matches are also limited to the rule's lockout duration, and the later of
					// the two limits is used. With now at 12:00, a 1 hour lockout and a pardon at
					// 11:30, only matches from 11:30 on are read.
					var horizonForRuleLockout = now -
					                            ruleLockoutDuration;
					if (horizon > horizonForRuleLockout)
					{
						horizonForRuleLockout = horizon;
					}

					// With reset-on-success enabled, the store query is asked to account for
					// successful logins; the country meta detector never asks for this.
					var isResettingOnSuccessfulLogin = _resetFailCountOnSuccessfulLogin;
					if (_isCountryMetaDetector)
					{
						isResettingOnSuccessfulLogin = false;
					}

					var whitelistIPAddresses = batch.Select(kvp => IPInterning.ToString(kvp.Key)).ToImmutableList();
					_universe.LogFromService("CACHE - before GetCachedRuleMatches...");
					var matchingByCachedAddresses = _matchingStore.GetCachedRuleMatchesMultiIPOrderedTimestampDescending(whitelistIPAddresses, r.RuleID, r.MatchHash, horizonForRuleLockout, isResettingOnSuccessfulLogin);
					_universe.LogFromService("CACHE - after GetCachedRuleMatches...");
					// A null result skips this group of addresses for this rule, leaving entries
					// from earlier rules untouched.
					if (matchingByCachedAddresses == null) continue;

					foreach (var ipstr in whitelistIPAddresses)
					{
						var matchingByTimestamp =
							matchingByCachedAddresses.GetOrDefault(ipstr);

						var priorMatches = latestBlockTerms.GetOrDefault(ipstr);
						// currentMatches is the window being built. Matches arrive newest first,
						// so matches more than one window length after the current one are removed
						// before the current one is added.
						var currentMatches = new List<MatchingStore.CachedRuleMatches>();

						if (matchingByTimestamp != null)
						{
							foreach (var match in matchingByTimestamp)
							{
								var timestampInUTC = match.TimestampUTC;

								var periodEnd = timestampInUTC + ruleTimeFrame;

								currentMatches.RemoveAll(po => po.TimestampUTC > periodEnd);
								currentMatches.Add(match);
								_universe.LogFromService($"CACHE {currentMatches.Count} attempts from {ipstr} (rule {ru.Name} {r.RuleID})");

								// Example with 3 occurrences in 10 minutes and a 1 hour lockout:
								// 12:30 and 12:25 form a window of two. 12:00 then removes both,
								// being 30 minutes earlier. 11:58 and 11:55 complete a window of
								// three whose newest match is 12:00, so the ban runs until 13:00.
								if (currentMatches.Count >= occurrences)
								{
									var lastMatchInWindow = currentMatches.Max(wo => wo.TimestampUTC);
									var banUntilAtMost = lastMatchInWindow + ruleLockoutDuration;

									// The first qualifying window has the latest newest match any
									// window can have. If its ban has ended, this rule yields no
									// ban for the address, and the scan stops.
									if (banUntilAtMost <= now)
									{
										_universe.LogFromService(
											$"CACHE - enough for ban until {banUntilAtMost.ToString("yyyy-MM-dd HH:mm:ss")}, but ban would have already expired.");
										break;
									}
									_universe.LogFromService(
										$"CACHE - is enough! ban until {banUntilAtMost.ToString("yyyy-MM-dd HH:mm:ss")}");

									// This replaces whatever an earlier rule produced for this
									// address.
									priorMatches = Tuple.Create(banUntilAtMost, r, currentMatches);
									break;
								}
							}
						}

						if (priorMatches != null)
						{
							latestBlockTerms = latestBlockTerms.SetItem(ipstr, priorMatches);
						}
					}
				}
			}

			var duration = sw.Elapsed;
			_universe.LogFromService(
				$"CACHED worked out rule for {ipAddressStringsString} in {duration} ({TimeSpan.FromTicks((ipAddresses.Count == 0) ? 0 : duration.Ticks / ipAddresses.Count)} per address)");

			// Each address either gets a triggered rule, with its matches grouped by month, or has
			// its triggered rule removed. The change tracker records which of these actually
			// changed anything.
			foreach (var ip in ipAddressStrings)
			{
				var matchTerm = latestBlockTerms.GetOrDefault(ip);

				if (matchTerm != null)
				{
					var maxInf = matchTerm.Item1;
					_universe.LogFromService($"CACHED JUDGMENT Set ban: {ip}; (max date {maxInf.ToString("yyyy-MM-dd HH:mm:ss")}) changed ?");
					var r = matchTerm.Item2;
					var term = ToObservationInfoModel(matchTerm.Item3);
					_matchingStore.UpdateRuleTriggered(r.RuleID, r.MatchHash, ip, now, term, matchTerm.Item1, changeTracker);
				}
				else
				{
					_universe.LogFromService(
						$"CACHED JUDGMENT Set no ban: {ip}; changed ?");
					_matchingStore.RemoveRuleTriggered(ip, changeTracker);
				}
			}
		}

		private MatchingStore.ObservationInfoModel ToObservationInfoModel(List<MatchingStore.CachedRuleMatches> ruleMatches)
		{
			// Groups the match IDs by calendar year and month, the form
			// GetBlockConditionsForCached reads back from the archive. Two matches in one month
			// and one in the next give two entries, holding two IDs and one ID.
			var observationsByYearMonth = ruleMatches.ToLookup(m => new {m.TimestampUTC.Year, m.TimestampUTC.Month});
			var info = new MatchingStore.ObservationInfoModel(
				observationsByYearMonth.ToDictionary(
					m => new MatchingStore.ObservationInfoYearMonthModel(
						m.Key.Year, m.Key.Month),
					m => m.Select(z => z.ObservationID).ToArray()
				)
			);
			return info;

		}

		private OrderedRule WrapOrderedRule(
			Guid ruleID,
			TRule rule
		)
		{
			// The match hash depends on the current reset-on-success setting, so changing that
			// setting changes every rule's hash.
			var matchHash = GetHashKeyForRuleMatching(rule, resetOnSuccess: _resetFailCountOnSuccessfulLogin);

			return new OrderedRule(ruleID, rule, matchHash);
		}

		protected IReadOnlyList<OrderedRule> GetOrderedRules()
		{			
			// The rule list is built once and reused until RulesChanged or a settings change sets
			// _rulesInOrder to null. Each rebuild reads the rules in priority order and hashes
			// them singly and together, then compares with the previous build. A different
			// combined hash sets _rulesCacheMatchHashChanged, and rule IDs that were added,
			// removed or changed lose their completed-backfill mark.
			LazyInitializer.EnsureInitialized(ref _rulesInOrder, () =>
			{
				var rulesInOrder = _engineEnvironment.AllEnabledRulesInPriorityOrder
					.Select(r => WrapOrderedRule(r.Item1, (TRule)_adapter.ReadBackRule(r.Item2))).ToImmutableList();

				var rulesInOrderMatchHashString = string.Join("#", rulesInOrder.Select(o => o.MatchHash));
				var rulesInOrderMatchHash = MD.GetMD5Hash(rulesInOrderMatchHashString);

				var newPerRulesInOrderMatchHash = rulesInOrder.ToImmutableDictionary(
					keySelector: z => z.RuleID,
					elementSelector: z => z.MatchHash
				);
				// No comparison is made on the very first build.
				if (_perRulesInOrderMatchHash != null)
				{
					// The flag is raised only when a previous combined hash exists and differs;
					// ReconsiderAfterChangedParameters reads and clears it.
					if (_rulesCacheMatchHash != null && _rulesCacheMatchHash != rulesInOrderMatchHash)
					{
						_rulesCacheMatchHashChanged = true;
					}
					wLog2.IfLogging(() =>
					{
						wLog2.Log("CACHED Rules have changed; let's see which ones?");
					});

					var resurfaceRuleIDs = _perRulesInOrderMatchHash.Keys
						.Concat(newPerRulesInOrderMatchHash.Keys)
						.Distinct()
						.ToArray();

					var ruleIDsNeedingRematching = ImmutableHashSet<Guid>.Empty;
					foreach (var ruleID in resurfaceRuleIDs)
					{
						var prev = _perRulesInOrderMatchHash.GetOrDefault(ruleID);
						var next = newPerRulesInOrderMatchHash.GetOrDefault(ruleID);
						wLog2.IfLogging(() =>
						{
							wLog2.Log("CACHED Rule " + ruleID + " was " + (prev == null ? "non-existent" : prev) + "; is now " + (next == null ? "non-existent" : next));
						});
						// A missing entry reads as null, so a rule that appears or disappears
						// counts as changed.
						if (prev != next)
						{
							ruleIDsNeedingRematching = ruleIDsNeedingRematching.Add(ruleID);
						}
					}
					if (!ruleIDsNeedingRematching.IsEmpty)
					{
						wLog2.IfLogging(() =>
						{
							wLog2.Log("CACHED Invalidate rules: " + string.Join(", ", ruleIDsNeedingRematching));
						});
						_matchingStore.InvalidateRuleIDsCompletedBackfill(ruleIDsNeedingRematching.ToArray());
					}
				}
				_perRulesInOrderMatchHash = newPerRulesInOrderMatchHash;

				_rulesCacheMatchHash = rulesInOrderMatchHash;

				return rulesInOrder;
			});
			return _rulesInOrder;
		}

		private readonly object _perIPLock = new object();

		private readonly Dictionary<IPAddress, PerIPObservationCollection> _observationsPerIPCollections =
			new Dictionary<IPAddress, PerIPObservationCollection>();
		
		private class PerIPObservationCollection
		{
			private readonly IPAddress _ip;

			private DateTime _oldestTimestampInList = DateTime.MaxValue;
			private DateTime _doNotAcceptOlderThan = DateTime.MinValue;
			private ImmutableList<TObservation> _list = ImmutableList<TObservation>.Empty;
			private readonly object _lock = new object();

			private static readonly object _addressWithEntriesLock = new object();
			private static ImmutableHashSet<IPAddress> _addressesWithEntries = ImmutableHashSet<IPAddress>.Empty;

			public static ImmutableHashSet<IPAddress> AddressesThatHaveEntries
			{
				get { return PerIPObservationCollection._addressesWithEntries; }
			}

			public PerIPObservationCollection(IPAddress ip)
			{
				_ip = ip;
			}

			public void AddRange(IList<TObservation> observations)
			{
				if (observations.Count == 0) return;
				if (observations.Count == 1)
				{
					Add(observations[0]);
					return;
				}

				lock (_lock)
				{
					var oldWasEmpty = _list.IsEmpty;

					var b = _list.ToBuilder();

					var oth =
						observations.Where(o => o.UTCTimestamp >= _doNotAcceptOlderThan)
							.OrderByDescending(o => o.UTCTimestamp).ToArray();
					if (oth.Any())
					{
						var minFound = oth.Min(o => o.UTCTimestamp);
						if (_oldestTimestampInList > minFound)
						{
							_oldestTimestampInList = minFound;
						}
						b.InsertRange(0, oth);

						_list = b.ToImmutable();
						if (oldWasEmpty)
						{
							lock (PerIPObservationCollection._addressWithEntriesLock)
							{
								PerIPObservationCollection._addressesWithEntries = PerIPObservationCollection._addressesWithEntries.Add(_ip);
							}
						}
					}
				}
			}

			public ImmutableList<TObservation> GetEntriesTrimmingEntriesOlderThan(DateTime older)
			{
				lock (_lock)
				{
					_doNotAcceptOlderThan = older;
					if (_oldestTimestampInList < _doNotAcceptOlderThan)
					{
						var oldWasEmpty = _list.IsEmpty;

						_list = _list.RemoveAll(o => o.UTCTimestamp < _doNotAcceptOlderThan);

						var newWasEmpty = _list.IsEmpty;
						if (!oldWasEmpty && newWasEmpty)
						{
							lock (PerIPObservationCollection._addressWithEntriesLock)
							{
								PerIPObservationCollection._addressesWithEntries = PerIPObservationCollection._addressesWithEntries.Remove(_ip);
							}
						}
					}
					return _list;
				}
			}

			public void Add(TObservation newObservation)
			{
				lock (_lock)
				{
					var oldWasEmpty = _list.IsEmpty;

					var ts = newObservation.UTCTimestamp;

					if (ts < _doNotAcceptOlderThan)
					{
						return;
					}

					if (ts < _oldestTimestampInList)
					{
						_oldestTimestampInList = ts;
					}

					_list = _list.Insert(0, newObservation);

					if (oldWasEmpty)
					{
						lock (PerIPObservationCollection._addressWithEntriesLock)
						{
							PerIPObservationCollection._addressesWithEntries = PerIPObservationCollection._addressesWithEntries.Add(_ip);
						}
					}
				}
			}
		}

		protected class CacheIPAddressChanges
		{
			/// <summary>
			/// IPAddressComparer is used, so the same address noted twice is kept once.
			/// </summary>
			private ImmutableHashSet<IPAddress> _changedIPAddresses = ImmutableHashSet<IPAddress>.Empty.WithComparer(IPAddressComparer.Instance);
			public void NoteChanges(IPAddress ip)
			{
				_changedIPAddresses = _changedIPAddresses.Add(ip);
			}

			public ImmutableHashSet<IPAddress> ChangedIPAddresses
			{
				get { return _changedIPAddresses; }
			}
		}

		internal class OrderedRule
		{
			/// <summary>
			/// Pairs a rule with its ID and match hash, the unit that cache reads and writes are
			/// keyed by. ToString is used in cache log lines.
			/// </summary>
			private readonly Guid _ruleID;
			private readonly TRule _rule;
			private readonly string _matchHash;
			private Dictionary<string, string> _conditionEntriesTemplate;

			public OrderedRule(
				Guid ruleID,
				TRule rule,
				string matchHash
			)
			{
				_ruleID = ruleID;
				_rule = rule;
				_matchHash = matchHash;
			}

			public Guid RuleID
			{
				get { return _ruleID; }
			}

			public TRule Rule
			{
				get { return _rule; }
			}

			public string MatchHash
			{
				get { return _matchHash; }
			}

			public override string ToString()
			{
				return "<Rule " + _rule.Name + " (" + _ruleID + " " + _matchHash + ")>";
			}

			public void PopulateConditionEntries(
				IDetector<TRule, TObservation> info,
				Dictionary<string, string> conditionEntries
			)
			{
				// The template is built on first use and then reused. Entries from FormatRuleInfo
				// overwrite the three base entries when they share a key. Values are copied into
				// the caller's dictionary on every call, so a caller's later additions do not
				// touch the template.
				var p = LazyInitializer.EnsureInitialized(ref _conditionEntriesTemplate, () =>
				{
					var entries = new Dictionary<string, string>();

					if (Rule != null)
					{
						entries["TriggerWindow"] = Rule.TriggerWindow.ToString();
						entries["OccurrencesCount"] = Rule.OccurrencesCount.ToString();
						entries["LockoutTime"] = Rule.LockoutDuration.ToString();
						var formattedRule = info.FormatRuleInfo(Rule);
						if (formattedRule != null && formattedRule.Any())
						{
							foreach (var i in formattedRule)
							{
								entries[i.Key] = i.Value;
							}
						}
					}
					return entries;
				});

				foreach (var kvp in p)
				{
					conditionEntries[kvp.Key] = kvp.Value;
				}
			}
		}

		protected class ObservationDetectorNewBaseInfo
		{
			/// <summary>
			/// Holds an end date together with the triggers behind it; each trigger records a rule,
			/// a time and the observations involved.
			/// </summary>
			private readonly DateTime _endDate;
			private readonly Trigger[] _triggers;

			public ObservationDetectorNewBaseInfo(
				DateTime endDate,
				Trigger[] triggers
			)
			{
				_endDate = endDate;
				_triggers = triggers;
			}

			public DateTime EndDate
			{
				get { return _endDate; }
			}

			public Trigger[] Triggers
			{
				get { return _triggers; }
			}

			public class Trigger
			{
				private readonly DateTime _timeUTC;
				private readonly TRule _rule;
				private TObservation[] _observations;

				public Trigger(
					DateTime timeUTC,
					TRule rule,
					TObservation[] observations
				)
				{
					_timeUTC = timeUTC;
					_rule = rule;
					_observations = observations;
				}

				public TObservation[] Observations
				{
					get { return _observations; }
				}

				public TRule Rule
				{
					get { return _rule; }
				}

				public DateTime TimeUTC
				{
					get { return _timeUTC; }
				}
			}
		}

		private string _rulesCacheMatchHash = null;
		private bool _rulesCacheMatchHashChanged = false;

		private ImmutableList<OrderedRule> _rulesInOrder = null;

		private ImmutableDictionary<Guid, string> _perRulesInOrderMatchHash = null;

		private int _manyObservationsIteration = 0;

		private readonly DetectorInfoAdapter<TRule, TObservation> _adapter;

		public void RulesChanged()
		{
			// Clearing the list forces GetOrderedRules to rebuild and compare hashes on its next
			// call, which the scheduled reconsideration makes.
			_rulesInOrder = null;
			ReconsiderAfterChangedParameters();
		}

		public void UpdateReportingToken(string detectorReportingToken)
		{
			_listener.UpdateReportingToken(detectorReportingToken);
		}

		private MatchingStore _matchingStore;

		public void AdjustRDPSpecialDetector2008Settings(bool settingsEnableTrafficBasedRDPDetection, ushort settingsRDPPort)
		{
			// Applies only on Windows versions the RDP special detector supports. The values go to
			// its shared instance rather than to this engine.
			if (!RDPSpecialDetectorManager.HasRightWindowsVersionToUseSpecialDetector) return;
			var rdp2008Adjustments = RDPSpecialDetectorManager.Shared;
			rdp2008Adjustments.Enabled = settingsEnableTrafficBasedRDPDetection;
			rdp2008Adjustments.RdpPort = settingsRDPPort;
		}

		private bool _hasRecalculatedCacheOnce = false;

		private bool ProcessAllObservations()
		{
			var hasMadeChanges = false;

			return hasMadeChanges;
		}

		public static TimeSpan ObservationDurationForConsideration
		{
			get { return _observationDurationForConsideration; }
		}

		private static readonly TimeSpan _observationDurationForConsideration =
			ObservationDuration.ObservationDurationForConsiderationForQuerying;

		private PerIPObservationCollection GetPerIP(IPAddress ipAddress)
		{
			return null;
		}

		protected bool _resetFailCountOnSuccessfulLogin = false;

		private bool _hasRecalculatedBansFirst = false;

		private static int _inserts = 0;

		private static bool Attempt(string descr, Func<bool> op, bool failWith)
		{
			try
			{
				return op();
			}
			catch (Exception e)
			{
				wLog2.Log($"Failed {descr} (failing with {failWith}): {e}", 2);
				return failWith;
			}
		}

		bool ProcessObservationsForIP(
			IPAddress ipAddress, string reasonForReevaluation,
			IDetectorBanResultBagMutation resultBagMutation)
		{
			return false;
		}

		private BlockCondition[] GetBlockConditions(ObservationDetectorNewBaseInfo.Trigger[] triggers)
		{
			var blockConditions = new List<BlockCondition>();
			foreach (var t in triggers)
			{
				var conditionEntries = new Dictionary<string, string>
				{
					{"TriggerWindow", t.Rule.TriggerWindow.ToString()},
					{"OccurrencesCount", t.Rule.OccurrencesCount.ToString()},
					{"LockoutTime", t.Rule.LockoutDuration.ToString()}
				};
				if (t.Rule != null)
				{
					var formattedRule = _info.FormatRuleInfo(t.Rule);
					if (formattedRule != null && formattedRule.Any())
					{
						foreach (var i in formattedRule)
						{
							conditionEntries[i.Key] = i.Value;
						}
					}
				}

				if (t.Observations != null && t.Observations.Any())
				{
					conditionEntries["PreviousObservations"] =
						string.Join(Environment.NewLine,
							t.Observations.Select(wo =>
								"\t" + _info.FormatObservationInfoBrief(wo)));
				}

				blockConditions.Add(new BlockCondition(
					_info.DetectorType,
					t.Rule.Name,
					conditionEntries,
					t.Observations.Select(o => _adapter.ToIDetectorObservation(o))
				));
			}
			
			return blockConditions.ToArray();
		}

		protected void RunWithoutConflictingWithEventProcessing(string description, Action act)
		{
			// Queues work on this engine's EventLoopScheduler, which runs scheduled actions one
			// after another on a single thread, so scheduled batches, pardons, expired bans, rule
			// changes and cleanup never overlap. The GUID in the name ties the schedule, run and
			// done log lines together. The two stopwatches report queue delay and run time.
			var name = "[" + Guid.NewGuid() + "] " + description;
			var sw = Stopwatch.StartNew();
			wLog2.IfLogging(() =>
			{
				wLog2.Log($"$EL schedule {name}");
			});
			_eventLoopScheduler.Schedule(() =>
			{
				var swDur = Stopwatch.StartNew();
				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$EL run {name} (started {sw.Elapsed} after scheduling)");
				});
				act();
				wLog2.IfLogging(() =>
				{
					wLog2.Log($"$EL done running {name} (took {swDur.Elapsed}; {sw.Elapsed} after scheduling)");
				});
			});
		}

		public void ReconsiderAfterExpiredBan(BanInstruction[] banInstructions)
		{
			// Only single-address bans are reconsidered here; range bans whose first and last
			// addresses differ are left out.
			RunWithoutConflictingWithEventProcessing("reconsider after expired bans (x" + banInstructions.Length + ")",
				() =>
				{
					var hasMadeChanges = false;
					var expiredIPAddresses =
						banInstructions.Where(bi => bi.IPRange.FirstAddress.Equals(bi.IPRange.LastAddress))
							.Select(bi => bi.IPRange.FirstAddress).ToArray();

					using (var bag = _currentlyDeemedAsBlocked.Mutate())
					{
						foreach (var ipAddress in expiredIPAddresses)
						{
							var result = ProcessObservationsForIP(
								ipAddress: ipAddress,
								reasonForReevaluation: $"Expired ban involving {ipAddress}",
								resultBagMutation: bag
							);
							hasMadeChanges |= result;
						}
					}
					
					// Afterwards, triggered rules whose ban end has passed are removed from the
					// cache, whatever the per-address results were.
					RecalculateCachePruneExpiredBans(banInstructions);
					
					if (hasMadeChanges)
					{
						wLog2.IfLogging(() =>
						{
							wLog2.Log("REGULAR PIPELINE: CHANGES MADE");
						});
					}
				});
		}

		private void RecalculateCachePruneExpiredBans(BanInstruction[] banInstructions)
        {
        	// Removes triggered rules that have expired by now. If any changed, the cached bag is
        	// rebuilt for those addresses; otherwise only the phase returns to Idle.
        	ChangeMatchingPhase(MatchingPhase.Matching);

			var changeTracker = _matchingStore.MakeTriggeredRuleChangeTracker();
			_matchingStore.RemoveExpiredRuleTriggered(DateTime.UtcNow, changeTracker);

			if (changeTracker.HasChanges)
			{
				wLog2.IfLogging(() =>
				{
					wLog2.Log("CACHED PIPELINE: CHANGES MADE");
				});
			    ReanimateBansFromCachedTriggeredRules(changeTracker.ChangesForIPAddresses);
			}
			else
			{
				ChangeMatchingPhase(MatchingPhase.Idle);
			}
        }

		public void ReconsiderAfterPardons(IPAddress[] pardonAddresses)
		{
			RunWithoutConflictingWithEventProcessing("Reconsider after pardons (x" + pardonAddresses.Length + ")",
				() =>
				{
					var hasMadeChanges = false;
					_engineEnvironment.Log("Reconsidering addresses after pardon: " +
					                      string.Join(", ", pardonAddresses.Cast<object>()));

					// Pardoned addresses are re-evaluated one by one, and then all their cached
					// matches are removed.
					using (var bag = _currentlyDeemedAsBlocked.Mutate())
					{
						foreach (var ipAddress in pardonAddresses)
						{
							var result = ProcessObservationsForIP(
								ipAddress: ipAddress,
								reasonForReevaluation: $"Pardon for {ipAddress}",
								resultBagMutation: bag
							);
							_engineEnvironment.Log($"Changed {result} after {ipAddress}");
							hasMadeChanges |= result;
						}
					}

					RecalculateCachePrunePardonedIPAddresses(pardonAddresses);
					
					if (hasMadeChanges)
					{
						wLog2.IfLogging(() =>
						{
							wLog2.Log("REGULAR PIPELINE: CHANGES MADE");
						});
					}
				});
		}

		private void RecalculateCachePrunePardonedIPAddresses(IPAddress[] pardonAddresses)
        {
        	ChangeMatchingPhase(MatchingPhase.Matching);

			var rulesInOrder = GetOrderedRules();
			var ipAddressesStr = pardonAddresses.Select(IPInterning.ToString).ToArray();

			var changeTracker = _matchingStore.MakeTriggeredRuleChangeTracker();
			// If removing these addresses' matches changed any triggered rule, the cached bag is
			// rebuilt for the changed addresses; otherwise only the phase returns to Idle.
			_matchingStore.RemoveMatchesForIPAddresses(ipAddressesStr, changeTracker);

			if (changeTracker.HasChanges)
			{
				wLog2.IfLogging(() =>
				{
					wLog2.Log("CACHED PIPELINE: CHANGES MADE");
				});
			    ReanimateBansFromCachedTriggeredRules(changeTracker.ChangesForIPAddresses);
			}
			else
			{
				ChangeMatchingPhase(MatchingPhase.Idle);
			}
        }

		public void ReconsiderAfterChangedParameters()
		{
			// Settings are reread first so the reset flag is current, then the rule list is
			// cleared and rebuilt, which compares match hashes. When the combined hash changed,
			// the cached bag is replaced by a fresh empty one and the cache is primed again. That
			// priming backfills invalidated rules and announces the bans anew.
			RunWithoutConflictingWithEventProcessing("Reconsider after changed parameters", () =>
			{
				ReadResetOnSuccess();
				InvalidateRulesBecauseOfResetOnSuccessChange();
				var interlockedOrderedRules = GetOrderedRules();

				var hasMadeChanges = ProcessAllObservations();

				if (_rulesCacheMatchHashChanged)
				{
					_rulesCacheMatchHashChanged = false;
					wLog2.IfLogging(() =>
					{
						wLog2.Log("CACHED rules have changed...");
					});
					// Resetting these makes the next recalculation reanimate bans even if no
					// trigger changed.
					_hasRecalculatedCacheOnce = false;
					_hasRecalculatedBansFirst = false;
					_cachedCurrentlyDeemedAsBlocked = new DetectorBanResultBag(reportableBans: true);
					_cachedCurrentlyDeemedAsBlockedIsFresh = true;
					RecalculateCacheForRules(interlockedOrderedRules);
				}

				if (hasMadeChanges)
				{
					wLog2.IfLogging(() =>
					{
						wLog2.Log("REGULAR PIPELINE: CHANGES MADE");
					});
				}
			});
		}

		private void InvalidateRulesBecauseOfResetOnSuccessChange()
		{
			_rulesInOrder = null;
		}

		public BanInstruction[] GetInstructions()
		{
			// Ban instructions come from the cached bag, which is filled only by the reanimation
			// steps.
			return _cachedCurrentlyDeemedAsBlocked.GetDetectorBanResults();
		}

		public string BlockConditionProviderName
		{
			get { return _info.DetectorType; }
		}

		public FormattedCondition AttemptFormatBlockCondition(RadarModels.RBlockCondition condition)
		{
			// Conditions from other providers are not formatted here; null is returned for them.
			if (condition.ProviderName != BlockConditionProviderName) return null;
			return ConditionFormatting.FormatObservationCondition(condition, _info.FriendlyDetectorName, false);
		}

		public virtual void PerformPeriodicalCleanup()
		{
			// Cleanup is queued like every other change, so it cannot run during a batch.
			RunWithoutConflictingWithEventProcessing("Periodical cleanup", () =>
			{
				PeriodicalCleanupWithoutSynchronization();
			});
		}

		private void PeriodicalCleanupWithoutSynchronization()
		{
			// Removes cached matches and successes older than the cache matching window. The
			// addresses that lost rows are then re-evaluated in chunks of 50, and the cached bag
			// is rebuilt if any triggered rule changed. Start calls this directly before any batch
			// exists.
			ChangeMatchingPhase(MatchingPhase.Matching);

			var before = DateTime.UtcNow - ObservationDuration.ObservationDurationForConsiderationCacheMatching;
			wLog2.IfLogging(() =>
			{
				wLog2.Log("CACHE will remove too old observations (before " + before.ToString("yyyy-MM-dd HH:mm:ss") + ")");
			});

			var changeTracker = _matchingStore.MakeTriggeredRuleChangeTracker();
			_matchingStore.ClearOutOldMatchedAndSuccessesBefore(before, changeTracker);

			foreach (var ipChunk in changeTracker.ChangesForIPAddresses.ChunkEnumerable(50))
			{
				// The tracker holds addresses as strings, so they are parsed back before
				// re-evaluation. The same tracker also records the changes from that
				// re-evaluation.
				RecalculateCacheProcessObservationsForBunchOfIPs(
					ipAddresses: ipChunk.Select(IPInterning.TryParse).ToImmutableList(),
					reasonForReevaluation: "CACHE observations to reconsider after removing old observations involving " +
										   string.Join(", ", ipChunk),
					changeTracker: changeTracker);
			}

			wLog2.IfLogging(() =>
			{
				wLog2.Log("CACHE after observations removed, anything changed? " + changeTracker.HasChanges + " (" +
						  string.Join(", ", changeTracker.ChangesForIPAddresses) + ")");
			});

			if (changeTracker.HasChanges)
			{
				wLog2.IfLogging(() =>
				{
					wLog2.Log("CACHE needs to reanimate bans");
				});
				ReanimateBansFromCachedTriggeredRules(changeTracker.ChangesForIPAddresses);
			}

			ChangeMatchingPhase(MatchingPhase.Idle);
		}
	}
}
