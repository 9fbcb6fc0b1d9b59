/*
 * RuleSyncManager matches incoming observation batches against block rules, queues the results and
 * the addresses seen, and later saves them and reprocesses those addresses through the database.
 * RecordBatch does its matching without the lock and queues its output under _syncObj.
 * FlushBatches and FlushAddresses drain those queues. Rule changes are staged in RuleSlot objects
 * and applied by RuleApplicatorLoopCore, which deletes a changed rule's stored results and,
 * outside the final pass, rebuilds them by replaying recent observations. RuleGroupProcessor scans
 * stored hits per address group with a SlidingWindow per rule and address to decide which
 * addresses get a block and when it ends. SetRuleSet, SetConfigRoots and SetCallbacks must run
 * before the methods that use the converter, the settings root and the callbacks.
 */
using MessagePack;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Threading;

internal sealed partial class RuleSyncManager
{
    private ILogger<RuleSyncManager> _logger;
    private readonly BlockDatabase _database;
    private readonly INameResolver _nameResolver;
    private readonly SiteResolverBase _siteResolver;
    private readonly ConsistencyPolicy _consistencyPolicy;
    private readonly Clock _clock;
    private ConditionConverter _conditionConverter;
    /// <summary>
    /// Guards _pendingRuleResults, _allCurrentFlooders and the flood tracker's dictionary, and the
    /// map is replaced under it. RuleApplicatorLoopCore and FlushCycleResults require the caller to
    /// hold it already; Monitor is re-entrant, so the methods they call that lock it again don't
    /// deadlock.
    /// </summary>
    private readonly object _syncObj = new object();
    /// <summary>
    /// Maps each rule id to its slot. The dictionary is immutable and only replaced as a whole, so
    /// RecordBatch can iterate it without the lock and still sees one consistent snapshot.
    /// </summary>
    private ImmutableDictionary<long, RuleSlot> _ruleApplicatorByRuleIdMap = ImmutableDictionary<long, RuleSlot>.Empty;
    /// <summary>
    /// Match results from RecordBatch waiting for FlushBatches to save them; each entry holds, for
    /// one observation, the match kind of every rule evaluated for it.
    /// </summary>
    private ImmutableList<(long observationId, ImmutableDictionary<long, RuleMatchKind> matches, DateTime observedAt, IPAddress senderIpAddress)> _pendingRuleResults = ImmutableList<(long, ImmutableDictionary<long, RuleMatchKind>, DateTime, IPAddress)>.Empty;
    /// <summary>
    /// Every address in a recorded batch since the last FlushAddresses, public or not;
    /// FlushAddresses hands the whole set to ProcessAddresses and clears it.
    /// </summary>
    private ImmutableHashSet<IPAddress> _allCurrentFlooders = ImmutableHashSet<IPAddress>.Empty;
    /// <summary>
    /// The three callbacks are assigned together in SetCallbacks and invoked with ?., so nothing is
    /// sent before that call.
    /// </summary>
    private Action<IReadOnlyList<(long ruleId, long ruleGroupId, ImmutableHashSet<IPAddress> blockedIpAddresses, Dictionary<IPAddress, ProbeResult2> newlyStartedPlaythroughs)>> _transmitNewPlaythroughs;
    private Action<IReadOnlyList<long>> _transmitInvalidatedRuleApplicators;
    private Action<DateTime> _transmitPotentialFlooderDetectionSystemTime;
    /// <summary>
    /// Its dictionary has no locking of its own; RegisterRules and RecordBatch touch it only while
    /// holding _syncObj.
    /// </summary>
    private readonly AddressTracker2 _floodCycleTimingTracker;
    private ArvWrapper _catalog;
    private SettingsConfigurationRoot _settingsConfigurationRoot;
    private ReloadInfoStatusRoot _reloadInfoStatusRoot;
    private BlockStateManager _statusReporter;

    public RuleSyncManager(ILogger<RuleSyncManager> logger, BlockDatabase database, INameResolver nameResolver, SiteResolverBase siteResolver, ConsistencyPolicy consistencyPolicy, Clock clock, DiagnosticsSink diagnostics)
    {
        // With logging disabled in the diagnostics sink, every log call here goes to the null
        // logger, and the flood tracker built below receives the same choice.
        this._logger = diagnostics.IsLoggingEnabled() ? logger : NullLogger<RuleSyncManager>.Instance;
        this._database = database;
        this._nameResolver = nameResolver;
        this._siteResolver = siteResolver;
        this._consistencyPolicy = consistencyPolicy;
        this._clock = clock;
        this._floodCycleTimingTracker = new AddressTracker2(this._logger, clock);
    }

    public Clock GetClock()
    {
        return this._clock;
    }

