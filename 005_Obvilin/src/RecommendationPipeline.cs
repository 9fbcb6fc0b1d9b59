/*
 * Runs a worker that keeps draining queued pipeline operations from a BlockDatabase and applies
 * them to rule sync and block state until shutdown. ApplyConfiguration and AttachRuleSet supply
 * status, configuration and a rule set, and actors are registered before RunPipelineAsync starts.
 * RunPipelineAsync then restores pardon status, binds the block state and IP range buffer, and
 * subscribes to each actor's recommendations. It loops until the shutdown token is cancelled,
 * reading batches of up to 512 rows. Each pass handles the rows, deletes the handled ones, and
 * decides from batch fullness and newer inserts whether to commit the pending read transactions
 * and whether to wait. Actor recommendations become block and pardon records through
 * OnRecommendations, and reload, completion, pardon-request and IP-update events are pushed
 * through subjects and exposed as observables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;

internal sealed class RecommendationPipeline
{
	private ILogger<RecommendationPipeline> _logger;

	private readonly BlockDatabase _database;
	private readonly IBlockedAddressListener _blockedAddressListener;
	private readonly INameResolver _nameResolver;
	private readonly SiteResolverBase _siteResolver;
	private readonly ConsistencyPolicy _consistencyPolicy;
	private readonly NodeCertificateService _nodeCertificateService;
	private readonly EnrollmentClient _enrollmentClient;
	private readonly ICommandGateway _commandGateway;
	private readonly Clock _clock;
	private readonly DiagnosticsSink _diagnostics;
	private readonly ILoggerFactory _loggerFactory;

	/// <summary>
	/// Each stream and subject pair works the same way: the Signal, Publish or Notify method calls
	/// OnNext on the subject, and callers subscribe to the stream. Reload and completion signals
	/// always carry 0, so only their arrival matters.
	/// </summary>
	private readonly IObservable<long> _reloadSignalStream;
	private readonly ISubject<long> _reloadSignalSubject;

	private readonly IObservable<long> _completionStream;
	private readonly ISubject<long> _completionSubject;

	private readonly IObservable<PardonRequest> _pardonRequestStream;
	private readonly ISubject<PardonRequest> _pardonRequestSubject;

	private readonly IObservable<IpUpdate> _ipUpdateStream;
	private readonly ISubject<IpUpdate> _ipUpdateSubject;

	private readonly TransactableDatabase _transactableDatabase;
	private ConditionConverter _conditionConverter;
	private SettingsConfigurationRoot _config;
	private RuleSyncManager _ruleSyncManager;
	private RuleSet2 _ruleSet;
	private StatusRoot _status;
	private BlockStateManager _blockStateManager;
	/// <summary>
	/// Null until the first LL row triggers a recalculation. After that it holds the clock time of
	/// the latest recalculation, which is used to skip LL rows enqueued before it.
	/// </summary>
	private DateTime? _lastRuleMatchingDarkening;
	private readonly ILogger<RecommendationPipeline> _traceLogger;
	private BlockingSettingsService.ClientWorker _clientWorker;
	/// <summary>
	/// Replaced rather than mutated on each RegisterActor, so adding an actor equal to one already
	/// present leaves the set unchanged.
	/// </summary>
	private ImmutableHashSet<ClientRule> _ipActors = ImmutableHashSet<ClientRule>.Empty;
	private readonly IpRangeBuffer _ipRangeBuffer;
	/// <summary>
	/// Running sum of the time spent in TryHandleMessage and in bulk PF releases; it is only read
	/// for log output.
	/// </summary>
	private TimeSpan _totalCalculationTime;
	/// <summary>
	/// Holds the (running, completed, runtime) tuple written by SetRuleMatchingState.
	/// </summary>
	private readonly ObservableValue<(bool, bool, TimeSpan?)?> _ruleMatchingState;
	private readonly ObservableValue<(bool, TimeSpan?)?> _pardonedState;

	internal void SignalReload() => _reloadSignalSubject.OnNext(0);

	internal IObservable<PardonRequest> GetPardonRequests() => _pardonRequestStream;

	internal IObservable<IpUpdate> GetIpUpdates() => _ipUpdateStream;

	internal void PublishIpUpdate(IReadOnlyList<(IPAddress, string, DateTime)> addresses) =>
		_ipUpdateSubject.OnNext(new IpUpdate(addresses));

	internal void NotifyCompletion() => _completionSubject.OnNext(0);

	/// <summary>
	/// checkpointHook travels as the request's OnComplete callback, for whichever subscriber
	/// handles the request.
	/// </summary>
	internal void PublishPardonRequest(IReadOnlyList<string> rawIPs, Action checkpointHook) =>
		_pardonRequestSubject.OnNext(new PardonRequest(rawIPs, checkpointHook));

	internal IObservable<long> GetReloadSignals() => _reloadSignalStream;

	internal IObservable<long> GetCompletionSignals() => _completionStream;

	public TransactableDatabase GetPipeline() => _transactableDatabase;

	/// <summary>
	/// Must run before RunPipelineAsync, which reads _status. Clearing the busy flag here means
	/// status starts out not busy.
	/// </summary>
	internal void ApplyConfiguration(SettingsConfigurationRoot config, StatusRoot status)
	{
		_config = config;
		
		_status = status;
		_status.ReloadInfo.IsRuleMatchingOrIPActorBusy.Update(false);

		GetPipeline().InitialiseExaminationRepository(config, status);
	}

	internal void RegisterActor(ClientRule ipActor) => _ipActors = _ipActors.Add(ipActor);

	/// <summary>
	/// Call this before RunPipelineAsync. That way the new ClientWorker is in the actor set the
	/// loop subscribes to, and RequestCommitAsync and RunPipelineAsync have a worker to use.
	/// </summary>
	internal void AttachRuleSet(RuleSet2 ruleSet)
	{
		_ruleSet = ruleSet;
		_blockStateManager.SetConfiguration(_ruleSet);
		_clientWorker = new BlockingSettingsService.ClientWorker(_ruleSet, _loggerFactory.CreateLogger<BlockingSettingsService.ClientWorker>());
		RegisterActor(_clientWorker);
	}

	public Task<bool> RequestCommitAsync()
	{
		// RunContinuationsAsynchronously keeps awaiting code from running inline inside the
		// worker's callback. TrySetResult ignores any callback after the first.
		var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		_clientWorker.PerformActionOnNextRepeat(result => tcs.TrySetResult(result));

		return tcs.Task;
	}

	public async Task RunPipelineAsync(CancellationToken instructionToShutDown, BlipHostController.ValueNotifier<Detector2> detector, Action serviceReady)
	{
		// A single id for this run, passed to every ReadPendingOperations call.
		Guid runExecutionId = Guid.NewGuid();

		_clientWorker.SignalInstructionToWaitUntilFilledAtLeastOnce(instructionToShutDown);

		_logger.LogTrace("Clearing all temporarily stored known IP pardons from database...");
		IReadOnlyList<(IPAddress, string, DateTime)> allTempKnownIPsWithPardon = _database.EmptyAndGetInmemoryKnownIPPardons();
		// Pardons are grouped by formatted address, and only the newest per address is kept. For
		// example, entries for one address at 10:00 and 11:00 yield one PardonInfo carrying the
		// 11:00 time and that entry's string.
		_status.IPInfo.PardonInfo.ReplaceEntireContents(allTempKnownIPsWithPardon.Select(a => (a, ipAsRaw: IpAddressConverter2.FormatAddress(a.Item1)))
			.GroupBy(a => a.ipAsRaw)
			.ToDictionary(a => a.Key, a =>
			{
				((IPAddress, string, DateTime), string) item = a.OrderByDescending(b => b.Item1.Item3).First();
				return new PardonInfo(a.Key, item.Item1.Item3, item.Item1.Item2);
			}));

		GetPipeline().BindBlockState(_blockStateManager, detector, instructionToShutDown);
		GetPipeline().BindIpRangeBuffer(_ipRangeBuffer, instructionToShutDown);

		// Each rule set change queues an LL row, so a later loop pass schedules a full
		// recalculation. The subscription is disposed once shutdown is requested.
		var disposable = _ruleSet.ObserveChanges()
			.Subscribe(_ => _database.InsertSingleEntry(nameof(PipelinePhaseProgression.LL),
				"Rule set changed at " + _clock.Now().ToString("o"), _clock));

		instructionToShutDown.Register(() => disposable.Dispose());

		// The union of all actors' active addresses, deduplicated, is handed over before the first
		// full recalculation is scheduled.
		var ipActorEnumerable = _ipActors.SelectMany(a => a.GetActiveAddresses()).ToImmutableHashSet();
		_blockStateManager.SetActiveAddresses(ipActorEnumerable);
		_blockStateManager.ScheduleFullRecalculation();

		// Only actors present in _ipActors at this point get subscribed.
		foreach (var ipActor in _ipActors)
		{
			ipActor.ObserveRecommendations().Subscribe(changes => OnRecommendations(ipActor, changes));
		}

		serviceReady();

		// Read transactions pile up here until CommitTransactions pops them inside one database
		// transaction, committing and disposing the most recent first.
		var stackTransactions = new Stack<TransactionStackTransaction>();
		int batchesSkipped = 0;
		// Compared later with GetLastInsertId to tell whether rows were inserted after the last
		// row this loop read.
		long lastPipelineId = _database.GetLastInsertId();

		void CommitTransactions()
		{
			_database.ExecuteInTransaction(null, () =>
			{
				while (stackTransactions.TryPop(out var pending))
				{
					pending.Commit();
					pending.Dispose();
				}
			});
		}

		while (!instructionToShutDown.IsCancellationRequested)
		{
			var batch = _database.ReadPendingOperations(runExecutionId, 512, out var transaction);
			if (transaction != null)
			{
				stackTransactions.Push(transaction);
			}

			// A full batch means more rows may be waiting. This is computed before filtering, so
			// it stays true even when filtering leaves the batch empty.
			bool reachedFetchLimit = batch.Count == 512;

			string qrOperationStatistics = null;

			var timer = ElapsedTimer.StartNew();
			_ipRangeBuffer.CreateBatch();
			if (batch.Count > 0)
			{
				var stringifier = new StringBuilder(batch.Count * 40);

				var messagesToBeDeleted = new List<long>(batch.Count);

				// Taken from the unfiltered batch, so the check against newer inserts counts
				// bulk-released rows as read.
				lastPipelineId = batch.LastOrDefault().id;

				// With more than two rows, PF rows for a real address are pulled out and released
				// in one ReleaseAddresses call. FIELD_TRALLA rows stay for TryHandleMessage, and
				// batches of one or two rows go entirely through TryHandleMessage.
				if (batch.Count > 2)
				{
					List<BlockDatabase.PendingBlockPipelineOperationValues> cleaned = null;
					List<BlockDatabase.PendingBlockPipelineOperationValues> expired = null;
					foreach (var operation in batch)
					{
						if (operation.phase == nameof(PipelinePhaseProgression.PF) && operation.ip != BlockDatabase.FIELD_TRALLA)
						{
							expired ??= new List<BlockDatabase.PendingBlockPipelineOperationValues>();
							expired.Add(operation);

							continue;
						}

						cleaned ??= new List<BlockDatabase.PendingBlockPipelineOperationValues>();
						cleaned.Add(operation);
					}

					if (expired != null && expired.Count > 0)
					{
						var sw = ElapsedTimer.StartNew();
						// Values that fail to parse or span more than one address are left out of
						// the release, but their rows are still deleted below.
						var ips = expired.Select(a => IPRange.ParseOrNull(a.ip))
							.Where(a => a?.IsSingle() ?? false)
							.Select(a => a.StartAddress())
							.ToArray();

						var ipsAsString = string.Join(", ", ips);

						_logger.LogInformation("Accumulated block from phase {Phase}, {Ips} will be blocked",
							nameof(PipelinePhaseProgression.PF), ipsAsString);

						_ruleSyncManager.ReleaseAddresses(ImmutableHashSet.CreateRange(AddressComparer.GetInstance(), ips));

						var elapsed = sw.Elapsed();

						messagesToBeDeleted.AddRange(expired.Select(a => a.id));
						_totalCalculationTime += elapsed;

						_logger.LogInformation("Successfully populated root with {StopwatchDifference}, total Remote Endpoint Block time {TotalCalculationTime} until phase {Phase} for IP {Ip}", elapsed, _totalCalculationTime, nameof(PipelinePhaseProgression.PF), ipsAsString);
					}

					// From here on, batch holds only the remaining rows, so the logged counts and
					// statistics exclude the bulk-released PF rows.
					if (cleaned != null && cleaned.Count > 0)
					{
						batch = cleaned;
					}
					else
					{
						batch = Array.Empty<BlockDatabase.PendingBlockPipelineOperationValues>();
					}
				}

				foreach (var message in batch)
				{
					// Only rows reported as handled are deleted; the others stay in the table.
					if (TryHandleMessage(message))
					{
						messagesToBeDeleted.Add(message.id);
					}

					stringifier.Append($"ID = {message.id}, IP Address = ");
					stringifier.Append(message.ip);
					stringifier.Append(", Phase = ");
					stringifier.AppendLine(message.phase);
				}

				if (messagesToBeDeleted.Count > 0)
					_database.DeleteRecordsByIds(messagesToBeDeleted);

				stringifier.Append("Pipeline calculation queue: ");
				stringifier.Append(batch.Count);

				qrOperationStatistics = stringifier.ToString();
			}

			var elapsedTime = timer.Elapsed();
			var didDatabaseChangeOutsideThisMethod = _database.GetLastInsertId() > lastPipelineId;

			switch (reachedFetchLimit)
			{
				// A full batch commits at once and keeps the busy flag set. The loop then reads
				// again without waiting.
				case true:
				{
					_logger.LogDebug("Saving {BatchCount} operations took {ElapsedTime} [{QrOperationStatistics}]", batch.Count, elapsedTime, qrOperationStatistics);

					CommitTransactions();

					_status.ReloadInfo.IsRuleMatchingOrIPActorBusy.Update(true);

					break;
				}

				// A partial batch while newer rows exist keeps reading without waiting. It commits
				// only on every 64th such pass: the counter runs 1 to 63 without a commit, commits
				// at 64 and resets.
				case false when didDatabaseChangeOutsideThisMethod:
				{
					_logger.LogDebug("Pipeline had changes outside this method. Saving {BatchCount} operations took {ElapsedTime} [{QrOperationStatistics}]", batch.Count, elapsedTime, qrOperationStatistics);

					if (++batchesSkipped is 64)
					{
						_logger.LogDebug("Not saving this time, so that we might discover new block data. Batches already skipped: {BatchesSkipped}", batchesSkipped);

						CommitTransactions();
						batchesSkipped = 0;
					}

					_status.ReloadInfo.IsRuleMatchingOrIPActorBusy.Update(true);

					break;
				}

				// Otherwise the queue is treated as idle. The loop commits, resets the skip
				// counter, clears the busy flag and waits 225 ms before polling again.
				default:
				{
					if (batch.Count > 0)
					{
						_logger.LogDebug("Believe to have reached the idle state, batch size was {BatchCount} took {ElapsedTime} [{QrOperationStatistics}], see transaction below:", batch.Count, elapsedTime, qrOperationStatistics);
					}

					CommitTransactions();
					batchesSkipped = 0;
					_status.ReloadInfo.IsRuleMatchingOrIPActorBusy.Update(false);

					await Task.Delay(TimeSpan.FromMilliseconds(225));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Applies one queued row by phase and returns true when the row may be deleted. PF, DA and LL
	/// always return true, and any other phase returns false. Time is measured with QueryOptions
	/// scopes and added to _totalCalculationTime.
	/// </summary>
	private bool TryHandleMessage(BlockDatabase.PendingBlockPipelineOperationValues value)
	{
		var timing = new QueryOptions();
		var logScope = timing.Root().Begin("Log");
		_logger.LogDebug("Handling pipeline operation {Operation} for {Ip}", value.phase, value.ip);
		logScope.End();

		var darkOutFromKnown = false;
		var now = _clock.Now();
		var enqueuedAt = BlockDatabase.FromTimestamp(value.enqueuedTimestamp);

		switch (value.phase)
		{
			case nameof(PipelinePhaseProgression.PF):
			{
				var scope = timing.Root().Begin("Release");
				// FIELD_TRALLA rows record a blocked range under this phase, with zero duration,
				// instead of releasing an address.
				if (value.ip == BlockDatabase.FIELD_TRALLA)
				{
					_database.RecordBlockedRange(nameof(PipelinePhaseProgression.PF), TimeSpan.Zero, value.instigatorIdentifier, _clock);
					darkOutFromKnown = true;
				}
				else
				{
					IPRange s = IPRange.ParseOrNull(value.ip);
					// Only a parsed single address is released. An unparsable or multi-address
					// value is still reported as handled.
					if (s != null && s.IsSingle())
					{
						_ruleSyncManager.ReleaseAddresses(ImmutableHashSet<IPAddress>.Empty.WithComparer(AddressComparer.GetInstance()).Add(s.StartAddress()));
					}

					darkOutFromKnown = true;
				}

				scope.End();
				break;
			}

			case nameof(PipelinePhaseProgression.DA):
			{
				var scope = timing.Root().Begin("Block");
				if (value.ip == BlockDatabase.FIELD_TRALLA)
				{
					_database.RecordBlockedRange(nameof(PipelinePhaseProgression.DA), TimeSpan.Zero, value.instigatorIdentifier, _clock);
					darkOutFromKnown = true;
				}
				else
				{
					IPRange s = IPRange.ParseOrNull(value.ip);
					// Newly blocked single addresses trigger a reload check only while
					// FeatureFlags.SignalOnNewBlocks is on.
					if (s != null && s.IsSingle() && FeatureFlags.SignalOnNewBlocks)
					{
						SignalIfNewlyBlocked(s.StartAddress());
					}

					darkOutFromKnown = true;
				}

				scope.End();
				break;
			}

			case nameof(PipelinePhaseProgression.LL):
			{
				// Recalculates unless a recalculation already ran after this row was enqueued.
				// With the last one at t=5 s, a row enqueued at t=3 s is only logged, while one
				// enqueued at t=6 s schedules another. The stored value is the current clock time,
				// not the enqueue time.
				if (!_lastRuleMatchingDarkening.HasValue || enqueuedAt >= _lastRuleMatchingDarkening.Value)
				{
					_blockStateManager.ScheduleFullRecalculation();
					_lastRuleMatchingDarkening = now;
				}
				else
				{
					_logger.LogInformation("Rule matching was requested to be redrawn at {ElapsedTime}, but recalculated since {LastRuleMatchingDarkening}", enqueuedAt, _lastRuleMatchingDarkening.Value);
				}

				darkOutFromKnown = true;
				break;
			}
		}

		var total = timing.Root();
		total.End();
		_totalCalculationTime += timing.Root().Elapsed();
		_logger.LogTrace("Handled in {Elapsed}, total calculation time {TotalCalculationTime} with phase {Phase} for IP {Ip} statistics {Statistics}", timing.Root().Elapsed(), _totalCalculationTime, value.phase, value.ip, timing.Describe(false));
		return darkOutFromKnown;
	}

	private void SignalIfNewlyBlocked(IPAddress address)
	{
		// A reload is signalled only when TryRegisterBlockedAddress returns true.
		if (_database.TryRegisterBlockedAddress(address))
		{
			SignalReload();
		}
	}

	public void RequestReload()
	{
		// Queues an LL row rather than recalculating directly; the loop acts on it during a later
		// pass.
		_database.InsertSingleEntry(nameof(PipelinePhaseProgression.LL), "Manual Request", _clock);
	}

	internal StateObservable<(bool, bool, TimeSpan?)?> RuleMatchingState => _ruleMatchingState;

	public void SetRuleMatchingState(bool running, bool completed, TimeSpan? runtimeStatus) =>
		_ruleMatchingState.Update((running, completed, runtimeStatus));

	internal StateObservable<(bool, TimeSpan?)?> PardonedState => _pardonedState;

	public void SetPardonedState(bool running, TimeSpan? runtimeStatus) =>
		_pardonedState.Update((running, runtimeStatus));

	public void SyncPardons(ClientRule ipActor)
	{
		// Actors without a pardon key are skipped. Otherwise only the pardons the actor reports as
		// missing from the stored list are recorded, and nothing is written when there are none.
		string key = ipActor.PardonKey;
		if (key != null)
		{
			IReadOnlyList<string> known = _database.GetPardonedAddresses(key);
			IReadOnlyList<string> unsynced = ipActor.GetUnsyncedPardons(known);
			if (unsynced.Count > 0)
			{
				_database.RecordPardons(key, unsynced, _clock);
			}
		}
	}

	private void OnRecommendations(ClientRule ipActor, IReadOnlyList<PendingChange> changes)
	{
		_logger.LogInformation("Client {Client} reported {Count} changes", ipActor.GetName(), changes.Count);

		var recommendations = new List<BlockDatabase.RecommendedBlockValues>();
		var now = _clock.Now();

		// Only Set and Remove changes are used; changes of any other kind are ignored.
		var setChanges = changes.Where(a => a.GetKind() == ChangeKind.Set).ToArray();
		if (setChanges.Length >= 1)
		{
			foreach (var group in setChanges.GroupBy(a => (a.GetSource(), a.GetRule())))
			{
				_logger.LogInformation("Applying {Count} block recommendations from {Client} for {Source}: {Ranges}",
					group.Count(), ipActor.GetName(), group.Key.Item1, string.Join(", ", group.Select(a => a.Details.GetRange())));

				var (source, rule) = group.Key;
				foreach (var change in group)
				{
					ChangeDetails details = change.Details;
					// Each Set change yields one recommended block, built from that change's own
					// details.
					recommendations.Add(_blockStateManager.BuildRecommendedBlock(source, rule, details.GetTimestamp(), details.GetReason(),
						change.GetRange(), now, details.GetHitCount(), details.GetExpiry()));
				}
			}
		}

		var pardons = new List<(string, string, string)>();
		var removeChanges = changes.Where(a => a.GetKind() == ChangeKind.Remove).ToArray();
		if (removeChanges.Length >= 1)
		{
			foreach (var group in removeChanges.GroupBy(a => (a.GetSource(), a.GetRule())))
			{
				_logger.LogInformation("Applying {Count} pardon recommendations from {Client} for {Source}: {Ranges}",
					group.Count(), ipActor.GetName(), group.Key.Item1, string.Join(", ", group.Select(a => a.GetRange())));

				var (source, rule) = group.Key;
				// Grouping by range collapses repeats, so two Remove changes for the same range,
				// source and rule give one pardon tuple.
				foreach (var rangeGroup in group.GroupBy(a => a.GetRange()))
				{
					pardons.Add((source, rule, rangeGroup.Key.ToString()));
				}
			}
		}

		// Blocks and pardons are applied together in one named transaction, which runs even when
		// both lists are empty.
		_database.ExecuteInTransaction("ApplyRecommendations", () => _blockStateManager.ApplyRecommendations(recommendations, pardons));
	}

	public record struct PardonRequest(IReadOnlyList<string> Targets, Action OnComplete);

	public record struct IpUpdate(IReadOnlyList<(IPAddress, string, DateTime)> Addresses);
}
