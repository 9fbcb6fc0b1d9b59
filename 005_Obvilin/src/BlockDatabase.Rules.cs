/*
 * Stores block rules, rule groups, per-group address probe rows and keyed entries in a local
 * SQLite database. Every public method takes syncLock, and most first open a scope from
 * BeginScope, so all work on the shared _sqliteConnection is serialized. Group order is kept as a
 * descending sort key: SwapRuleGroups builds a full new order of group Guids and passes it to
 * ReorderRuleGroups, which rewrites the keys of the groups and their unexpired rules in one
 * transaction. Rule writes (InsertRecord, UpsertRecord, SaveRecord) first find or create the
 * owning group row and then write the rule row with that group's database id. ExpireRule only
 * stamps a timestamp, and the reads that use the expires column filter on it being null.
 */
using Obvilin.Service.Shared;
using Dapper;
using MessagePack;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;

#nullable enable
#pragma warning disable IDE0079 // Remove unnecessary suppression
#pragma warning disable CA1707 // Remove the underscores from member name
#pragma warning disable CA1716 // Identifiers should not match keywords
#pragma warning disable SA1025 // Code inside a continuous comment should be tabbed correctly
#pragma warning disable SA1204 // Static members should appear before non-static members
#pragma warning disable 0693 // Type parameter has the same name as the type parameter from outer type
#pragma warning disable SA1512 // Single-line comments should not be followed by blank line
internal sealed partial class BlockDatabase : LocalDatabase
{
    /// <summary>
    /// Exchanges the places of two groups in the stored order. Nothing changes when the two Guids
    /// are equal or when either Guid is not among the stored groups.
    /// </summary>
    public void SwapRuleGroups(
        Guid first,
        Guid second)
    {
        var swapper = new GuidSwapper();
        swapper.firstGuid = first;
        swapper.secondGuid = second;
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584612470), true, false))
        lock (syncLock)
        {
            // Equal Guids return before any query, so no keys are rewritten.
            if (swapper.firstGuid == swapper.secondGuid) { return; }

            var query = ItemTableAccessor.GetTable().SelectAllFields();
            // Builds the current group order as Guids, highest group order key first, which is the
            // form ReorderRuleGroups expects.
            var groupGuids = query.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().OrderByDescending(DelegateCache.Instance.GetGroupOrderKey).ToArray().Select(DelegateCache.Instance.GetGroupGuid).ToArray();
            if (groupGuids.Contains(swapper.firstGuid) && groupGuids.Contains(swapper.secondGuid))
            {
                // Every Guid goes through swapper.GetOtherGuid, and the whole resulting array
                // becomes the new full order, so groups are never dropped from the list.
                var swapped = groupGuids.Select(guid => swapper.GetOtherGuid(guid)).ToArray();
                ReorderRuleGroups(swapped);
            }
        }
    }

    /// <summary>
    /// Rewrites sort keys so that groups follow groupIds, top first. Guids that match no group are
    /// skipped. Groups not listed come after the listed ones, ordered by the GetGroupName key
    /// descending.
    /// </summary>
    public void ReorderRuleGroups(
        IReadOnlyList<Guid> groupIds)
    {
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584612498), true, false))
        lock (syncLock)
        {
            // Get all groups in DB
            var groupQuery = ItemTableAccessor.GetTable().SelectAllFields();
            var groups = groupQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().ToArray();

            // Only rules with a null expires column are renumbered. Expired rules keep whatever
            // key they had.
            var ruleQuery = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetExpiresColumn().Eq(null));
            var rules = ruleQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleValues>().OrderByDescending(DelegateCache.Instance.GetRuleOrderKey).ToArray();

            var groupList = groups.ToList(); // Groups in the DB
            // Maps a group's database id to its slot. Only the relative order of the slots matters
            // later.
            var positions = new Dictionary<long, int>(); // Groups with a sort key (in the user-specified order)
            var position = 0;
            foreach (var groupId in groupIds)
            {
                var matcher = new ReferenceMatcher();
                matcher.Reference = groupId;
                // If a Guid appears twice, its later slot wins. For example, [A, B, A] gives A:0,
                // B:1, then A:2, so the final order is B, A. The gap left at slot 0 is harmless.
                var match = groupList.FirstOrDefault(group => matcher.Matches(group));
                if (match != null)
                {
                    var group = match;
                    positions[group.id] = position++;
                }
            }
            foreach (var group in groupList.OrderByDescending(DelegateCache.Instance.GetGroupName))
            {
                // Unlisted groups take the slots after every listed group.
                if (!positions.ContainsKey(group.id)) { positions[group.id] = position++; }
            }

            // One key is written per group and per unexpired rule, each 10 below the last. With 2
            // groups and 3 rules the start is 50: group 1 gets 40 and its two rules 30 and 20,
            // then group 2 gets 10 and its rule 0. Rules whose group id matches no group are not
            // written, so the last key then stays above 0.
            var sortKey = ((groups.Length + rules.Length) * 10);
            // Group ids in ascending slot order, which is the order they are written in.
            var orderedGroupIds = positions.OrderBy(DelegateCache.Instance.GetPairValue).Select(DelegateCache.Instance.GetPairKey).ToArray();
            // Group and rule keys are written together and committed only after the last update.
            // If an exception escapes before Commit, the transaction is disposed uncommitted.
            using (var transaction = GetOrStartTransaction(global::StringTable.GetPropertyName(-1584612498), 2863, global::StringTable.GetPropertyName(-1584643858)))
            {
                using (var groupUpdater = ItemTableAccessor.CreateUpdater(_sqliteConnection))
                using (var ruleUpdater = ObservationTableAccessor.CreateUpdater(_sqliteConnection))
                {
                    foreach (var groupId in orderedGroupIds)
                    {
                        // Update sort key of group
                        sortKey -= 10;
                        groupUpdater.SetCondition(ItemTableAccessor.GetIdColumn().Value(groupId));
                        // A group's order key lives in the column returned by GetSizeColumn.
                        // SaveRecord writes -999 to the same column for a default group it
                        // creates.
                        groupUpdater.SetUpdateValues(ItemTableAccessor.GetSizeColumn().Value(sortKey));
                        groupUpdater.Update(false);

                        // Within a group, rules keep their previous relative order (old key
                        // descending, then by name) and get fresh keys just below their group's
                        // key.
                        foreach (var rule in rules.Where(rule => rule.ruleGroupID == groupId).OrderByDescending(DelegateCache.Instance.GetRuleSortKey).ThenBy(DelegateCache.Instance.GetRuleName))
                        {
                            // Update sort key of rule
                            sortKey -= 10;
                            ruleUpdater.SetCondition(ObservationTableAccessor.GetIdColumn().Value(rule.id));
                            // A rule's key goes in the limit column, the same column InsertRecord
                            // and SaveRecord fill from GetSortOrder.
                            ruleUpdater.SetUpdateValues(ObservationTableAccessor.GetLimitColumn().Value(sortKey));
                            ruleUpdater.Update(false);
                        }
                    }

                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Inserts a new rule row and returns its database id. Only the default group is created on
    /// demand, with key 0. For any other group Guid, a group row must already exist, or First
    /// throws.
    /// </summary>
    public long InsertRecord(
        BlockRule rule)
    {
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584612533), true, false))
        lock (syncLock)
        {
            if (rule.GetGroupId() == GetDefaultGroupId())
            {
                // The kind column holds a group's Guid as a string, so the lookup compares against
                // rule.GetGroupId().ToString().
                var defaultQuery = ItemTableAccessor.GetTable().Select(new SqliteTableColumnDef[] { ItemTableAccessor.GetIdColumn() }).Where(ItemTableAccessor.GetKindColumn().Eq(rule.GetGroupId().ToString()));
                var defaultGroup = defaultQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<JustID>().FirstOrDefault();

                if (defaultGroup == null)
                {
                    InsertRuleGroup(GetDefaultGroupId(), global::StringTable.GetPropertyName(-1584612518), 0L);
                }
            }

            var groupQuery = ItemTableAccessor.GetTable().Select(new SqliteTableColumnDef[] { ItemTableAccessor.GetIdColumn() }).Where(ItemTableAccessor.GetKindColumn().Eq(rule.GetGroupId().ToString()));
            var group = groupQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<JustID>().First();

            using (var inserter = ObservationTableAccessor.CreateInserter(_sqliteConnection))
            {
                // Window and duration are stored as whole minutes; the long cast truncates, so
                // 90.5 minutes becomes 90. Addresses are MessagePack-serialized, the action is
                // stored as a byte, and the rule points to its group by database id, not by Guid.
                inserter.Set(ObservationTableAccessor.GetDescriptionColumn().Value(rule.GetId().ToString()), ObservationTableAccessor.GetEnabledColumn().Value(rule.IsEnabled()), ObservationTableAccessor.GetNameColumn().Value(rule.GetName()), ObservationTableAccessor.GetCreatedTicksColumn().Value((long)rule.GetWindow().TotalMinutes), ObservationTableAccessor.GetUpdatedTicksColumn().Value(rule.GetThreshold()), ObservationTableAccessor.GetSizeColumn().Value((long)rule.GetDuration().TotalMinutes), ObservationTableAccessor.GetHashColumn().Value(MessagePackSerializer.Serialize<ConditionComponentMsgPack>(rule.GetAddresses().ToUnion())), ObservationTableAccessor.GetOffsetColumn().Value((byte)rule.GetAction()), ObservationTableAccessor.GetCountColumn().Value(group.id), ObservationTableAccessor.GetLimitColumn().Value(rule.GetSortOrder()), ObservationTableAccessor.GetPinnedColumn().Value(rule.IsPinned()));

                var id = inserter.Insert();

                // Marks the rules as changed only after the insert has returned an id.
                UpdateRulesIsDirtyFlag(true);

                return id;
            }
        }
    }

    /// <summary>
    /// Writes the rule at the given database id, inserting or updating that row. A missing group is
    /// created with key 0 and a name built around the rule's name. This write sets no pinned column
    /// and leaves the dirty flag untouched.
    /// </summary>
    public void UpsertRecord(
        BlockRule rule,
        long id)
    {
        using (var scope = BeginScope(string.Format(global::StringTable.GetPropertyName(-1584612555), id, rule.GetName()), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();
            var query = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetKindColumn().Eq(rule.GetGroupId().ToString()));
            var group = query.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().FirstOrDefault();

            long groupId;
            if (group == null)
            {
                groupId = InsertRuleGroup(rule.GetGroupId(), global::StringTable.GetPropertyName(-1584612631) + rule.GetName() + global::StringTable.GetPropertyName(-1584612639), 0L);
            }
            else
            {
                groupId = group.id;
            }

            // The match is on the id column, so the rule's Guid in the description column is
            // overwritten with whatever rule.GetId() returns.
            ObservationTableAccessor.GetTable().InsertOrUpdateIfAlreadyExists(_sqliteConnection, ObservationTableAccessor.GetIdColumn().Eq(id), ObservationTableAccessor.GetEnabledColumn().Value(rule.IsEnabled()), ObservationTableAccessor.GetDescriptionColumn().Value(rule.GetId().ToString()), ObservationTableAccessor.GetNameColumn().Value(rule.GetName()), ObservationTableAccessor.GetCreatedTicksColumn().Value((long)rule.GetWindow().TotalMinutes), ObservationTableAccessor.GetUpdatedTicksColumn().Value(rule.GetThreshold()), ObservationTableAccessor.GetSizeColumn().Value((long)rule.GetDuration().TotalMinutes), ObservationTableAccessor.GetHashColumn().Value(MessagePackSerializer.Serialize<ConditionComponentMsgPack>(rule.GetAddresses().ToUnion())), ObservationTableAccessor.GetOffsetColumn().Value((byte)rule.GetAction()), ObservationTableAccessor.GetCountColumn().Value(groupId), ObservationTableAccessor.GetLimitColumn().Value(rule.GetSortOrder()));
        }
    }

    /// <summary>
    /// For each address that has a probe, inserts a row holding the group id, the formatted
    /// address, the joined hops, the probe's start time and the current time. Rows for addresses in
    /// the set that have no probe are deleted. Probes for addresses outside the set are ignored.
    /// </summary>
    public void ReplaceAddressGroups(
        long groupId,
        ImmutableHashSet<IPAddress> addresses,
        Dictionary<IPAddress, ProbeResult2> probes,
        Clock clock)
    {
        // The scope description lists every probe, including probes for addresses that are not in
        // the set.
        using (var scope = BeginScope(string.Format(global::StringTable.GetPropertyName(-1584612617), groupId, string.Join(global::StringTable.GetPropertyName(-1584589555), probes.Select(DelegateCache.Instance.DescribeProbe))), false, false))
        lock (syncLock)
        {
            scope.Checkpoint();

            using (var transaction = GetOrStartTransaction(global::StringTable.GetPropertyName(-1584612675), 2985, global::StringTable.GetPropertyName(-1584643858)))
            {
                // Captured once, so every row written by this call carries the same timestamp.
                var now = ToTimestamp(clock.GetNow());

                using (var inserter = CacheTableSchema.CreateInserter(_sqliteConnection))
                {
                    // The group id is set once, before the loop, and is carried into every Insert
                    // of this inserter.
                    inserter.Set(CacheTableSchema.GetSequenceColumn().Value(groupId));
                    var missingAddresses = new List<string>();
                    foreach (var address in addresses)
                    {
                        if (probes.TryGetValue(address, out var probe))
                        {
                            inserter.Set(
                                CacheTableSchema.GetNameColumn().Value(IpAddressConverter2.FormatAddress(
                                    address)),
                                CacheTableSchema.GetDescriptionColumn().Value(string.Join(
                                    global::StringTable.GetPropertyName(-1584589809),
                                    probe.GetHops())),
                                CacheTableSchema.GetSizeColumn().Value(
                                    ToTimestamp(
                                        probe.GetStartTime())),
                                CacheTableSchema.GetOffsetColumn().Value(now));
                            // Passes the table's index to Insert, so rows are written against that
                            // index.
                            inserter.Insert(CacheTableSchema.GetIndex());
                        }
                        else
                        {
                            missingAddresses.Add(IpAddressConverter2.FormatAddress(address));
                        }
                    }
                    // The delete is limited to this group and to addresses lacking a probe.
                    // Existing rows for addresses absent from the set are left alone.
                    if (missingAddresses.Any())
                    {
                        CacheTableSchema.GetTable().DeleteWhere(_sqliteConnection, CacheTableSchema.GetSequenceColumn().Eq(groupId) & CacheTableSchema.GetNameColumn().In(missingAddresses));
                    }
                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Builds one snapshot per detector and keys it by table id. Null snapshots are skipped, and a
    /// later detector with the same table id replaces an earlier one.
    /// </summary>
    public void LoadEntries(
        IEnumerable<Detector> detectors)
    {
        lock (syncLock)
        {
            foreach (var detector in detectors)
            {
                var snapshot = ObservationSnapshot.Create(detector, this);
                if (snapshot != null)
                {
                    entriesById[snapshot.GetTableId()] = snapshot;
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the pair has no observation type id. Otherwise it reports whether any row
    /// has both that owner id and the key.
    /// </summary>
    public bool HasEntry(
        NamePair pair,
        string key)
    {
        lock (syncLock)
        {
            var ownerId = FindObservationTypeId(pair);
            if (ownerId.HasValue)
            {
                var exists = entryTable.SelectAllFields()
                           .Where(
                              SqliteConditionBuilder.And(
                                  ownerIdColumn.Eq(ownerId.Value),
                                  keyColumn.Eq(key))
                           )
                           .Any(_sqliteConnection);
                return exists;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Does nothing when the pair has no observation type id. The insert does not look for an
    /// existing row with the same key, so callers that want one row per key can check HasEntry
    /// first.
    /// </summary>
    public void AddEntry(
        NamePair pair,
        string key,
        DateTime time)
    {
        lock (syncLock)
        {
            var ownerId = FindObservationTypeId(pair);
            if (ownerId.HasValue)
            {
                var id = ownerId.Value;
                using (var inserter = entryTable.GetInserter(_sqliteConnection))
                {
                    inserter.Set(ownerIdColumn.Value(id), keyColumn.Value(key), timestampColumn.Value(ToTimestamp(time)));
                    inserter.Insert();
                }
            }
        }
    }

    /// <summary>
    /// Maps each group row through ToSummary, keeps only those passing HasSummary, and unwraps them
    /// into (Guid, name, key) tuples.
    /// </summary>
    public IReadOnlyList<(Guid, string, long)> GetSummaries(
        ConditionConverter converter)
    {
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584611996), true, false))
        lock (syncLock)
        {
            var query = ItemTableAccessor.GetTable().SelectAllFields();
            return query.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().Select(DelegateCache.Instance.ToSummary).Where(DelegateCache.Instance.HasSummary).Select(DelegateCache.Instance.UnwrapSummary).ToArray();
        }
    }

    /// <summary>
    /// Returns each unexpired rule with its database id. Group ids are first mapped to Guids so
    /// that MapRule can resolve each rule's group, and rules whose mapping fails HasRecordPair are
    /// dropped.
    /// </summary>
    public IReadOnlyList<(BlockRule, long)> GetRecordPairs(
        ConditionConverter converter)
    {
        var context = new RuleMappingContext();
        context.conditionConverter = converter;
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584612019), true, false))
        lock (syncLock)
        {
            var groupQuery = ItemTableAccessor.GetTable().SelectAllFields();
            // ToDictionary throws if two group rows yield the same key from GetGroupId.
            context.groupGuids = groupQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().ToDictionary(DelegateCache.Instance.GetGroupId, DelegateCache.Instance.GetMappedGroupGuid);

            var ruleQuery = ObservationTableAccessor.GetTable().SelectAllFields().Where(ObservationTableAccessor.GetExpiresColumn().Eq(null));
            return ruleQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleValues>().Select(rule => context.MapRule(rule)).Where(DelegateCache.Instance.HasRecordPair).Select(DelegateCache.Instance.UnwrapRecordPair).ToArray();
        }
    }

    /// <summary>
    /// Upserts a rule keyed by its Guid in the description column. If the rule's group Guid has no
    /// row, the rule goes to the group with the default name, which is created when absent.
    /// </summary>
    public void SaveRecord(
        BlockRule rule)
    {
        using (var scope = BeginScope(global::StringTable.GetPropertyName(-1584612001), true, false))
        lock (syncLock)
        {
            var idQuery = ItemTableAccessor.GetTable().Select(new SqliteTableColumnDef[] { ItemTableAccessor.GetIdColumn() }).Where(ItemTableAccessor.GetKindColumn().Eq(rule.GetGroupId().ToString()));
            long? groupId = idQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<JustID>().FirstOrDefault()?.id;
            if (!groupId.HasValue)
            {
                var defaultQuery = ItemTableAccessor.GetTable().SelectAllFields().Where(ItemTableAccessor.GetNameColumn().Eq(global::StringTable.GetPropertyName(-1584612518)));
                var defaultGroup = defaultQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RuleGroupValues>().FirstOrDefault();
                if (defaultGroup != null)
                {
                    groupId = defaultGroup.id;
                }
                else
                {
                    // create the default rule group if it doesn't exist
                    using (var inserter = ItemTableAccessor.CreateInserter(_sqliteConnection))
                    {
                        // The created default group gets a fresh random Guid and key -999. That
                        // places it below every key ReorderRuleGroups writes, which never go under
                        // 0, until the next reorder. The rule then sits in a group whose Guid
                        // differs from rule.GetGroupId().
                        inserter.Set(ItemTableAccessor.GetNameColumn().Value(global::StringTable.GetPropertyName(-1584612518)), ItemTableAccessor.GetKindColumn().Value(Guid.NewGuid().ToString()), ItemTableAccessor.GetSizeColumn().Value(-999L));
                        groupId = inserter.Insert();
                    }
                }
            }

            // Every branch above assigns groupId, so Value is set here.
            long resolvedGroupId = groupId.Value;
            ObservationTableAccessor.GetTable().InsertOrUpdateIfAlreadyExists(_sqliteConnection, ObservationTableAccessor.GetDescriptionColumn().Eq(rule.GetId().ToString()), ObservationTableAccessor.GetEnabledColumn().Value(rule.IsEnabled()), ObservationTableAccessor.GetDescriptionColumn().Value(rule.GetId().ToString()), ObservationTableAccessor.GetNameColumn().Value(rule.GetName()), ObservationTableAccessor.GetCreatedTicksColumn().Value((long)rule.GetWindow().TotalMinutes), ObservationTableAccessor.GetUpdatedTicksColumn().Value(rule.GetThreshold()), ObservationTableAccessor.GetSizeColumn().Value((long)rule.GetDuration().TotalMinutes), ObservationTableAccessor.GetHashColumn().Value(MessagePackSerializer.Serialize<ConditionComponentMsgPack>(rule.GetAddresses().ToUnion())), ObservationTableAccessor.GetOffsetColumn().Value((byte)rule.GetAction()), ObservationTableAccessor.GetCountColumn().Value(resolvedGroupId), ObservationTableAccessor.GetLimitColumn().Value(rule.GetSortOrder()), ObservationTableAccessor.GetPinnedColumn().Value(rule.IsPinned()));

            UpdateRulesIsDirtyFlag(true);
        }
    }

    /// <summary>
    /// Marks the rule with this Guid as expired by stamping the current time. The row stays in the
    /// table, but ReorderRuleGroups and GetRecordPairs skip it from then on.
    /// </summary>
    public void ExpireRule(
        Guid id,
        Clock clock)
    {
        lock (syncLock)
        {
            using (var updater = ObservationTableAccessor.CreateUpdater(_sqliteConnection))
            {
                updater.SetCondition(
                    ObservationTableAccessor.GetDescriptionColumn().Value(id.ToString()));
                updater.SetUpdateValues(
                    ObservationTableAccessor.GetExpiresColumn().Value(
                        ToTimestamp(
                            clock.GetNow())));
                updater.Update();
            }
        }
    }

    /// <summary>
    /// Renames the group whose kind column holds this Guid. The sort key and the rules are left as
    /// they are.
    /// </summary>
    public void RenameRuleGroup(
        Guid id,
        string name)
    {
        lock (syncLock)
        {
            using (var updater = ItemTableAccessor.CreateUpdater(_sqliteConnection))
            {
                updater.SetCondition(
                    ItemTableAccessor.GetKindColumn().Value(id.ToString()));
                updater.SetUpdateValues(
                    ItemTableAccessor.GetNameColumn().Value(name));
                updater.Update();
            }
        }
    }
}
#pragma warning restore SA1512 // Single-line comments should not be followed by blank line
#pragma warning restore 0693 // Type parameter has the same name as the type parameter from outer type
#pragma warning restore SA1204 // Static members should appear before non-static members
#pragma warning restore SA1025 // Code inside a continuous comment should be tabbed correctly
#pragma warning restore CA1716 // Identifiers should not match keywords
#pragma warning restore CA1707 // Remove the underscores from member name
#pragma warning restore IDE0079 // Remove unnecessary suppression
