/*
 * Keeps a SQLite-backed store of pending block operations, observations, rules and rule groups,
 * and rebuilds active IP blocks from the stored match windows. Every query goes through table
 * helper types on the shared `_sqliteConnection`, and the rows are parsed into value types. Public
 * methods take `syncLock` around their database work and run inside a profiler scope.
 * `UpdateRuleGroupName` and `ReevaluateRuleGroups` only assert that the lock is held, so callers
 * must already own it. Rule ordering works on the rule `priority` values, read only from rules
 * whose expires column is null.
 */
using Obvilin.Core.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Collections.Immutable;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

internal sealed partial class BlockDatabase : Obvilin.Core.Common.LocalDatabase.LocalDatabase
{
    /// <summary>
    /// Picks up to `limit` rows whose column is not yet `tok`, in ascending id order, then stamps
    /// those rows with `tok` so that another call with the same token does not return them again.
    /// For example, with unstamped ids 5, 7, 9 and 12 and `limit` 3, ids 5, 7 and 9 are returned
    /// and stamped. `tx` is set to a transaction only when at least one row was claimed.
    /// </summary>
    public IReadOnlyList<PendingBlockPipelineOperationValues> ClaimPendingBlockOperations(Guid pendingOpPopLockToken, int limit, out TransactionStackTransaction tx)
    {
        using var profiler = ProfiledMethod($"pendingOpPopLockToken = {pendingOpPopLockToken}, limit = {limit:N0}", logToConsoleOverride: true);
        lock (syncLock)
        {
            profiler.Checkpoint();
            string tok = pendingOpPopLockToken.ToString();
            var values = AccountTableOperations.GetTable().SelectAllFields()                                   // SELECT *
                .Where(AccountTableOperations.GetTypeColumn().NotEq(tok))                                      // WHERE Token != [tok]
                .OrderBy(AccountTableOperations.GetIdColumn().Ascending(), true)         // ORDER BY ID ASC, _ 
                .Limit(limit)                                                                                  // LIMIT limit
                .Execute(_sqliteConnection, true, null, false, profiler)                                       // execute.
                .Parse<PendingBlockPipelineOperationValues>()                                                  // typed
                .ToArray();
            // The out parameter must be assigned on every path, including the early return with an
            // empty array, where `tx` stays default.
            tx = default;
            if (values.Length == 0)
                return values;
            else
            {
                using (var updater = AccountTableOperations.GetUpdater7(_sqliteConnection))
                {
                    updater.SetUpdateValues(AccountTableOperations.GetTypeColumn().Value(tok));
                    // The update condition is the set of ids just read, so only the returned rows
                    // get the token, not every row that lacks it.
                    updater.SetCondition(AccountTableOperations.GetIdColumn().In(values.Select(x => x.id).ToArray()));
                    updater.Update(true);
                    // The transaction is fetched or started after the stamping update, while the
                    // updater is still in scope.
                    tx = GetOrStartTransaction();
                }
                return values;
            }
        }
    }


    /// <summary>
    /// Deletes the rows tied to `opId` from two tables, matching a different column in each. The
    /// two deletes run one after the other under the lock, and nothing is read first.
    /// </summary>
    public void DeleteObservation(long opId)
    {
        using var profiler = ProfiledMethod($"observationId = {opId}", logToConsoleOverride: false);
        lock (syncLock)
        {
            profiler.Checkpoint();
            RecordTableDefinitions.GetTable().DeleteWhere(_sqliteConnection, RecordTableDefinitions.GetBlockNumberColumn().Eq(opId));
            CacheTableSchema.GetTable().DeleteWhere(_sqliteConnection, CacheTableSchema.GetSequenceColumn().Eq(opId));
        }
    }