    internal void SubmitRuleSet()
    {
        // The built-in rule is added only when the current converter has a detector whose
        // definition name equals the property the rule filters on; otherwise nothing is written.
        // _conditionConverter is dereferenced directly, so SetRuleSet must have run.
        if (!this._conditionConverter.GetDetectors().Any(detector => detector.GetDefinition().GetName() == StringTable.GetPropertyName(-1584621546)))
        {
            return;
        }

        // The chain joins six conditions under FilterMode.All. Five test the same detector
        // property with the Invert flag, one of them also with TypeSpecific2. The sixth has no
        // detector and tests the default calendar's name with StringContains.
        Rule rule = Rule.FromNode(
            new ProofChain(
                (CombineKind)FilterMode.All,
                new ConditionComponentMsgPack[]
                {
                    new ServiceConfigRecord(StringTable.GetPropertyName(-1584621546), StringTable.GetPropertyName(-1584620196), (CombineMode)ComparisonOperator.Equals, new RuleValue(StringTable.GetPropertyName(-1584620251)), (ConditionComponentFieldOperatorFlags)(FilterFlags.Invert), null),
                    new ServiceConfigRecord(StringTable.GetPropertyName(-1584621546), StringTable.GetPropertyName(-1584620196), (CombineMode)ComparisonOperator.StringIPAddressContainedRange, new RuleValue(StringTable.GetPropertyName(-1584620225)), (ConditionComponentFieldOperatorFlags)(FilterFlags.Invert), null),
                    new ServiceConfigRecord(StringTable.GetPropertyName(-1584621546), StringTable.GetPropertyName(-1584620196), (CombineMode)ComparisonOperator.StringEndsWith, new RuleValue(StringTable.GetPropertyName(-1584620275)), (ConditionComponentFieldOperatorFlags)(FilterFlags.Invert), null),
                    new ServiceConfigRecord(StringTable.GetPropertyName(-1584621546), StringTable.GetPropertyName(-1584620196), (CombineMode)ComparisonOperator.StringStartsWith, new RuleValue(StringTable.GetPropertyName(-1584620286)), (ConditionComponentFieldOperatorFlags)(FilterFlags.Invert), null),
                    new ServiceConfigRecord(StringTable.GetPropertyName(-1584621546), StringTable.GetPropertyName(-1584620196), (CombineMode)ComparisonOperator.StringContains, new RuleValue(StringTable.GetPropertyName(-1584620251)), (ConditionComponentFieldOperatorFlags)(FilterFlags.Invert | FilterFlags.TypeSpecific2), null),
                    new ServiceConfigRecord(null, DefaultCalendar.GetDefault().GetName(), (CombineMode)ComparisonOperator.StringContains, new RuleValue(StringTable.GetPropertyName(-1584620307)), (ConditionComponentFieldOperatorFlags)(FilterFlags.TypeSpecific2), null),
                }),
            this._conditionConverter);
        this._database.ApplyRule(rule, this._siteResolver, this._consistencyPolicy, -1);
    }

    /// <summary>
    /// SubmitRuleSet, RecordBatch, FlushAddresses and CheckCorrectRuleJson all use the converter
    /// without a null check, so this must be called before any of them.
    /// </summary>
    internal void SetRuleSet(ConditionConverter conditionConverter)
    {
        this._conditionConverter = conditionConverter;
    }

    /// <summary>
    /// UpdateRuleGroups dereferences the settings root, so this must run before it.
    /// </summary>
    internal void SetConfigRoots(SettingsConfigurationRoot settingsConfigurationRoot, ReloadInfoStatusRoot reloadInfoStatusRoot)
    {
        this._settingsConfigurationRoot = settingsConfigurationRoot;
        this._reloadInfoStatusRoot = reloadInfoStatusRoot;
    }

    /// <summary>
    /// Rebuilds each rule's condition through Rule.FromNode with the current converter and compares
    /// the MessagePack JSON of the stored node with that of the rebuilt node. The first difference
    /// throws; an empty dictionary passes.
    /// </summary>
    private void CheckCorrectRuleJson(ImmutableDictionary<long, BlockRule> rules)
    {
        foreach (var ri in rules)
        {
            ConditionComponentMsgPack ruleExpressionNode = ri.Value.GetCondition().ToNode();
            ConditionComponentMsgPack n1 = Rule.FromNode(ruleExpressionNode, this._conditionConverter).ToNode();
            string ruleExpressionJson = MessagePackSerializer.SerializeToJson(ruleExpressionNode);
            string normRuleExpressionJson = MessagePackSerializer.SerializeToJson(n1);
            if (ruleExpressionJson != normRuleExpressionJson)
            {
                throw new Exception(StringTable.GetPropertyName(-1584620317));
            }
        }
    }

