/*
 * Reorders rules and rule groups by changing their stored priority values, and records and deletes
 * blocked-range rows. It also reads the latest observation and block-condition timestamps per IP,
 * and returns recommended and recent blocks. Every public method here takes syncLock before it
 * touches _sqliteConnection, so calls from different threads run one after another. The priority
 * methods end by calling UpdateRulesIsDirtyFlag(true), and every insert method updates
 * lastInsertId. RecordBlockedRange also adds each new id to insertedIds, which the delete methods
 * consult only to decide whether to log a removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Dapper;
using Microsoft.Extensions.Logging;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : LocalDatabase
{
    #region [Rules] Modifying rules and rule groups

    /// <summary>
    /// Moves the rule found by its Description column into the group found by its Kind column,
    /// placing it above every rule already there or below all of them. The candidate list holds the
    /// group's current rules, sorted by descending priority. With priorities 10, 7 and 3,
    /// higherPriority gives 11 and lower gives 2. With no rules in the group, the group's own
    /// priority is used. If either the group or the rule is missing, the method returns without
    /// changing anything and without setting the dirty flag.
    /// </summary>
    public void ShiftRulePriority(Guid ruleID, Guid ruleGroupID, bool higherPriority)
    {
        using var databaseTraceContext = BeginTrace(nameof(ShiftRulePriority), true, false);
        lock (syncLock)
        {
            var matchingRuleGroups = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(ruleGroupID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleGroupValues>().FirstOrDefault();
            var rule1 = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetDescriptionColumn().Eq(ruleID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<JustID>().FirstOrDefault();
            if (matchingRuleGroups == null || rule1 == null)
            {
                return;
            }
            long newPriority = -1;
            // Rules belong to a group through the Count column, which holds the group row's id.
            // Sorting descending puts the highest priority at First() and the lowest at Last().
            var rule2s = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetCountColumn().Eq(matchingRuleGroups.id)).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleValues>().OrderByDescending(element => element.priority).ToArray();
            if (rule2s.Length == 0)
            {
                newPriority = matchingRuleGroups.priority;
            }
            else if (higherPriority)
            {
                newPriority = rule2s.First().priority + 1L;
            }
            else
            {
                newPriority = rule2s.Last().priority - 1L;
            }
            using var updater = ObservationTableAccessor.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ObservationTableAccessor.GetIdColumn().Value(rule1.id));
            // Writes the new priority into the Limit column and also sets Count to the group's id,
            // so the rule is moved into the group if it was elsewhere.
            updater.SetUpdateValues(ObservationTableAccessor.GetLimitColumn().Value(newPriority), ObservationTableAccessor.GetCountColumn().Value(matchingRuleGroups.id));
            updater.Update();
            UpdateRulesIsDirtyFlag(true);
        }
    }

    /// <summary>
    /// Places rule1 directly above or below rule2 by giving it rule2's priority plus or minus one.
    /// For example, rule2 at priority 5 gives rule1 priority 6 when higher and 4 when lower. Only
    /// rule1's row is updated; rule2 keeps its value. Like ShiftRulePriority, rule1 is also moved
    /// into the given group through the Count column.
    /// </summary>
    public void SwapRulePriority(Guid rule1ID, Guid ruleGroupID, bool higherPriority, Guid rule2ID)
    {
        using var databaseTraceContext = BeginTrace(nameof(SwapRulePriority), true, false);
        lock (syncLock)
        {
            var matchingRuleGroups = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(ruleGroupID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleGroupValues>().FirstOrDefault();
            var rule1 = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetDescriptionColumn().Eq(rule1ID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<JustID>().FirstOrDefault();
            // rule2 is parsed as RuleValues rather than JustID because its priority is needed,
            // while rule1 only needs its row id for the update.
            var rule2 = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetDescriptionColumn().Eq(rule2ID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleValues>().FirstOrDefault();
            if (matchingRuleGroups == null || rule1 == null || rule2 == null)
            {
                return;
            }
            _logger.LogInformation("[Rule1ID {Rule1ID}] in [RuleGroupID {RuleGroupID}] {RulePriorityDirection} priority than [Rule2ID {Rule2ID}].", rule1ID, ruleGroupID, higherPriority ? "Higher" : "Lower", rule2ID);
            var newPriority = higherPriority ? rule2.priority + 1L : rule2.priority - 1L;
            using var updater = ObservationTableAccessor.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ObservationTableAccessor.GetIdColumn().Value(rule1.id));
            updater.SetUpdateValues(ObservationTableAccessor.GetLimitColumn().Value(newPriority), ObservationTableAccessor.GetCountColumn().Value(matchingRuleGroups.id));
            updater.Update();
            UpdateRulesIsDirtyFlag(true);
        }
    }

    /// <summary>
    /// Moves a rule group above or below every group in the Item table. Groups are ordered by the
    /// Size column, which this method writes as the new priority. The list is read without a filter
    /// and sorted descending, so First() is the highest group and Last() the lowest. With group
    /// priorities 4, 2 and 1, higherPriority yields 5 and lower yields 0.
    /// </summary>
    public void ShiftRuleGroupPriority(Guid ruleGroupID, bool higherPriority)
    {
        using var databaseTraceContext = BeginTrace(nameof(ShiftRuleGroupPriority), true, false);
        lock (syncLock)
        {
            var ruleGroup = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(ruleGroupID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleGroupValues>().FirstOrDefault();
            if (ruleGroup == null)
            {
                return;
            }
            long newPriority = -1;
            var ruleGroups = ItemTableAccessor.GetTable().SelectAllFields().Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleGroupValues>().OrderByDescending(element => element.priority).ToArray();
            if (ruleGroups.Length == 0)
            {
                newPriority = ruleGroup.priority;
            }
            else if (higherPriority)
            {
                newPriority = ruleGroups.First().priority + 1L;
            }
            else
            {
                newPriority = ruleGroups.Last().priority - 1L;
            }
            using var updater = ItemTableAccessor.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ItemTableAccessor.GetIdColumn().Value(ruleGroup.id));
            updater.SetUpdateValues(ItemTableAccessor.GetSizeColumn().Value(newPriority));
            updater.Update();
            UpdateRulesIsDirtyFlag(true);
        }
    }

    /// <summary>
    /// Looks up both IDs in the Item table through the Kind column. It then writes the second row's
    /// priority plus or minus one into the Size column of the group row. For example, a looked-up
    /// row at priority 8 gives the group priority 9 when higherPriority is true and 7 otherwise.
    /// </summary>
    public void ShiftRulePriorityRelative(Guid ruleGroupID, bool higherPriority, Guid ruleID)
    {
        using var databaseTraceContext = BeginTrace(nameof(ShiftRulePriorityRelative), true, false);
        lock (syncLock)
        {
            var ruleGroup = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(ruleGroupID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleGroupValues>().FirstOrDefault();
            var rule = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(ruleID.ToString())).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleValues>().FirstOrDefault();
            if (ruleGroup == null || rule == null)
            {
                return;
            }
            var newPriority = higherPriority ? rule.priority + 1L : rule.priority - 1L;
            using var updater = ItemTableAccessor.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ItemTableAccessor.GetIdColumn().Value(ruleGroup.id));
            updater.SetUpdateValues(ItemTableAccessor.GetSizeColumn().Value(newPriority));
            updater.Update();
            UpdateRulesIsDirtyFlag(true);
        }
    }

    #endregion Modifying rules and rule groups

    /// <summary>
    /// Builds one entry per IP by combining the newest Observation timestamp, which becomes
    /// StartDate, with the newest BlockCondition timestamp, which becomes EndDate. The country code
    /// comes from the observation unless the block condition is strictly later. For example, an
    /// observation at 10:00 with DE and a block condition at 11:00 with FR give the label FR. A
    /// block condition at 09:00 keeps DE. IPs seen only in BlockCondition have a null observation
    /// time.
    /// </summary>
    public IReadOnlyDictionary<string, (DateTime? AtLatestObservation, DateTime? AtLatestBlockCondition, string LatestCountryCodeValue)> GetLatestObservationsByIp()
    {
        lock (syncLock)
        {
            var ipToObservedTimestampPlusLatestCountryCode = new Dictionary<string, ExpiryWindow>();

            // The subquery reduces each IP to a single ID. The NATURAL JOIN then brings back the
            // full row for that ID, because the two sides share only the ID column name.
            const string query1 =
                "SELECT\n" +
                "    C.IP,\n" +
                "    C.CountryCode,\n" +
                "    C.Timestamp\n" +
                "FROM(SELECT ID, MAX(Timestamp) AS MaxTimestamp FROM Observation\n" +
                "    GROUP BY IP\n" +
                "    ORDER BY Timestamp)A NATURAL JOIN Observation C";

            using (var cmd = _sqliteConnection.CreateCommand())
            {
                // The command joins the current transaction when GetOrBeginTransaction returns
                // one; otherwise it runs without a transaction.
                var trans = GetOrBeginTransaction(nameof(GetLatestObservationsByIp), DbTransactionLocationHint, 3388);
                if (trans != null)
                {
                    cmd.Transaction = trans;
                }
                cmd.CommandText = query1;

                using var reader = cmd.ExecuteReader();
                foreach (var value in reader.Parse<LatestObservationTimestampQueryValues>())
                {
                    var newValue = new ExpiryWindow();
                    newValue.SetStartDate(FromTimestampFormat(value.timestamp));
                    newValue.SetLabel(value.countryCode);
                    // Assigning by index rather than calling Add means that, if a second row for
                    // the same IP appears, it replaces the earlier entry instead of throwing.
                    ipToObservedTimestampPlusLatestCountryCode[value.ip] = newValue;
                }
            }

            const string query2 =
                "SELECT\n" +
                "    C.IP,\n" +
                "    C.CountryCode,\n" +
                "    C.Timestamp\n" +
                "FROM(SELECT ID, MAX(Timestamp) AS MaxTimestamp FROM BlockCondition\n" +
                "    GROUP BY IP\n" +
                "    ORDER BY Timestamp)A NATURAL JOIN BlockCondition C";

            using (var cmd = _sqliteConnection.CreateCommand())
            {
                var trans = GetOrBeginTransaction(nameof(GetLatestObservationsByIp), DbTransactionLocationHint, 3403);
                if (trans != null)
                {
                    cmd.Transaction = trans;
                }
                cmd.CommandText = query2;

                using var reader = cmd.ExecuteReader();
                foreach (var value in reader.Parse<LatestObservationTimestampQueryValues>())
                {
                    // The existing ExpiryWindow is a reference from the dictionary, so setting its
                    // end date and label updates the stored entry in place.
                    if (ipToObservedTimestampPlusLatestCountryCode.TryGetValue(value.ip, out var existingValue))
                    {
                        existingValue.SetEndDate(FromTimestampFormat(value.timestamp));
                        var at_latest_country_block_condition = existingValue.GetEndDate();
                        var at_latest_country_observation = existingValue.GetStartDate();
                        if (at_latest_country_observation.HasValue && at_latest_country_block_condition.HasValue && at_latest_country_block_condition.Value > at_latest_country_observation.Value)
                        {
                            existingValue.SetLabel(value.countryCode);
                        }
                    }
                    else
                    {
                        var newValue = new ExpiryWindow();
                        newValue.SetEndDate(FromTimestampFormat(value.timestamp));
                        newValue.SetLabel(value.countryCode);
                        ipToObservedTimestampPlusLatestCountryCode[value.ip] = newValue;
                    }
                }
            }

            // Converts each ExpiryWindow into the public tuple: StartDate becomes
            // AtLatestObservation, EndDate becomes AtLatestBlockCondition, and the label becomes
            // LatestCountryCodeValue.
            return ipToObservedTimestampPlusLatestCountryCode.ToDictionary(x => x.Key, x => (x.Value.GetStartDate(), x.Value.GetEndDate(), x.Value.GetLabel()));
        }
    }

    /// <summary>
    /// Interlocked.Read gives an atomic 64-bit read without taking syncLock. The insert methods
    /// write lastInsertId inside the lock.
    /// </summary>
    public long GetLastInsertId()
    {
        return Interlocked.Read(ref lastInsertId);
    }

    /// <summary>
    /// Inserts one Account row for every distinct IP in ExpiredIpTable whose Count column is at or
    /// after the lookback cutoff. All rows share one timestamp, hostname and country code. The new
    /// ids go into insertedIds so that the delete methods log their removal. If no IP qualifies,
    /// nothing is inserted and lastInsertId stays as it was.
    /// </summary>
    public void RecordBlockedRange(string hostnameOrAddress, TimeSpan tableRefreshDelay, string countryCode, Clock clock)
    {
        using var databaseTraceContext = BeginTrace($"{nameof(RecordBlockedRange)}(hostname:{hostnameOrAddress},refresh_delay:{tableRefreshDelay})", false, false);
        lock (syncLock)
        {
            databaseTraceContext.Checkpoint();
            var allRules = ObservationTableAccessor.GetTable().SelectAllFields().Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RuleValues>();
            var timestamp = clock.GetUtcNow();
            // The lookback is the longest of all rule block durations plus the refresh delay when
            // that delay is positive. For example, durations of 1 hour and 2 days with a 30-minute
            // delay give a cutoff of now minus 2 days. With no rules and no positive delay, the
            // cutoff falls back to 14 days.
            var lookbackPeriods = allRules.Select(element => element.blockDuration).ToArray();
            if (tableRefreshDelay > TimeSpan.Zero)
            {
                lookbackPeriods = lookbackPeriods.Append(tableRefreshDelay).ToArray();
            }
            var oldestTimestamp = timestamp - TimeSpan.FromDays(14d);
            if (lookbackPeriods.Length != 0)
            {
                oldestTimestamp = timestamp - lookbackPeriods.Max();
            }
            long lastID = -1L;
            var trans = GetOrBeginTransaction(nameof(RecordBlockedRange), DbTransactionLocationHint, 3459);
            var recentIPs = _sqliteConnection.Query<JustIP>(string.Format("SELECT DISTINCT {0} AS ip FROM {1} WHERE {2} >= @Value", ExpiredIpTable.GetNameColumn(), ExpiredIpTable.GetTable(), ExpiredIpTable.GetCountColumn()), new ValueHolder<long>(ToTimestampFormat(oldestTimestamp)), trans).ToArray();
            using (var transaction = GetOrStartTransaction(nameof(RecordBlockedRange), 3462, DbTransactionLocationHint))
            using (var inserter = AccountTableOperations.CreateInserter(_sqliteConnection))
            {
                // The shared columns are set once before the loop. Each pass then changes only the
                // IP column, so every inserted row carries the same description, timestamp,
                // hostname and country code.
                inserter.Set(AccountTableOperations.GetDescriptionColumn().Value(string.Empty), AccountTableOperations.GetTimestampColumn().Value(ToTimestampFormat(timestamp)), AccountTableOperations.GetHostnameColumn().Value(hostnameOrAddress), AccountTableOperations.GetCountryCodeColumn().Value(countryCode));
                foreach (var recentIP in recentIPs)
                {
                    inserter.Set(AccountTableOperations.GetIpColumn().Value(recentIP.ip));
                    lastID = inserter.Insert(null, false, false);
                }
                // The commit happens before lastInsertId and insertedIds change. If an insert or
                // the commit throws, neither is updated.
                transaction.Commit();
                if (lastID != -1L)
                {
                    lastInsertId = lastID;
                    _logger.LogInformation("Inserted blocked range record {RecordID}", lastID);
                    insertedIds.Add(lastID);
                }
            }
        }
    }

    /// <summary>
    /// Inserts one Account row per given range, storing the range's ToString form in the IP column.
    /// All rows share one timestamp. Unlike RecordBlockedRange, the ids are not added to
    /// insertedIds and nothing is logged. An empty list inserts nothing and leaves lastInsertId
    /// unchanged.
    /// </summary>
    public void InsertIpRanges(string hostnameOrAddress, IReadOnlyList<IPRange> ipRanges, string countryCode, Clock clock)
    {
        using var databaseTraceContext = BeginTrace(nameof(InsertIpRanges) + "(hostname:" + hostnameOrAddress + ",ranges:" + string.Join(",", ipRanges), false, false);
        lock (syncLock)
        {
            databaseTraceContext.Checkpoint();
            var timestamp = clock.GetUtcNow();
            long lastID = -1L;
            using (var transaction = GetOrStartTransaction(nameof(InsertIpRanges), 3490, DbTransactionLocationHint))
            using (var inserter = AccountTableOperations.CreateInserter(_sqliteConnection))
            {
                inserter.Set(AccountTableOperations.GetDescriptionColumn().Value(string.Empty), AccountTableOperations.GetTimestampColumn().Value(ToTimestampFormat(timestamp)), AccountTableOperations.GetHostnameColumn().Value(hostnameOrAddress), AccountTableOperations.GetCountryCodeColumn().Value(countryCode));
                foreach (var ipRange in ipRanges)
                {
                    inserter.Set(AccountTableOperations.GetIpColumn().Value(ipRange.ToString()));
                    lastID = inserter.Insert(null, false, false);
                }
                transaction.Commit();
                if (lastID != -1L)
                {
                    lastInsertId = lastID;
                }
            }
        }
    }

    /// <summary>
    /// Inserts a single Account row whose IP column is the literal "*", with the current time,
    /// hostname and country code, and stores the new id in lastInsertId after the commit.
    /// </summary>
    public void InsertSingleEntry(string hostnameOrAddress, string countryCode, Clock clock)
    {
        using var databaseTraceContext = BeginTrace(nameof(InsertSingleEntry) + "(hostname:" + hostnameOrAddress, false, false);
        lock (syncLock)
        {
            databaseTraceContext.Checkpoint();
            var timestamp = clock.GetUtcNow();
            long lastID = -1L;
            using (var transaction = GetOrStartTransaction(nameof(InsertSingleEntry), 3514, DbTransactionLocationHint))
            using (var inserter = AccountTableOperations.CreateInserter(_sqliteConnection))
            {
                inserter.Set(AccountTableOperations.GetDescriptionColumn().Value(string.Empty), AccountTableOperations.GetTimestampColumn().Value(ToTimestampFormat(timestamp)), AccountTableOperations.GetHostnameColumn().Value(hostnameOrAddress), AccountTableOperations.GetCountryCodeColumn().Value(countryCode), AccountTableOperations.GetIpColumn().Value("*"));
                lastID = inserter.Insert(null, false, false);
                transaction.Commit();
                if (lastID != -1L)
                {
                    lastInsertId = lastID;
                }
            }
        }
    }

    /// <summary>
    /// Deletes all listed ids in one statement. It then logs only the ids that RecordBlockedRange
    /// had added to insertedIds; other ids are deleted without a log entry.
    /// </summary>
    public void DeleteRecordsByIds(IReadOnlyList<long> ids)
    {
        lock (syncLock)
        {
            AccountTableOperations.GetTable().DeleteWhere(_sqliteConnection, AccountTableOperations.GetIdColumn().In(ids));
            foreach (var id in ids)
            {
                if (insertedIds.Remove(id))
                {
                    _logger.LogInformation("Removed blocked range record {RecordID}", id);
                }
            }
        }
    }

    /// <summary>
    /// Deletes a single Account row by id. As in DeleteRecordsByIds, the removal is logged only if
    /// the id was tracked in insertedIds.
    /// </summary>
    public void DeleteRecordById(long id)
    {
        using var databaseTraceContext = BeginTrace($"{nameof(DeleteRecordById)}(id:{id})", false, false);
        lock (syncLock)
        {
            databaseTraceContext.Checkpoint();
            AccountTableOperations.GetTable().DeleteWhere(_sqliteConnection, AccountTableOperations.GetIdColumn().Eq(id));
            if (insertedIds.Remove(id))
            {
                _logger.LogInformation("Removed blocked range record {RecordID}", id);
            }
        }
    }

    /// <summary>
    /// Selects top-level recommended blocks, meaning those with a null parent id, whose Hash column
    /// matches the country code and whose Name column matches the language code. It keeps a block
    /// if its Ip is null, which means it applies to any set, or if its Ip exactly equals the
    /// ToString form of one of the given ranges. Matching is by exact string, not by address
    /// overlap.
    /// </summary>
    public IReadOnlyList<RecommendedBlockWithoutBlockConditionsValues> GetRecommendedBlocks(string countryCode, string languageCode, IReadOnlyList<IPRange> ipSet)
    {
        using var databaseTraceContext = BeginTrace(nameof(GetRecommendedBlocks), true, false);
        lock (syncLock)
        {
            var allRecommendedBlocks = RecommendedBlockTable.GetTable().SelectAllFields().Where(RecommendedBlockTable.GetHashColumn().Eq(countryCode) & RecommendedBlockTable.GetNameColumn().Eq(languageCode) & RecommendedBlockTable.GetParentIdColumn().Eq((long?)null)).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RecommendedBlockWithoutBlockConditionsValues>();
            var ipSetSet = ipSet.Select(element => element.ToString()).ToHashSet();
            return allRecommendedBlocks.Where(x => x.Ip == null || ipSetSet.Contains(x.Ip)).ToArray();
        }
    }

    public IReadOnlyList<(long recommendedBlockTcpIpSyncID, string ip, string hostnameOrAddress, DateTime createdAt, byte[] dataChecksum, DateTime closedAt)> GetRecentBlocksForIp(IPRange ipSet, Clock clock)
    {
        using var databaseTraceContext = BeginTrace(nameof(GetRecentBlocksForIp), true, false);
        lock (syncLock)
        {
            var minClosedAtTimestamp = ToTimestampFormat(clock.GetUtcNow());
            // The query keeps top-level rows for this range whose Height column is later than the
            // current time in stored timestamp format. Both stored timestamps are converted back
            // to DateTime for the result.
            var currentRecommendedBlocks = RecommendedBlockTable.GetTable().SelectAllFields().Where(RecommendedBlockTable.GetKeyColumn().Eq(ipSet.ToString()).And(RecommendedBlockTable.GetParentIdColumn().Eq((long?)null)).And(RecommendedBlockTable.GetHeightColumn().Gt(minClosedAtTimestamp))).Execute(_sqliteConnection, false, null, false, databaseTraceContext).Parse<RecommendedBlockValues>().Select(x => (x.TcpIpTableRowID, x.Ip, x.HostnameOrAddress, FromTimestampFormat(x.CreatedAt), x.DataChecksum, FromTimestampFormat(x.ClosedAt))).ToArray();
            return currentRecommendedBlocks;
        }
    }

    /// <summary>
    /// Parses a list of ids written either as "[1, 2, 3]" or as bare "1,2,3". The text "null", an
    /// empty string, or a first non-space character that is neither '[' nor a digit all give an
    /// empty list. Items that fail long.TryParse are skipped. For example, "[4, x, 7]" yields 4 and
    /// 7. In bracket form, a final item with no following ',' or ']' is dropped, so "[4" yields
    /// nothing.
    /// </summary>
    private ImmutableList<long> ParseIdList(string text)
    {
        var result = ImmutableList<long>.Empty;
        if (text != "null" && text != string.Empty)
        {
            var builder = result.ToBuilder();
            var span = text.AsSpan().TrimStart();
            bool startsWithDigit = span[0] >= '0' && !(span[0] > '9');
            if (span[0] == '[' || startsWithDigit)
            {
                var rest = startsWithDigit ? span : span.Slice(1);
                while (true)
                {
                    rest = rest.TrimStart();
                    if (rest.IsEmpty || rest[0] == ']')
                    {
                        break;
                    }
                    int separatorIndex = rest.IndexOfAny(',', ']');
                    if (separatorIndex == -1 && !startsWithDigit)
                    {
                        break;
                    }
                    // When no separator remains, which happens only in bare-digit form, the whole
                    // remainder is parsed as the last id. For example, the "2" at the end of
                    // "1,2".
                    if (long.TryParse(separatorIndex == -1 ? rest : rest.Slice(0, separatorIndex).TrimEnd(), out long id))
                    {
                        builder.Add(id);
                    }
                    if (separatorIndex == -1)
                    {
                        break;
                    }
                    // The slice starts at the separator. TrimStart(',') removes a comma, but a ']'
                    // is left in place, so the next pass sees it and stops.
                    rest = rest.Slice(separatorIndex).TrimStart(',');
                }
            }
            result = builder.ToImmutable();
        }
        return result;
    }
}