    /// <summary>
    /// Builds a record from a raw observation row, or returns null when the cache yields no type
    /// for the row's type id. The extra fields are parsed only when `obsjson` is not
    /// `Constants.NoData`, not empty and not null, and a schema is registered in `entriesById` for
    /// that type id. Otherwise the record carries a null field collection.
    /// </summary>
    private (long observationID, BlipObservationRecord observation)? BuildObservationRecord(ObservationTableValues values, SiteResolverBase agentID, KeyedValueCache cache)
    {
        // On a cache miss, `GetCachedEntry` supplies the type for this type id, so repeated rows
        // with the same type id reuse one lookup.
        var type = cache.GetOrAdd(values.observationTypeID, GetCachedEntry);
        if (type != null)
        {
            ExtraFieldCollection observation = null;
            if (values.obsjson != Constants.NoData && values.obsjson != string.Empty && values.obsjson != null)
                if (entriesById.TryGetValue(values.observationTypeID, out var schema))
                    observation = schema.Resolve(values.obsjson);
            // The stored timestamp goes through `ToDateTime`, and the IP text goes through
            // `IpAddressConverter2.ParseAddress` before the record is built.
            var record = new BlipObservationRecord(type, values.username, ToDateTime(values.timestamp), values.success, IpAddressConverter2.ParseAddress(values.ip), observation);
            // The row id becomes the record's sequence number and is also returned beside the
            // record.
            record.AssignSequenceNumber(values.id);
            record.SetResolvedName(values.countryCode);
            return (values.id, record);
        }
        return null;
    }