    /// <summary>
    /// Applies staged slot changes. Deleted slots lose their stored results and leave the map.
    /// Other changed slots are saved and committed, and outside the final pass their results are
    /// deleted and rebuilt by replay. The first check enforces that the caller holds _syncObj.
    /// </summary>
    private void RuleApplicatorLoopCore(bool isFinal)
    {
        if (!Monitor.IsEntered(this._syncObj))
        {
            throw new InvalidOperationException(StringTable.GetPropertyName(-1584620322));
        }

        ImmutableDictionary<long, RuleSlot> oldDic = this._ruleApplicatorByRuleIdMap;
        ImmutableHashSet<long> purgedProcessingNotifiers = ImmutableHashSet<long>.Empty;
        DateTime now = this._clock.GetUtcNow();

        // Saves results queued under the old definitions first, so they reach the database before
        // any rule's results are deleted below.
        this.FlushBatches(null);

        // Set once any non-empty replay batch has been queued, so the extra flush after the loop
        // runs only when there is something to save.
        bool wasDiffering = false;
        ImmutableList<(long ruleId, BlockRule rule)> updatedRules = ImmutableList<(long, BlockRule)>.Empty;

        foreach (var kvp in oldDic)
        {
            long id = kvp.Key;
            RuleSlot ra = kvp.Value;

            // A slot counts as changed when it has a staged rule or is marked deleted; all other
            // slots are skipped.
            if (ra.HasChanged())
            {
                if (ra.IsDeleted())
                {
                    this._database.DeleteRuleResults(id);
                    this._logger.LogInformation(StringTable.GetPropertyName(-1584620405), id);
                    // Removal from the map is collected here and done after the loop in one
                    // RemoveRange.
                    purgedProcessingNotifiers = purgedProcessingNotifiers.Add(id);
                }
                else
                {
                    BlockRule rule = ra.GetPending();
                    this._database.UpsertRecord(rule, id);
                    // In the final pass the new definition is stored and committed without a
                    // replay, and its existing results stay.
                    if (isFinal)
                    {
                        this._logger.LogInformation(StringTable.GetPropertyName(-1584620418), id);
                    }
                    else
                    {
                        this._database.DeleteRuleResults(id);
                        this._logger.LogInformation(StringTable.GetPropertyName(-1584620405), id);
                        // Replay reaches back block duration plus event window. For example, a 60
                        // minute block and a 10 minute window at 12:00 replay observations from
                        // 10:50.
                        DateTime replayStart = now - (rule.GetBlockDuration() + rule.GetEventWindow());
                        this._logger.LogInformation(StringTable.GetPropertyName(-1584620498), id, replayStart.ToString(StringTable.GetPropertyName(-1584546882)));
                        ElapsedTimer msReloadTotal = ElapsedTimer.StartNew();
                        int processedCount = 0;
                        // Each non-empty replay batch is matched against this rule alone through
                        // RecordBatch, which only queues results; the flush after the loop saves
                        // them.
                        this._database.ReplayObservations(
                            in replayStart,
                            batch =>
                            {
                                if (batch.Count > 0)
                                {
                                    ElapsedTimer msBatch = ElapsedTimer.StartNew();
                                    this.RecordBatch(batch, (id, rule));
                                    TimeSpan tsBatch = msBatch.Elapsed();
                                    processedCount += batch.Count;
                                    this._logger.LogInformation(StringTable.GetPropertyName(-1584620556), batch.Count, tsBatch);
                                    wasDiffering = true;
                                }
                            },
                            this._siteResolver);
                        TimeSpan tsReloadTotal = msReloadTotal.Elapsed();
                        this._logger.LogInformation(StringTable.GetPropertyName(-1584619531), processedCount, tsReloadTotal);
                    }
                    // Commit moves the staged rule to current and clears pending, so the slot no
                    // longer counts as changed. Its priority check passes here because the rule
                    // came from GetPending.
                    ra.Commit(rule);
                    updatedRules = updatedRules.Add((id, rule));
                }
            }
        }

        // Saves the results queued by the replays above.
        if (wasDiffering)
        {
            this.FlushBatches(null);
        }

        if (!purgedProcessingNotifiers.IsEmpty)
        {
            this._transmitInvalidatedRuleApplicators?.Invoke(purgedProcessingNotifiers.ToArray());
            // Removal starts from the snapshot taken on entry.
            this._ruleApplicatorByRuleIdMap = oldDic.RemoveRange(purgedProcessingNotifiers);
        }

        // The final pass publishes the current active blocks and skips ExpireRule.
        if (isFinal)
        {
            this._logger.LogInformation(StringTable.GetPropertyName(-1584619590));
            this.FlushCycleResults();
            return;
        }

        // Each updated rule reprocesses the addresses seen within its block duration plus event
        // window, using its new definition.
        foreach ((long ruleId, BlockRule rule) in updatedRules)
        {
            this.ExpireRule(ruleId, rule);
        }
    }

    /// <summary>
    /// Loads the current active blocks from the database and sends them through the callbacks. The
    /// optional earliest processing time goes first, then the block list. The caller must hold
    /// _syncObj.
    /// </summary>
    private void FlushCycleResults()
    {
        if (!Monitor.IsEntered(this._syncObj))
        {
            throw new InvalidOperationException(StringTable.GetPropertyName(-1584619650));
        }

        this._logger.LogInformation(StringTable.GetPropertyName(-1584619716));

        (List<(long ruleId, long ruleGroupId, ImmutableHashSet<IPAddress> blockedIpAddresses, Dictionary<IPAddress, ProbeResult2> newlyStartedPlaythroughs)> itemsToTransmitNewPlaythroughs, DateTime? minProcTime) = this._database.LoadActiveBlocks();

        // This map only drives the logging below. Blocks for a rule id without a slot are still
        // transmitted, just not logged.
        Dictionary<long, BlockRule> ruleById = this._ruleApplicatorByRuleIdMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.GetCurrent());

        foreach (var (ruleId, _, _, newlyStartedPlaythroughs) in itemsToTransmitNewPlaythroughs)
        {
            if (ruleById.TryGetValue(ruleId, out BlockRule rule))
            {
                this._logger.LogInformation(StringTable.GetPropertyName(-1584619760), ruleId, rule.GetEventCount(), rule.GetEventWindow(), rule.GetBlockDuration());
                this._logger.LogInformation(StringTable.GetPropertyName(-1584619821), ObjectDumper.DumpToString(newlyStartedPlaythroughs));
            }
        }

        if (minProcTime.HasValue)
        {
            this._transmitPotentialFlooderDetectionSystemTime?.Invoke(minProcTime.Value);
        }

