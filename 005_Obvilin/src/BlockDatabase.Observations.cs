using Dapper;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;

// The operations of BlockDatabase that the rule pipeline (RuleSyncManager, RuleTestHarness) and
// the block state (BlockStateManager) call: observations stored and replayed, rule results saved,
// scanned and dropped, and the block snapshot read and written.
internal sealed partial class BlockDatabase : LocalDatabase
{
    private const int ObservationBatchSize = 512;

    internal TransactionStackTransaction BeginTransaction() => GetOrStartTransaction();

    /// <summary>
    /// Stores the observations and gives each its row id; an observation type seen for the first
    /// time gets its own row.
    /// </summary>
    public ImmutableList<(long, BlipObservationRecord)> InsertObservations(IReadOnlyList<BlipObservationRecord> records)
    {
        using (var scope = OpenScope(nameof(InsertObservations), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            var result = ImmutableList.CreateBuilder<(long, BlipObservationRecord)>();
            using (var transaction = GetOrStartTransaction(nameof(InsertObservations), 0, DbTransactionLocationHint))
            {
                using (var inserter = ExpiredIpTable.GetInserter4(_sqliteConnection))
                {
                    foreach (var record in records)
                    {
                        long typeId = FindObservationTypeId(record.GetOwner()) ?? AddObservationType(record.GetOwner());
                        inserter.Set(ExpiredIpTable.GetNameColumn().Value(IpAddressConverter2.FormatAddress(record.GetAddress())), ExpiredIpTable.GetEnabledColumn().Value(record.IsActive()), ExpiredIpTable.GetDescriptionColumn().Value(record.Label), ExpiredIpTable.GetCountColumn().Value(ToDbTime(record.GetObservedAtUtc())), ExpiredIpTable.GetTimestampColumn().Value(typeId), ExpiredIpTable.GetValueColumn().Value(record.ResolvedName));
                        long id = inserter.Insert(null, true, false);
                        record.AssignSequenceNumber(id);
                        result.Add((id, record));
                    }
                }
                transaction.Commit();
            }
            return result.ToImmutable();
        }
    }

    private long AddObservationType(NamePair type)
    {
        using (var inserter = BlockImpulseTableDefinitions.CreateInserter(_sqliteConnection))
        {
            inserter.Set(BlockImpulseTableDefinitions.GetTextColumn().Value(type.GetFirst()), BlockImpulseTableDefinitions.GetOtherTextColumn().Value(type.GetSecond()));
            long id = inserter.Insert(null, true, false);
            CacheObservationType(id, type);
            return id;
        }
    }

    /// <summary>
    /// Records each detector as an observation type, with the identifiers of its fields; types and
    /// fields already stored stay as they are.
    /// </summary>
    public void RegisterDetectorFields(ImmutableList<(NamePair, IReadOnlyList<string>)> detectors)
    {
        using (var scope = OpenScope(nameof(RegisterDetectorFields), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            foreach (var (names, fields) in detectors)
            {
                long typeId = FindObservationTypeId(names) ?? AddObservationType(names);
                var known = LoadObservationFields(typeId).Select(field => field.identifier).ToHashSet();
                using (var inserter = BlockTableOperations.CreateInserter(_sqliteConnection))
                {
                    foreach (string field in fields.Where(field => !known.Contains(field)))
                    {
                        inserter.Set(BlockTableOperations.GetNameColumn().Value(field), BlockTableOperations.GetCountColumn().Value(typeId));
                        inserter.Insert(null, true, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Observation rows name their type by id; GetCachedEntry turns the id back into the type.
    /// </summary>
    private void CacheObservationType(long id, NamePair type)
    {
        cacheEntries[id] = new CacheEntry(id, type.GetFirst(), type, ImmutableDictionary<string, BlockRangeKey>.Empty);
    }

    /// <summary>
    /// Hands the observations stored since the given time to the callback, oldest first, in
    /// batches.
    /// </summary>
    public void ReplayObservations(in DateTime since, Action<ImmutableList<(long, BlipObservationRecord)>> onBatch, SiteResolverBase sites)
    {
        ObservationTableValues[] rows;
        using (var scope = OpenScope(nameof(ReplayObservations), true, false))
        lock (syncLock)
        {
            rows = ExpiredIpTable.GetTable().SelectAllFields().Where(ExpiredIpTable.GetCountColumn().Gt(ToDbTime(since) - 1)).OrderBy(ExpiredIpTable.GetCountColumn().Ascending(), true).Execute(_sqliteConnection, false, null, false, scope).Parse<ObservationTableValues>().ToArray();
        }
        var cache = new KeyedValueCache();
        foreach (var chunk in rows.Chunk(ObservationBatchSize))
        {
            onBatch(chunk.Select(row => BuildObservationRecord(row, sites, cache)).Where(record => record.HasValue).Select(record => record.Value).ToImmutableList());
        }
    }

    /// <summary>
    /// Evaluates a rule against every stored observation; with a rule id of 0 or more the verdicts
    /// are also saved as that rule's results. Observations the rule cannot evaluate are reported
    /// as failures.
    /// </summary>
    public (ImmutableList<(long, BlipObservationRecord)> Matches, ImmutableList<string> Failures, string Messages) ApplyRule(Rule rule, SiteResolverBase sites, ConsistencyPolicy policy, long ruleId)
    {
        var matches = ImmutableList<(long, BlipObservationRecord)>.Empty;
        var failures = ImmutableList<string>.Empty;
        var results = ImmutableList<(long, ImmutableDictionary<long, RuleMatchKind>, DateTime, IPAddress)>.Empty;
        int evaluated = 0;
        ReplayObservations(DateTime.MinValue, batch =>
        {
            foreach (var (id, record) in batch)
            {
                evaluated++;
                bool matched;
                try
                {
                    matched = rule.Matches(record.CreateView(null));
                }
                catch (Exception e)
                {
                    failures = failures.Add(id + ": " + e.Message);
                    continue;
                }
                if (matched)
                {
                    matches = matches.Add((id, record));
                }
                results = results.Add((id, ImmutableDictionary<long, RuleMatchKind>.Empty.Add(ruleId, matched ? RuleMatchKind.Matched : RuleMatchKind.None), record.GetObservedAtUtc(), record.GetAddress()));
            }
        }, sites);
        if (ruleId >= 0)
        {
            SaveMatchResults(results);
        }
        return (matches, failures, evaluated + " evaluated, " + matches.Count + " matched, " + failures.Count + " failed");
    }

    /// <summary>
    /// Drops a rule's stored verdicts and the address windows built from them.
    /// </summary>
    public void DeleteRuleResults(long ruleId)
    {
        using (var scope = OpenScope(nameof(DeleteRuleResults), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            RecordTableDefinitions.GetTable().DeleteWhere(_sqliteConnection, RecordTableDefinitions.GetHeightColumn().Eq(ruleId));
            CacheTableSchema.GetTable().DeleteWhere(_sqliteConnection, CacheTableSchema.GetSequenceColumn().Eq(ruleId));
        }
    }

    /// <summary>
    /// Stores one verdict per observation and rule; a verdict already stored for the pair is
    /// replaced.
    /// </summary>
    public void SaveMatchResults(ImmutableList<(long observationId, ImmutableDictionary<long, RuleMatchKind> matches, DateTime observedAt, IPAddress senderIpAddress)> results)
    {
        using (var scope = OpenScope(nameof(SaveMatchResults), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            using (var transaction = GetOrStartTransaction(nameof(SaveMatchResults), 0, DbTransactionLocationHint))
            {
                using (var inserter = RecordTableDefinitions.GetInserter3(_sqliteConnection))
                {
                    foreach (var (observationId, matches, observedAt, address) in results)
                    {
                        RecordTableDefinitions.GetTable().DeleteWhere(_sqliteConnection, RecordTableDefinitions.GetBlockNumberColumn().Eq(observationId) & RecordTableDefinitions.GetHeightColumn().In(matches.Keys));
                        foreach (var (ruleId, kind) in matches)
                        {
                            inserter.Set(RecordTableDefinitions.GetBlockNumberColumn().Value(observationId), RecordTableDefinitions.GetTimestampColumn().Value(ToDbTime(observedAt)), RecordTableDefinitions.GetHeightColumn().Value(ruleId), RecordTableDefinitions.GetHashColumn().Value(IpAddressConverter2.FormatAddress(address)), RecordTableDefinitions.GetValueColumn().Value((long)kind), RecordTableDefinitions.GetFlagColumn().Value(kind != RuleMatchKind.None));
                            inserter.Insert(null, true, false);
                        }
                    }
                }
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// The addresses with at least count observations since the given time.
    /// </summary>
    public ImmutableHashSet<IPAddress> GetRecentAddresses(in DateTime since, int count)
    {
        using (var scope = OpenScope(nameof(GetRecentAddresses), true, false))
        lock (syncLock)
        {
            var rows = ExpiredIpTable.GetTable().Select(ExpiredIpTable.GetNameColumn()).Where(ExpiredIpTable.GetCountColumn().Gt(ToDbTime(since) - 1)).Execute(_sqliteConnection, false, null, false, scope).Parse<JustIP>();
            return rows.GroupBy(row => row.ip).Where(group => group.Count() >= count).Select(group => IpAddressConverter2.ParseAddress(group.Key)).Where(address => address != null).ToImmutableHashSet(AddressComparer.GetInstance());
        }
    }

    /// <summary>
    /// Hands a rule's matching verdicts for the given addresses to the callback, newest first, in
    /// batches, until the callback stops the scan. Under ResetMode.Reset an address's hits end at
    /// its newest allowed one.
    /// </summary>
    public void ScanObservations(in DateTime since, long ruleId, ResetMode kind, ImmutableHashSet<IPAddress> addresses, Action<IReadOnlyList<(long, DateTime, IPAddress, bool)>, ScanDecision> onHits)
    {
        ObservationMatchValues2[] rows;
        using (var scope = OpenScope(nameof(ScanObservations), true, false))
        lock (syncLock)
        {
            rows = RecordTableDefinitions.GetTable().SelectAllFields().Where(RecordTableDefinitions.GetHeightColumn().Eq(ruleId) & RecordTableDefinitions.GetFlagColumn().Eq(true) & RecordTableDefinitions.GetTimestampColumn().Gt(ToDbTime(since) - 1) & RecordTableDefinitions.GetHashColumn().In(addresses.Select(IpAddressConverter2.FormatAddress))).OrderBy(RecordTableDefinitions.GetTimestampColumn().Descending(), true).Execute(_sqliteConnection, false, null, false, scope).Parse<ObservationMatchValues2>().ToArray();
        }
        var decision = new ScanDecision();
        var resetAddresses = new HashSet<string>();
        foreach (var chunk in rows.Chunk(ObservationBatchSize))
        {
            var hits = new List<(long, DateTime, IPAddress, bool)>(chunk.Length);
            foreach (var row in chunk)
            {
                if (resetAddresses.Contains(row.ip))
                {
                    continue;
                }
                bool allowed = row.value == (long)RuleMatchKind.Matched;
                if (allowed && kind == ResetMode.Reset)
                {
                    resetAddresses.Add(row.ip);
                }
                hits.Add((row.observationID, FromDbTime(row.timestamp), IpAddressConverter2.ParseAddress(row.ip), allowed));
            }
            onHits(hits, decision);
            if (decision.IsStopped())
            {
                return;
            }
        }
    }

    /// <summary>
    /// The current block rows of the given addresses, culled rows also under their original
    /// address, with the next id of each table.
    /// </summary>
    internal BlockSnapshot2 LoadAddressSnapshot(string[] addresses, Clock clock)
    {
        using (var scope = OpenScope(nameof(LoadAddressSnapshot), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            var recommended = SqliteTableQueryExtensions.SelectAllFields(RecommendedBlockTable.GetTable()).Where(RecommendedBlockTable.GetParentIdColumn().Eq((long?)null) & RecommendedBlockTable.GetKeyColumn().In(addresses)).Execute(_sqliteConnection, false, null, false, scope).Parse<RecommendedBlockValues>().ToArray();
            var effective = SqliteTableQueryExtensions.SelectAllFields(ContentTableSchema.GetTable()).Where(ContentTableSchema.GetExpiresColumn().Eq((long?)null) & ContentTableSchema.GetKeyColumn().In(addresses)).Execute(_sqliteConnection, false, null, false, scope).Parse<EffectiveBlockValues>().ToArray();
            var culled = SqliteTableQueryExtensions.SelectAllFields(CulledBlockTable.GetTable()).Where(CulledBlockTable.GetExpiresColumn().Eq((long?)null) & (CulledBlockTable.GetIpColumn().In(addresses) | CulledBlockTable.GetPathColumn().In(addresses))).Execute(_sqliteConnection, false, null, false, scope).Parse<CulledBlockValues>().ToArray();
            var combined = SqliteTableQueryExtensions.SelectAllFields(CombinedCulledBlockTable.GetTable()).Where(CombinedCulledBlockTable.GetExpiresColumn().Eq((long?)null) & CombinedCulledBlockTable.GetIpColumn().In(addresses)).Execute(_sqliteConnection, false, null, false, scope).Parse<CombinedCulledBlockValues>().ToArray();
            var continuous = SqliteTableQueryExtensions.SelectAllFields(ContinuousBlockTable.GetTable()).Where(ContinuousBlockTable.GetParentIdColumn().Eq((long?)null) & ContinuousBlockTable.GetNameColumn().In(addresses)).Execute(_sqliteConnection, false, null, false, scope).Parse<ContinuousBlockValues>().ToArray();
            return new BlockSnapshot2(recommended, GetNextId(RecommendedBlockTable.GetTable()), effective, GetNextId(ContentTableSchema.GetTable()), culled, GetNextId(CulledBlockTable.GetTable()), combined, GetNextId(CombinedCulledBlockTable.GetTable()), continuous, GetNextId(ContinuousBlockTable.GetTable()));
        }
    }

    /// <summary>
    /// Writes one batch of the block state: the rows it ends get the current time as their end,
    /// its new rows are stored under their ids, continuous blocks replace their row, and the
    /// continuous blocks of its range entries end with the entry's reason.
    /// </summary>
    internal void SaveSnapshot(BlockSnapshot snapshot, Clock clock)
    {
        using (var scope = OpenScope(nameof(SaveSnapshot), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            long now = ToDbTime(clock.GetUtcNow());
            using (var transaction = GetOrStartTransaction(nameof(SaveSnapshot), 0, DbTransactionLocationHint))
            {
                EndRows(RecommendedBlockTable.GetTable(), RecommendedBlockTable.GetParentIdColumn(), snapshot.GetAllowedIds(), now);
                EndRows(ContentTableSchema.GetTable(), ContentTableSchema.GetExpiresColumn(), snapshot.GetDeniedIds(), now);
                EndRows(CulledBlockTable.GetTable(), CulledBlockTable.GetExpiresColumn(), snapshot.GetTrustedIds(), now);
                EndRows(CombinedCulledBlockTable.GetTable(), CombinedCulledBlockTable.GetExpiresColumn(), snapshot.GetBlockedIds(), now);
                foreach (var entry in snapshot.GetAddresses())
                {
                    _sqliteConnection.Execute("UPDATE " + ContinuousBlockTable.GetTable() + " SET endedTimestamp = @now, endReason = @reason WHERE id = @id", new { now, reason = entry.GetReason(), id = entry.GetId() });
                }
                _sqliteConnection.Execute("INSERT OR REPLACE INTO " + RecommendedBlockTable.GetTable() + " (id, ip, source, sourceID, blockEndTimestamp, blockConditions, generatedTimestamp, sourcePriority, earliestImpulseTimestamp, CreatedAt, ClosedAt) VALUES (@id, @ip, @source, @sourceID, @blockEndTimestamp, @blockConditions, @generatedTimestamp, @sourcePriority, @earliestImpulseTimestamp, @generatedTimestamp, @blockEndTimestamp)", snapshot.GetRecommended());
                _sqliteConnection.Execute("INSERT OR REPLACE INTO " + ContentTableSchema.GetTable() + " (id, ip, blockEndTimestamp, generatedTimestamp, recommendedBlockIDs, blockConditions) VALUES (@id, @ip, @blockEndTimestamp, @generatedTimestamp, @recommendedBlockIDs, @blockConditions)", snapshot.GetEffective());
                _sqliteConnection.Execute("INSERT OR REPLACE INTO " + CulledBlockTable.GetTable() + " (id, ip, originalIP, effectiveBlockID, recommendedBlockIDs, generatedTimestamp, blockEndTimestamp) VALUES (@id, @ip, @originalIP, @effectiveBlockID, @recommendedBlockIDs, @generatedTimestamp, @blockEndTimestamp)", snapshot.GetCulled());
                _sqliteConnection.Execute("INSERT OR REPLACE INTO " + CombinedCulledBlockTable.GetTable() + " (id, ip, blockEndTimestamp, culledBlockIDs, effectiveBlockIDs, recommendedBlockIDs, generatedTimestamp) VALUES (@id, @ip, @blockEndTimestamp, @culledBlockIDs, @effectiveBlockIDs, @recommendedBlockIDs, @generatedTimestamp)", snapshot.GetCombinedCulled());
                _sqliteConnection.Execute("INSERT OR REPLACE INTO " + ContinuousBlockTable.GetTable() + " (id, ip, blockEndTimestamp, firstGeneratedTimestamp, endedTimestamp, combinedCulledBlockID, previousCombinedCulledBlockIDs, recommendedBlockIDs) VALUES (@id, @ip, @blockEndTimestamp, @firstGeneratedTimestamp, @endedTimestamp, @combinedCulledBlockID, @previousCombinedCulledBlockIDs, @recommendedBlockIDs)", snapshot.GetContinuous());
                transaction.Commit();
            }
        }
    }

    private void EndRows(SqliteTableDef table, SqliteTableColumnDef<long?> endColumn, IReadOnlyList<long> ids, long now)
    {
        if (ids.Count > 0)
        {
            using (var updater = table.GetUpdater(_sqliteConnection))
            {
                updater.SetCondition(table.IDColumn.In(ids));
                updater.SetUpdateValues(endColumn.Value((long?)now));
                updater.Update(true);
            }
        }
    }

    /// <summary>
    /// One stored verdict as ScanObservations reads it.
    /// </summary>
    private sealed class ObservationMatchValues2
    {
        public long observationID { get; set; }
        public long timestamp { get; set; }
        public string ip { get; set; }
        public long value { get; set; }
    }

    /// <summary>
    /// Lets the callback of ScanObservations end the scan.
    /// </summary>
    internal sealed class ScanDecision
    {
        private bool stopped;

        public void Stop() => stopped = true;

        public bool IsStopped() => stopped;
    }
}