    /// <summary>
    /// Returns every field row whose count column equals `observationID`, or an empty array when
    /// there are none.
    /// </summary>
    private IReadOnlyList<ObservationFieldValues> LoadObservationFields(long observationID)
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584643291), logToConsoleOverride: true);
        lock (syncLock)
            return BlockTableOperations.GetTable().SelectAllFields()
                .Where(BlockTableOperations.GetCountColumn().Eq(observationID))
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<ObservationFieldValues>()
                .ToArray();
    }

    /// <summary>
    /// Looks up a type id by the first element of `type`. `FirstOrDefault` with `?.id` gives null
    /// when no row matches, and the first returned row when several match.
    /// </summary>
    private long? FindObservationTypeId(NamePair type)
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584643314), logToConsoleOverride: true);
        lock (syncLock)
            return BlockImpulseTableDefinitions.GetTable().Select(BlockImpulseTableDefinitions.GetIdColumn())
                .Where(BlockImpulseTableDefinitions.GetTextColumn().Eq(type.GetFirst()))
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<JustID>()
                .FirstOrDefault()
                ?.id;
    }

    /// <summary>
    /// Reads two transaction references from the connection, tags and logs each one with the caller
    /// label, and then returns `transaction` if it is set, else `existingTransaction`, else null.
    /// </summary>
    private SqliteTransaction LogCurrentTransaction(string agentPublicKeyB64, string agentGuidString, int timestamp)
    {
        var (transaction, existingTransaction) = _sqliteConnection.GetCurrentTransactionDetailed();
        string callerLabel = $"'{agentPublicKeyB64}', '{agentGuidString}', timestamp = {timestamp}";
        var txa = transaction.TagTransaction(true);
        _logger.LogInformation("Entering {TransactionKind} transaction {TransactionTag} for {CallerLabel}", transaction != null ? "new" : "existing", txa, callerLabel);
        var txb = existingTransaction.TagTransaction(true);
        _logger.LogInformation("Returning {TransactionKind} transaction {TransactionTag} for {CallerLabel}", existingTransaction != null ? "new" : "existing", txb, callerLabel);
        if (transaction != null)
            return transaction;
        if (existingTransaction != null)
            return existingTransaction;
        return null;

    }



    /// <summary>
    /// Rebuilds the current blocks from stored match windows, returning one entry per active rule
    /// that has windows and the earliest block end time over all of them. The end time is null when
    /// no window produces a block. Windows whose rule id is not among the rules with a null expires
    /// column are ignored.
    /// </summary>
    public (List<(long ruleGroupID, long priority, ImmutableHashSet<IPAddress> ips, Dictionary<IPAddress, ProbeResult2> blocked)>, DateTime?) LoadActiveBlocks()
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584642534), logToConsoleOverride: false);
        lock (syncLock)
        {
            profiler.Checkpoint();
            // Rules are keyed by id here, so a repeated id would make `ToDictionary` throw.
            var rules = ObservationTableAccessor.GetTable().SelectAllFields()
                .Where(ObservationTableAccessor.GetExpiresColumn().Eq(default(long?)))
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<RuleValues>()
                .ToDictionary(x => x.id);
            // Match rows are keyed by the pair (observationID, ruleID). This is used below only to
            // test whether a window's observations matched its own rule.
            var observationMatches = RecordTableDefinitions.GetTable().SelectAllFields()
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<ObservationMatchValues>()
                .ToDictionary(x => (x.observationID, x.ruleID));
            var matchWindows = CacheTableSchema.GetTable().SelectAllFields()
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<ObservationMatchWindowValues>();
            var existingBlocked = new List<(long ruleGroupID, long priority, ImmutableHashSet<IPAddress> ips, Dictionary<IPAddress, ProbeResult2> blocked)>();
            DateTime? nearestExpiry = null;
            foreach (var grouping in matchWindows.GroupBy(x => x.ruleID))
            {
                var ruleID = grouping.Key;
                if (rules.TryGetValue(ruleID, out var rule))
                {
                    var priority = rule.priority;
                    var blockDuration = TimeSpan.FromMinutes(rule.blockDurationMinutes);
                    // The IP set uses `AddressComparer`, so membership follows that comparer
                    // rather than default `IPAddress` equality.
                    var builder = ImmutableHashSet<IPAddress>.Empty.WithComparer(AddressComparer.GetInstance()).ToBuilder();
                    var collected = new Dictionary<IPAddress, ProbeResult2>();
                    foreach (var matched in grouping)
                    {
                        var ip = IpAddressConverter2.ParseAddress(matched.ip);
                        // Window IP text that does not parse is skipped entirely: it adds no set
                        // entry, no block and no expiry candidate.
                        if (ip == null)
                            continue;
                        builder.Add(ip);
                        var observationIDs = ParseIdList(matched.observationIDs);
                        // Runs one query per window to fetch the timestamps of the observations
                        // listed in that window.
                        var timestamps = ExpiredIpTable.GetTable().Select(ExpiredIpTable.GetCountColumn())
                            .Where(ExpiredIpTable.GetIdColumn().In(observationIDs))
                            .Execute(_sqliteConnection, false, null, false, profiler)
                            .Parse<JustTimestamp>()
                            .ToArray();
                        // Takes the earliest observation timestamp, for example 40 from 100, 40
                        // and 70. When none of the listed observations has a row, it falls back to
                        // the window's own first-detected time.
                        DateTime firstDetected = ToDateTime(timestamps.Length != 0 ? timestamps.Min(x => x.timestamp) : matched.firstDetectedTimestampUTC);
                        // A block is inclusive when at least one of the window's observations has
                        // a match row for this same rule.
                        var inclusive = observationIDs.Any(id => observationMatches.ContainsKey((id, ruleID)));
                        // The end time is the window end plus the rule's block duration, passed
                        // through `RoundUpToMinute`. For example, a window ending at 10:00 with 15
                        // minutes gives 10:15 before rounding.
                        var b = new ProbeResult2(ruleID, ToDateTime(matched.windowEndTimestampUTC), RuleSyncManager.RoundUpToMinute(ToDateTime(matched.windowEndTimestampUTC) + blockDuration),
                            observationIDs, ip, inclusive, firstDetected);
                        // If one IP appears in two windows of the same rule, the later window
                        // replaces the earlier one in this dictionary.
                        collected[ip] = b;
                        if (!nearestExpiry.HasValue || b.GetEndTime() < nearestExpiry.Value)
                            nearestExpiry = b.GetEndTime();
                    }
                    existingBlocked.Add((ruleID, priority, builder.ToImmutable(), collected));
                }
            }
            return (existingBlocked, nearestExpiry);
        }
    }

    /// <summary>
    /// Joins formatted SQL fragments from the string table, with table and column names filled in.
    /// When `skipOptional` is true, two of the fragments are left out.
    /// </summary>
    private static string BuildCreateTablesSql(bool skipOptional)
    {
        return string.Format(StringTable.GetPropertyName(-1584612876), RecordTableDefinitions.GetTable())
            + (skipOptional ? string.Empty : string.Format(StringTable.GetPropertyName(-1584612907), RecordTableAccessor.GetTable(), RecordTableAccessor.GetKeyColumn(), RecordTableDefinitions.GetHashColumn(), RecordTableAccessor.GetStartColumn(), RecordTableDefinitions.GetHeightColumn()))
            + string.Format(StringTable.GetPropertyName(-1584612976), LinkTableSchema.GetTable(), LinkTableSchema.GetTargetColumn(), RecordTableDefinitions.GetHashColumn())
            + string.Format(StringTable.GetPropertyName(-1584613053), RecordTableDefinitions.GetValueColumn(), RecordTableDefinitions.GetBlockNumberColumn(), RecordTableDefinitions.GetHashColumn())
            + (skipOptional ? string.Empty : string.Format(StringTable.GetPropertyName(-1584613103), RecordTableAccessor.GetEndColumn(), RecordTableDefinitions.GetValueColumn(), RecordTableAccessor.GetEndColumn()))
            + string.Format(StringTable.GetPropertyName(-1584613178), LinkTableSchema.GetOrderColumn(), RecordTableDefinitions.GetValueColumn(), LinkTableSchema.GetOrderColumn())
            + string.Format(StringTable.GetPropertyName(-1584613189), RecordTableDefinitions.GetValueColumn());
    }

    internal static Guid GetDatabaseId()
    {
        return DatabaseId;
    }

    /// <summary>
    /// Inserts a group holding its name, GUID text and priority, then re-checks the ordering with
    /// reordering allowed, all under the lock that `ReevaluateRuleGroups` asserts. The returned id
    /// comes from the insert.
    /// </summary>
    public long InsertRuleGroup(Guid groupGuid, string name, long priority)
    {
        lock (syncLock)
        {
            using (var inserter = ItemTableAccessor.CreateInserter(_sqliteConnection))
            {
                inserter.Set(ItemTableAccessor.GetNameColumn().Value(name),
                             ItemTableAccessor.GetKindColumn().Value(groupGuid.ToString()),
                             ItemTableAccessor.GetSizeColumn().Value(priority));
                long id = inserter.Insert(null, false, false);
                ReevaluateRuleGroups(true);
                return id;
            }
        }
    }

    /// <summary>
    /// Checks that rule priorities strictly decrease when groups are walked by descending priority
    /// and, within each group, rules are walked by descending priority. Returns true if the order
    /// was already correct, or if it was wrong and a reorder was started. Returns false only when
    /// the order is wrong and `reorderIfNeeded` is false.
    /// </summary>
    private bool ReevaluateRuleGroups(bool reorderIfNeeded)
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584613353), logToConsoleOverride: true);
        AssertLockHeld(syncLock, StringTable.GetPropertyName(-1584613353));
        var groups = ItemTableAccessor.GetTable().SelectAllFields()
            .Execute(_sqliteConnection, false, null, false, profiler)
            .Parse<RuleGroupValues>()
            .ToArray();
        // `Guid.Parse` throws on any active rule whose GUID text is malformed.
        var rulesByGroup = ObservationTableAccessor.GetTable().SelectAllFields()
            .Where(ObservationTableAccessor.GetExpiresColumn().Eq(default(long?)))
            .Execute(_sqliteConnection, false, null, false, profiler)
            .Parse<RuleValues>()
            .OrderByDescending(x => x.priority)
            .ToArray()
            .Select(x => (Guid.Parse(x.guid), x))
            .GroupBy(x => x.Item2.ruleGroupID)
            .ToDictionary(g => g.Key, g => g.ToArray());
        var orderedGroups = groups.OrderByDescending(x => x.priority).ToArray();
        // Two groups sharing a priority value always forces a reorder, whatever their rules look
        // like.
        bool hasDuplicatePriorities = orderedGroups.Select(x => x.priority).Distinct().Count() != orderedGroups.Length;
        long? previousPriority = null;
        bool prioritiesDescending = true;
        foreach (var group in orderedGroups)
        {
            if (rulesByGroup.TryGetValue(group.id, out var groupRules))
            {
                foreach (var pair in groupRules.OrderByDescending(x => x.Item2.priority))
                {
                    var rule = pair.Item2;
                    if (!previousPriority.HasValue)
                    {
                        previousPriority = rule.priority;
                    }
                    else
                    {
                        // Equal priorities count as out of order. For example, group A (priority
                        // 2) with rules 9 and 8, followed by group B (priority 1) with rule 8,
                        // fails here.
                        if (previousPriority.Value <= rule.priority)
                        {
                            prioritiesDescending = false;
                            break;
                        }
                        previousPriority = rule.priority;
                    }
                }
            }
            if (!prioritiesDescending)
                break;
        }
        bool needsReorder = hasDuplicatePriorities || !prioritiesDescending;
        if (needsReorder & reorderIfNeeded)
        {
            // The new order is by group priority, descending, with ties broken by name, and it is
            // passed to `ReorderRuleGroups` as GUIDs.
            ReorderRuleGroups(orderedGroups.OrderByDescending(x => x.priority).ThenBy(x => x.name).Select(x => Guid.Parse(x.guid)).ToArray());
            return true;
        }
        return !needsReorder;
    }

    /// <summary>
    /// The caller must hold `syncLock`. The rename is skipped when any group already has this name,
    /// including the target group itself.
    /// </summary>
    public void UpdateRuleGroupName(Guid groupGuid, string name)
    {
        AssertLockHeld(syncLock, StringTable.GetPropertyName(-1584612407));
        if (ItemTableAccessor.GetTable().Any(_sqliteConnection, ItemTableAccessor.GetNameColumn().Eq(name)))
            return;
        using (var updater = ItemTableAccessor.CreateUpdater(_sqliteConnection))
        {
            updater.SetCondition(ItemTableAccessor.GetKindColumn().Value(groupGuid.ToString()));
            updater.SetUpdateValues(ItemTableAccessor.GetNameColumn().Value(name));
            updater.Update(false);
        }
    }

    /// <summary>
    /// Deletes the group with this GUID only when it has no rule with a null expires column. Rules
    /// whose expires column is set do not prevent deletion. An unknown GUID does nothing.
    /// </summary>
    public void DeleteEmptyRuleGroup(Guid groupGuid)
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584612393), logToConsoleOverride: true);
        lock (syncLock)
        {
            var group = ItemTableAccessor.GetTable().SelectAllFields()
                .Where(ItemTableAccessor.GetKindColumn().Eq(groupGuid.ToString()))
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<RuleGroupValues>()
                .FirstOrDefault();
            if (group == null)
                return;
            if (ObservationTableAccessor.GetTable().Any(_sqliteConnection, ObservationTableAccessor.GetCountColumn().Eq(group.id) & ObservationTableAccessor.GetExpiresColumn().Eq(default(long?))))
                return;
            ItemTableAccessor.GetTable().DeleteWhere(_sqliteConnection, ItemTableAccessor.GetIdColumn().Eq(group.id));
        }
    }

    /// <summary>
    /// Compares parsed values, so text that differs only in letter case or format still matches,
    /// and text that does not parse returns false instead of throwing.
    /// </summary>
    private static bool GuidStringEquals(string text, Guid guid)
    {
        return Guid.TryParse(text, out var parsed) && guid == parsed;
    }

    /// <summary>
    /// Swaps priorities only when both GUIDs name active rules in the same group; otherwise nothing
    /// changes. For example, priorities 5 and 3 become 3 and 5. Both values are read before either
    /// update, so the second write still uses the first rule's original priority.
    /// </summary>
    public void SwapRulePriorities(Guid firstRule, Guid secondRule)
    {
        using var profiler = ProfiledMethod(StringTable.GetPropertyName(-1584612419), logToConsoleOverride: true);
        lock (syncLock)
        {
            var rules = ObservationTableAccessor.GetTable().SelectAllFields()
                .Where(ObservationTableAccessor.GetExpiresColumn().Eq(default(long?)))
                .Execute(_sqliteConnection, false, null, false, profiler)
                .Parse<RuleValues>()
                .ToArray();
            var first = rules.FirstOrDefault(x => GuidStringEquals(x.guid, firstRule));
            var second = rules.FirstOrDefault(x => GuidStringEquals(x.guid, secondRule));
            if (first != null && second != null && first.ruleGroupID == second.ruleGroupID)
            {
                using (var updater = ObservationTableAccessor.CreateUpdater(_sqliteConnection))
                {
                    updater.SetCondition(ObservationTableAccessor.GetIdColumn().Value(first.id));
                    updater.SetUpdateValues(ObservationTableAccessor.GetLimitColumn().Value(second.priority));
                    updater.Update(false);
                    // The same updater is reused, with its condition switched to the second rule's
                    // id before the second write.
                    updater.SetCondition(ObservationTableAccessor.GetIdColumn().Value(second.id));
                    updater.SetUpdateValues(ObservationTableAccessor.GetLimitColumn().Value(first.priority));
                    updater.Update(false);
                }
            }
        }
    }
}