        this._transmitNewPlaythroughs?.Invoke(itemsToTransmitNewPlaythroughs);
    }

    /// <summary>
    /// Copies each slot's current rule. A slot created by AddRules and not yet committed has no
    /// current rule, so its id maps to null.
    /// </summary>
    internal ImmutableDictionary<long, BlockRule> SnapshotRules()
    {
        return this._ruleApplicatorByRuleIdMap.ToImmutableDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.GetCurrent()
        );
    }

    /// <summary>
    /// A match is deferred only when the rule needs more than one event and the record is not
    /// active. A rule with event count 1 always gives Matched.
    /// </summary>
    private static bool IsDeferredMatch(BlockRule rule, BlipObservationRecord record)
    {
        return rule.GetEventCount() > 1 && !record.IsActive();
    }

    /// <summary>
    /// Matching runs without the lock. Only the first-seen marking and the queueing step at the
    /// end take _syncObj. With
    /// singleRule set, only that rule is evaluated, which is how replays rebuild one rule's
    /// results.
    /// </summary>
    public void RecordBatch(ImmutableList<(long observationId, BlipObservationRecord record)> batch, (long ruleId, BlockRule rule)? singleRule)
    {
        // Sized for one entry per observation in the batch.
        List<(long, ImmutableDictionary<long, RuleMatchKind>, DateTime, IPAddress)> results = new List<(long, ImmutableDictionary<long, RuleMatchKind>, DateTime, IPAddress)>(batch.Count);
        ImmutableHashSet<IPAddress> addresses = ImmutableHashSet<IPAddress>.Empty;
        ElapsedTimer timer = ElapsedTimer.StartNew();
        Guid batchId = Guid.NewGuid();

        this._logger.LogInformation(StringTable.GetPropertyName(-1584619904), batchId, batch.Count, singleRule?.rule.GetGuid());

        foreach ((long observationId, BlipObservationRecord record) in batch)
        {
            // One view per record, reused for every rule evaluated against it.
            IObservationView view = record.CreateView(this._conditionConverter);
            ImmutableDictionary<long, RuleMatchKind> matches = ImmutableDictionary<long, RuleMatchKind>.Empty;
            // On the single-rule path a disabled or unmatched rule still records None, so a replay
            // writes an explicit result for every observation it reads.
            if (singleRule.HasValue)
            {
                BlockRule rule = singleRule.Value.rule;
                bool matched = rule.IsEnabled() && rule.GetCondition().Matches(view);
                matches = matches.SetItem(singleRule.Value.ruleId, matched ? (IsDeferredMatch(rule, record) ? RuleMatchKind.MatchedPending : RuleMatchKind.Matched) : RuleMatchKind.None);
            }
            else
            {
                // On the full path each observation gets an entry for every rule in the map, None
                // included.
                foreach (KeyValuePair<long, RuleSlot> kvp in this._ruleApplicatorByRuleIdMap)
                {
                    BlockRule rule = kvp.Value.GetCurrent();
                    if (rule.IsEnabled() && rule.GetCondition().Matches(view))
                    {
                        matches = matches.SetItem(kvp.Key, IsDeferredMatch(rule, record) ? RuleMatchKind.MatchedPending : RuleMatchKind.Matched);
                    }
                    else
                    {
                        matches = matches.SetItem(kvp.Key, RuleMatchKind.None);
                    }
                }
            }

            results.Add((observationId, matches, record.GetObservedAtUtc(), record.GetAddress()));
            addresses = addresses.Add(record.GetAddress());
            // Only public addresses reach the tracker, and MarkFirstSeen affects only addresses
            // that RegisterRules already started tracking. The lock is taken per record, so the
            // matching itself stays unlocked.
            if (AddressClassifier.IsPublic(record.GetAddress()))
            {
                lock (this._syncObj)
                {
                    this._floodCycleTimingTracker.MarkFirstSeen(record.GetAddress());
                }
            }
        }

        TimeSpan tsMatch = timer.Elapsed();
        this._logger.LogInformation(StringTable.GetPropertyName(-1584619941), batchId, tsMatch, batch.Count, singleRule?.rule.GetGuid());

        timer = ElapsedTimer.StartNew();
        // Results and addresses are queued in one locked step; nothing reaches the database until
        // FlushBatches.
        lock (this._syncObj)
        {
            this._pendingRuleResults = this._pendingRuleResults.AddRange(results);
            // A builder merges the batch's addresses without creating a new set for each add.
            ImmutableHashSet<IPAddress>.Builder builder = this._allCurrentFlooders.ToBuilder();
            foreach (IPAddress address in addresses)
            {
                builder.Add(address);
            }
            this._allCurrentFlooders = builder.ToImmutable();
        }

        TimeSpan tsQueue = timer.Elapsed();
        this._logger.LogInformation(StringTable.GetPropertyName(-1584623136), batchId, tsQueue, batch.Count, singleRule?.rule.GetGuid());
    }

    /// <summary>
    /// Takes the queued results under the lock and saves them while still holding it, so
    /// RecordBatch's queueing step waits for the database write.
    /// </summary>
    public void FlushBatches(Guid? batchId)
    {
        lock (this._syncObj)
        {
            ImmutableList<(long observationId, ImmutableDictionary<long, RuleMatchKind> matches, DateTime observedAt, IPAddress senderIpAddress)> ruleResultsToSave = this._pendingRuleResults;
            // With nothing queued it returns before FlushAddresses, so queued addresses and the
            // change-tracker notice wait for the next non-empty flush.
            if (ruleResultsToSave.IsEmpty)
            {
                return;
            }

            this._pendingRuleResults = ImmutableList<(long, ImmutableDictionary<long, RuleMatchKind>, DateTime, IPAddress)>.Empty;
            this._logger.LogInformation(StringTable.GetPropertyName(-1584623223), ruleResultsToSave.Count);
            ElapsedTimer timer = ElapsedTimer.StartNew();
            this._database.SaveMatchResults(ruleResultsToSave);
            this._logger.LogInformation(StringTable.GetPropertyName(-1584623261), ruleResultsToSave.Count, timer.Elapsed());
        }

        // Runs after the lock is released. It takes the lock again to process the gathered
        // addresses, then passes the same batch id to the change tracker.
        this.FlushAddresses(batchId);
    }

    public void ExpireRule(long ruleId, BlockRule rule)
    {
        lock (this._syncObj)
        {
            // Uses the same look-back as the replay, block duration plus event window, and passes
            // the rule's event count to the address query.
            DateTime since = this._clock.GetUtcNow() - (rule.GetBlockDuration() + rule.GetEventWindow());
            ImmutableHashSet<IPAddress> addresses = this._database.GetRecentAddresses(in since, rule.GetEventCount());
            this._logger.LogInformation(StringTable.GetPropertyName(-1584623313), ruleId, addresses.Count);
            this.ProcessAddresses(addresses);
        }
    }

    public void FlushAddresses(Guid? batchId)
    {
        lock (this._syncObj)
        {
            // The whole set goes to ProcessAddresses in one call and is cleared afterwards. An
            // empty set returns before the change tracker is notified.
            ImmutableHashSet<IPAddress> floodersToProcess = this._allCurrentFlooders;
            if (floodersToProcess.IsEmpty)
            {
                return;
            }

            this._logger.LogInformation(StringTable.GetPropertyName(-1584623399), floodersToProcess.Count);
            this.ProcessAddresses(floodersToProcess);
            this._allCurrentFlooders = ImmutableHashSet<IPAddress>.Empty;
        }

        // The notice is sent outside the lock, after the addresses have been processed.
        this._conditionConverter.GetChangeTracker().NotifyFlushed(batchId);
    }

    public void ReleaseAddresses(ImmutableHashSet<IPAddress> blockedIpAddresses)
    {
        lock (this._syncObj)
        {
            // The given set is processed as passed under the lock; an empty set is still handed
            // on.
            this._logger.LogInformation(StringTable.GetPropertyName(-1584623463), blockedIpAddresses.Count);
            this.ProcessAddresses(blockedIpAddresses);
        }
    }

    internal static DateTime RoundUpToMinute(DateTime dateTime)
    {
        // The test uses ticks, so any fraction past the minute rounds up. For example, 10:15:00
        // stays, while 10:15:00.0001 and 10:15:20 both become 10:16:00.
        if (dateTime.Ticks % TimeSpan.TicksPerMinute == 0)
        {
            return dateTime;
        }

        // Adds a minute, then drops seconds and smaller parts, keeping Kind. Within the last
        // minute before DateTime.MaxValue the addition throws ArgumentOutOfRangeException.
        DateTime next = dateTime + TimeSpan.FromMinutes(1);
        return new DateTime(next.Year, next.Month, next.Day, next.Hour, next.Minute, 0, next.Kind);
    }

    internal void SetCallbacks(Action<IReadOnlyList<(long ruleId, long ruleGroupId, ImmutableHashSet<IPAddress> blockedIpAddresses, Dictionary<IPAddress, ProbeResult2> newlyStartedPlaythroughs)>> transmitNewPlaythroughs, Action<IReadOnlyList<long>> transmitInvalidatedRuleApplicators, Action<DateTime> transmitPotentialFlooderDetectionSystemTime)
    {
        // Only _transmitNewPlaythroughs is checked, so a call that passed null for it doesn't
        // block a later call.
        if (this._transmitNewPlaythroughs != null)
        {
            throw new InvalidOperationException();
        }

        this._transmitNewPlaythroughs = transmitNewPlaythroughs;
        this._transmitInvalidatedRuleApplicators = transmitInvalidatedRuleApplicators;
        this._transmitPotentialFlooderDetectionSystemTime = transmitPotentialFlooderDetectionSystemTime;
    }

    public ImmutableList<(long observationId, BlipObservationRecord record)> RegisterRules(IReadOnlyList<BlipObservationRecord> records)
    {
        // Names are resolved against _catalog before the lock is taken.
        foreach (BlipObservationRecord record in records)
        {
            record.ResolveName(this._nameResolver, this._catalog);
        }

        lock (this._syncObj)
        {
            // Inserts under the lock and returns the database's (id, record) pairs, the same shape
            // RecordBatch accepts.
            ImmutableList<(long, BlipObservationRecord)> processedEvents = this._database.InsertObservations(records);
            this._logger.LogInformation(StringTable.GetPropertyName(-1584622682), records.Count);

            foreach (BlipObservationRecord record in records)
            {
                if (AddressClassifier.IsPublic(record.GetAddress()))
                {
                    // StartTracking keeps an existing entry, so createdAt is the address's first
                    // registration, the baseline LogAddressStatus measures from.
                    this._floodCycleTimingTracker.StartTracking(record.GetAddress());
                }
            }

            return processedEvents;
        }
    }

    public void SetCatalog(ArvWrapper catalog)
    {
        // RegisterRules reads this when resolving record names.
        this._catalog = catalog;
    }

    public void UpdateRuleGroups(IReadOnlyList<(Guid groupId, string name, long id)> ruleGroups)
    {
        // Replaces all groups, keyed by group Guid; an empty list leaves none. A duplicate Guid
        // makes ToDictionary throw ArgumentException before anything is replaced.
        this._settingsConfigurationRoot.RuleGroups.ReplaceEntireContents(
            ruleGroups.ToDictionary(
                group => group.groupId,
                group => new RuleGroupInfo(group.groupId, group.name, group.id)));
    }

    public void SetStatusReporter(BlockStateManager statusReporter)
    {
        this._statusReporter = statusReporter;
    }

    private static RuleInfo ToRuleInfo(KeyValuePair<long, BlockRule> entry)
    {
        BlockRule rule = entry.Value;
        // Durations are cast to whole minutes, so 90.5 minutes becomes 90. The condition is stored
        // as MessagePack bytes and the kind as a byte.
        return new RuleInfo(
            rule.GetGuid(),
            rule.GetName(),
            rule.IsEnabled(),
            (int)rule.GetEventWindow().TotalMinutes,
            (int)rule.GetBlockDuration().TotalMinutes,
            rule.GetEventCount(),
            MessagePackSerializer.Serialize<ConditionComponentMsgPack>(rule.GetCondition().ToNode()),
            (byte)rule.GetKind(),
            rule.GetRuleGroupGuid(),
            rule.GetRuleGroupId(),
            rule.IsBuiltIn());
    }

    /// <summary>
    /// Holds a rule's committed definition and at most one staged replacement. Commit and
    /// PromoteRules compare rules only by priority.
    /// </summary>
    private sealed class RuleSlot
    {
        private readonly long _slotId;
        private BlockRule _current;
        private BlockRule _pending;
        private bool _isDeleted;

        public RuleSlot(long slotId)
        {
            this._slotId = slotId;
        }

        public long GetSlotId()
        {
            return this._slotId;
        }

        public BlockRule GetCurrent()
        {
            return this._current;
        }

        public BlockRule GetPending()
        {
            return this._pending;
        }

        public bool IsDeleted()
        {
            return this._isDeleted;
        }

        public int? GetCurrentPriority()
        {
            return this.GetCurrent()?.GetPriority();
        }

        public int? GetPendingPriority()
        {
            return this.GetPending()?.GetPriority();
        }

        public void StagePending(BlockRule rule)
        {
            this._pending = rule;
        }

        public void MarkDeleted()
        {
            this._isDeleted = true;
        }

        /// <summary>
        /// True when the staged rule has a priority or the slot is marked deleted;
        /// RuleApplicatorLoopCore acts only on such slots.
        /// </summary>
        public bool HasChanged()
        {
            return this.GetPendingPriority().HasValue || this.IsDeleted();
        }

        public void Commit(BlockRule rule)
        {
            // The rule committed must have the staged rule's priority. A slot with nothing staged
            // has a null pending priority, so committing to it throws.
            if (rule.GetPriority() != this.GetPendingPriority())
            {
                throw new InvalidOperationException(StringTable.GetPropertyName(-1584620042));
            }

            this._current = rule;
            this._pending = null;
        }
    }

    /// <summary>
    /// One hit inside a SlidingWindow. Its id goes into the ProbeResult2 hit list, and its allowed
    /// flag decides the result's anyAllowed value.
    /// </summary>
    private readonly struct HitKey
    {
        private readonly long _hitId;
        private readonly bool _allowed;

        public HitKey(long hitId, bool allowed)
        {
            this._hitId = hitId;
            this._allowed = allowed;
        }

        public long GetHitId()
        {
            return this._hitId;
        }

        public bool GetAllowed()
        {
            return this._allowed;
        }
    }

    /// <summary>
    /// Applies definition changes to slots by id. RuleDefinitions must hold every id passed in, and
    /// RuleStates every id given to PromoteRules or MarkRulesDeleted; otherwise the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private sealed class RuleStateStore
    {
        public ImmutableDictionary<long, RuleSlot> RuleStates;
        public ImmutableDictionary<long, BlockRule> RuleDefinitions;

        internal void PromoteRules(IReadOnlyList<long> ruleIds)
        {
            foreach (long ruleId in ruleIds)
            {
                RuleSlot slot = this.RuleStates[ruleId];
                BlockRule rule = this.RuleDefinitions[ruleId];
                // Same priority as the committed rule commits at once with no replay. For example,
                // current priority 3 and definition 3 commit directly; definition 4 is only
                // staged. A staged rule already at that priority is left alone.
                if (slot.GetCurrentPriority() == rule.GetPriority())
                {
                    if (slot.GetPendingPriority() != rule.GetPriority())
                    {
                        slot.StagePending(rule);
                        slot.Commit(rule);
                    }
                }
                else
                {
                    // Staged only; RuleApplicatorLoopCore later saves it and replays its results.
                    slot.StagePending(rule);
                }
            }
        }

        internal void MarkRulesDeleted(IReadOnlyList<long> ruleIds)
        {
            foreach (long ruleId in ruleIds)
            {
                this.RuleStates[ruleId].MarkDeleted();
            }
        }

        internal void AddRules(IReadOnlyList<long> ruleIds)
        {
            // Each id gets a new slot with only a staged rule, replacing any slot already under
            // that id.
            ImmutableDictionary<long, RuleSlot>.Builder builder = this.RuleStates.ToBuilder();
            foreach (long ruleId in ruleIds)
            {
                RuleSlot slot = new RuleSlot(ruleId);
                BlockRule rule = this.RuleDefinitions[ruleId];
                slot.StagePending(rule);
                builder[ruleId] = slot;
            }
            this.RuleStates = builder.ToImmutable();
        }
    }

    /// <summary>
    /// A ring buffer of the last capacity samples. It reports full when it holds capacity samples
    /// whose times span no more than span.
    /// </summary>
    private sealed class SlidingWindow<T>
    {
        private readonly int _capacity;
        private readonly TimeSpan _span;
        private readonly (T value, DateTime time)[] _samples;
        private DateTime? _lastTime;
        private DateTime? _firstTime;
        private int _lastIndex = -1;

        public SlidingWindow(int capacity, TimeSpan span)
        {
            this._capacity = capacity;
            this._span = span;
            this._samples = new (T, DateTime)[capacity];
        }

        public IReadOnlyList<(T value, DateTime time)> GetSamplesIfFull()
        {
            if (this._firstTime.HasValue && this._lastTime.HasValue)
            {
                // _firstTime and _lastTime are the times of the earliest and latest added samples
                // still held. Because samples arrive newest first, firstTime minus lastTime is the
                // window's width.
                if (this._lastIndex >= this._capacity - 1 && this._firstTime.Value - this._lastTime.Value <= this._span)
                {
                    List<(T, DateTime)> samples = new List<(T, DateTime)>(this._capacity);
                    // Returns the held samples in the order added. For example, capacity 3 after
                    // five adds reads indexes 2, 3 and 4, which land in slots 2, 0 and 1.
                    for (int i = this._lastIndex - (this._capacity - 1); i <= this._lastIndex; i++)
                    {
                        samples.Add(this._samples[i % this._capacity]);
                    }
                    return samples;
                }
            }

            return null;
        }

        public bool TryAddSample(T value, DateTime time)
        {
            // Times must not increase, so the caller must feed samples newest first.
            if (this._lastTime.HasValue && time > this._lastTime.Value)
            {
                throw new ArgumentException(null, StringTable.GetPropertyName(-1584620213));
            }

            this._lastIndex++;
            if (this._lastIndex >= this._capacity)
            {
                // On wrap _firstTime moves to the sample that becomes the earliest retained one.
                // For example, with capacity 3 and times 10, 8, 5, adding 3 sets firstTime to 8
                // and overwrites 10, leaving a width of 5.
                int oldestIndex = (this._lastIndex - (this._capacity - 1)) % this._capacity;
                this._firstTime = this._samples[oldestIndex].time;
            }

            this._samples[this._lastIndex % this._capacity] = (value, time);
            this._lastTime = time;
            if (!this._firstTime.HasValue)
            {
                this._firstTime = time;
            }

            // The same test as GetSamplesIfFull, so a true here means GetSamplesIfFull returns a
            // list.
            return this._lastIndex >= this._capacity - 1 && this._firstTime.Value - this._lastTime.Value <= this._span;
        }
    }

    /// <summary>
    /// Records, per address, when registration started tracking it and when a recorded batch first
    /// included it, and logs those once. The 2048 is an initial capacity, not a limit.
    /// </summary>
    private sealed class AddressTracker2
    {
        private readonly ILogger _logger;
        private readonly Clock _clock;
        private readonly Dictionary<IPAddress, AddressEntry> _entries = new Dictionary<IPAddress, AddressEntry>(2048);

        public AddressTracker2(ILogger logger, Clock clock)
        {
            this._logger = logger;
            this._clock = clock;
        }

        public void StartTracking(IPAddress address)
        {
            // An existing entry is kept, so createdAt stays at the first call.
            if (!this._entries.TryGetValue(address, out AddressEntry _))
            {
                this._entries[address] = new AddressEntry(address, this._clock.GetUtcNow());
            }
        }

        public void MarkFirstSeen(IPAddress address)
        {
            if (this._entries.TryGetValue(address, out AddressEntry entry))
            {
                DateTime now = this._clock.GetUtcNow();
                entry.SetFirstSeenIfUnset(in now);
            }
        }

        public void LogAddressStatus(IPAddress address)
        {
            if (this._entries.TryGetValue(address, out AddressEntry entry))
            {
                DateTime now = this._clock.GetUtcNow();
                // The first report wins; later calls for the same address log nothing.
                if (entry.TryMarkReported(in now))
                {
                    // If no batch ever marked the address, firstSeen is null, and so is firstSeen
                    // minus createdAt.
                    DateTime? firstSeen = entry.GetFirstSeen();
                    DateTime createdAt = entry.GetCreatedAt();
                    this._logger.LogInformation(
                        StringTable.GetPropertyName(-1584620154),
                        address,
                        createdAt.ToString(StringTable.GetPropertyName(-1584546882)),
                        firstSeen?.ToString(StringTable.GetPropertyName(-1584546882)),
                        firstSeen - createdAt,
                        now.ToString(StringTable.GetPropertyName(-1584546882)),
                        now - createdAt);
                }
            }
        }

        internal sealed class AddressEntry
        {
            private readonly IPAddress _address;
            private readonly DateTime _createdAt;
            private DateTime? _firstSeen;
            private DateTime? _reportedAt;

            public AddressEntry(IPAddress address, DateTime createdAt)
            {
                this._address = address;
                this._createdAt = createdAt;
            }

            public DateTime GetCreatedAt()
            {
                return this._createdAt;
            }

            public DateTime? GetFirstSeen()
            {
                return this._firstSeen;
            }

            public DateTime? GetReportedAt()
            {
                return this._reportedAt;
            }

            public void SetFirstSeenIfUnset(in DateTime time)
            {
                if (!this._firstSeen.HasValue)
                {
                    this._firstSeen = time;
                }
            }

            public bool TryMarkReported(in DateTime time)
            {
                if (!this._reportedAt.HasValue)
                {
                    this._reportedAt = time;
                    return true;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// The caller fills the public fields. ProcessGroups appends one result per rule and group, and
    /// lowers nextExpiry to the earliest block end found.
    /// </summary>
    private sealed class RuleGroupProcessor
    {
        public ImmutableHashSet<IPAddress>[] addressGroups;
        public RuleSyncManager owner;
        public List<(BlockRule rule, long ruleId)> pendingRules;
        public DateTime currentTime;
        public DateTime? nextExpiry;
        public List<(long ruleId, long ruleGroupId, ImmutableHashSet<IPAddress> blockedIpAddresses, Dictionary<IPAddress, ProbeResult2> newlyStartedPlaythroughs)> results;

        internal void ProcessGroups()
        {
            foreach (ImmutableHashSet<IPAddress> addresses in this.addressGroups)
            {
                // Windows start fresh for each group; keying by rule id as well keeps the rules'
                // windows apart.
                Dictionary<(long ruleId, IPAddress address), SlidingWindow<HitKey>> windows = new Dictionary<(long, IPAddress), SlidingWindow<HitKey>>();
                this.owner._logger.LogInformation(StringTable.GetPropertyName(-1584620615), addresses.Count);

                foreach ((BlockRule rule, long ruleId) in this.pendingRules)
                {
                    Dictionary<IPAddress, ProbeResult2> matched = new Dictionary<IPAddress, ProbeResult2>(AddressComparer.GetInstance());
                    HashSet<IPAddress> suppressed = new HashSet<IPAddress>(AddressComparer.GetInstance());
                    // Hits older than block duration plus event window can't start a block that is
                    // still running.
                    DateTime windowStart = this.currentTime - (rule.GetBlockDuration() + rule.GetEventWindow());
                    this.owner._logger.LogInformation(StringTable.GetPropertyName(-1584620722), ruleId, rule.GetEventCount(), rule.GetEventWindow(), rule.GetBlockDuration(), windowStart);

                    this.owner._database.ScanObservations(
                        in windowStart,
                        ruleId,
                        rule.GetKind(),
                        addresses,
                        (hits, decision) =>
                        {
                            if (hits.Count > 0)
                            {
                                // Hits must come newest first, since TryAddSample throws on a
                                // later time. That order also lets the scan stop at the first hit
                                // older than windowStart.
                                foreach ((long hitId, DateTime observedAt, IPAddress address, bool allowed) in hits)
                                {
                                    // An address already matched or suppressed for this rule takes
                                    // no more samples.
                                    if (!matched.ContainsKey(address) && !suppressed.Contains(address))
                                    {
                                        if (observedAt < windowStart)
                                        {
                                            this.owner._logger.LogInformation(StringTable.GetPropertyName(-1584620856), observedAt, windowStart);
                                            decision.Stop();
                                            return;
                                        }

                                        HitKey key = new HitKey(hitId, allowed);
                                        if (!windows.TryGetValue((ruleId, address), out SlidingWindow<HitKey> window))
                                        {
                                            window = new SlidingWindow<HitKey>(rule.GetEventCount(), rule.GetEventWindow());
                                            windows[(ruleId, address)] = window;
                                        }

                                        // For example, with count 3, a 5 minute window and a 30
                                        // minute block, hits at 12:04:30, 12:03 and 12:01 span 3.5
                                        // minutes and fill the window. The end is then 12:04:30
                                        // plus 30 minutes rounded up, giving 12:35.
                                        if (window.TryAddSample(key, observedAt))
                                        {
                                            IReadOnlyList<(HitKey value, DateTime time)> samples = window.GetSamplesIfFull();
                                            DateTime firstTime = samples[0].time;
                                            DateTime lastTime = samples.Last().time;
                                            bool anyAllowed = samples.Any(sample => sample.value.GetAllowed());
                                            DateTime endTime = RoundUpToMinute(firstTime + rule.GetBlockDuration());

                                            // A block that would already have ended by currentTime
                                            // is not reported, and the address is dropped for this
                                            // rule. In the example, a currentTime of 12:40
                                            // suppresses it and 12:20 matches it.
                                            if (endTime <= this.currentTime)
                                            {
                                                suppressed.Add(address);
                                            }
                                            else
                                            {
                                                ProbeResult2 result = new ProbeResult2(ruleId, firstTime, endTime, samples.Select(sample => sample.value.GetHitId()).ToArray(), address, anyAllowed, lastTime);
                                                matched[address] = result;
                                                // nextExpiry keeps the earliest end across all
                                                // groups and rules in this run.
                                                if (!this.nextExpiry.HasValue || result.GetEndTime() < this.nextExpiry.Value)
                                                {
                                                    this.nextExpiry = result.GetEndTime();
                                                }

                                                // Once every address in the group has a block, the
                                                // scan stops early.
                                                if (matched.Count == addresses.Count)
                                                {
                                                    decision.Stop();
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });

                    // Stored blocks for this rule and group are replaced by matched. The result
                    // lists the whole group, so unmatched addresses are included with no entry.
                    this.owner._database.ReplaceAddressGroups(ruleId, addresses, matched, this.owner._clock);
                    this.results.Add((ruleId, rule.GetRuleGroupId(), addresses, matched));
                    this.owner._logger.LogInformation(StringTable.GetPropertyName(-1584620782), ObjectDumper.DumpToString(matched));

                    // Each public address logs its timing at most once, through TryMarkReported.
                    foreach (IPAddress address in addresses)
                    {
                        if (AddressClassifier.IsPublic(address))
                        {
                            this.owner._floodCycleTimingTracker.LogAddressStatus(address);
                        }
                    }
                }
            }
        }
    }

    private static class HexConverter
    {
        public static byte[] HexToBytes(string hex)
        {
            // An odd length can't form whole bytes and throws.
            if (hex.Length % 2 == 1)
            {
                throw new Exception(StringTable.GetPropertyName(-1584620909));
            }

            byte[] bytes = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length >> 1; i++)
            {
                // Each pair gives the high nibble, then the low one. For example, "1f" gives 1 *
                // 16 + 15 = 31.
                bytes[i] = (byte)((HexDigitValue(hex[i << 1]) << 4) + HexDigitValue(hex[(i << 1) + 1]));
            }

            return bytes;
        }

        public static int HexDigitValue(char hex)
        {
            int value = hex;
            // '0' to '9' (48 to 57) subtract 48, 'A' to 'F' subtract 55, and 'a' to 'f' subtract
            // 87, giving 0 to 15. Other characters aren't checked and yield values outside that
            // range.
            return value - (value < 58 ? 48 : value < 97 ? 55 : 87);
        }
    }
}
