/*
 * Keeps the SQLite block tables for IP ranges in step: it reads effective blocks and whole-table
 * snapshots, rebuilds a range's combined culled block and continuous block rows from its live
 * culled blocks, and lists or stores expiring IPs and ranges. Each entry point opens a
 * DatabaseScope through CreateScope and then takes syncLock, so all work on the shared
 * _sqliteConnection is serialized; GetNextId relies on that lock already being held. ID lists are
 * kept as text built by FormatIdList and extended by AddToIdList, which RecombineCulledBlocks uses
 * to record which combined rows a continuous block has replaced.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal sealed partial class BlockDatabase
    : LocalDatabase
{
    /// <summary>
    /// Returns list with id added, or list unchanged if id is already in it. The list is scanned as
    /// bracketed, comma-separated numbers; for example "[3, 5]" with id 7 parses 3, then 5, reaches
    /// ']' and is cut at its last ']' before the formatted id is appended, while id 5 returns the
    /// list as is.
    /// </summary>
    private string AddToIdList(string list, long id)
    {
        // The same text FormatIdList returns for zero IDs, or an empty string, starts a fresh list
        // in the one-ID form FormatIdList uses.
        if (list == StringTable.GetPropertyName(-1584629384) || list == string.Empty)
        {
            return string.Format(StringTable.GetPropertyName(-1584629389), id);
        }

        // Leading whitespace is skipped so a list such as " [1]" is still scanned as bracketed.
        var trimmed = list.AsSpan().TrimStart();
        if (!trimmed.IsEmpty && trimmed[0] == '[')
        {
            var remaining = trimmed.Slice(1);
            while (true)
            {
                // Whitespace after each comma is trimmed here, and TrimEnd below trims it before
                // the separator, so "[3 , 5]" parses the same as "[3,5]".
                remaining = remaining.TrimStart();
                if (remaining.IsEmpty)
                {
                    break;
                }
                else if (remaining[0] == ']')
                {
                    // Reaching ']' means id was not found; everything after the last ']' in the
                    // original string is dropped before the formatted id is appended.
                    return list.Substring(0, list.LastIndexOf(']')) + string.Format(StringTable.GetPropertyName(-1584629433), id);
                }

                // With no comma or ']' left, the text has no closing bracket and scanning stops,
                // falling through to the one-ID result.
                var separator = remaining.IndexOfAny(',', ']');
                if (separator == -1)
                {
                    break;
                }
                else if (long.TryParse(remaining.Slice(0, separator).TrimEnd(), out var existing) && existing == id)
                {
                    return list;
                }

                // Slicing at the separator keeps a ']' for the next pass, while a comma is removed
                // so the next entry is read.
                remaining = remaining.Slice(separator).TrimStart(',');
            }
        }

        // Text that does not start with '[' or has no closing ']' is replaced by a list holding
        // only id.
        return string.Format(StringTable.GetPropertyName(-1584629389), id);
    }

    /// <summary>
    /// Turns IDs into the stored list text: zero IDs give one fixed table string, one ID a
    /// formatted single-ID string, and two or more a bracketed list such as [4,9] for 4 and 9.
    /// Order and duplicates are kept as given; callers pass distinct values where needed.
    /// </summary>
    private string FormatIdList(IReadOnlyList<long> ids)
    {
        string text = string.Empty;
        if (ids.Count == 0)
        {
            text = StringTable.GetPropertyName(-1584629384);
        }
        else if (ids.Count == 1)
        {
            text = string.Format(StringTable.GetPropertyName(-1584629389), ids[0]);
        }
        else
        {
            // Count * 3 is only a starting capacity; the builder grows if the IDs need more room.
            var builder = new System.Text.StringBuilder(ids.Count * 3);

            // The first pass writes '[' and later passes write ',', so no separator precedes the
            // first ID or trails the last.
            char separator = '[';
            foreach (var id in ids)
            {
                builder.Append(separator);

                builder.Append(id);

                separator = ',';
            }

            builder.Append(']');

            text = builder.ToString();
        }

        return text;
    }

    /// <summary>
    /// Loads the non-expired block for an IP range from the database. This method is thread-safe.
    /// </summary>
    /// <param name="range">The IP range to look up.</param>
    /// <param name="clock">The clock used as a baseline to assess whether blocks have expired.</param>
    public (long, DateTime, IReadOnlyList<long>, IReadOnlyList<CacheItem>, DateTime)? GetEffectiveBlock(IPRange range, Clock clock)
    {
        // The scope is read-only because this method only runs a select.
        using (var scope = CreateScope(StringTable.GetPropertyName(-1584614416), true, false))
        {
            lock (syncLock)
            {
                // The clock is converted to the database time form so it can be compared with
                // stored columns.
                var now = ToDbTime(clock.GetUtcTime());

                // A row counts only when its key matches the range text, its expires column is
                // null and its size column is greater than now.
                var query = SqliteTableQueryExtensions.SelectAllFields(ContentTableSchema.GetTable()).Where(ContentTableSchema.GetKeyColumn().Eq(range.ToString()) & ContentTableSchema.GetExpiresColumn().Eq((long?)null) & ContentTableSchema.GetSizeColumn().Gt(now));
                // Only the first matching row is used if several qualify.
                var block = query.Execute(_sqliteConnection, false, null, false, scope).Parse<EffectiveBlockValues>().FirstOrDefault();
                if (block != null)
                {
                    // The tuple holds the row ID, block end time, parsed recommended IDs,
                    // conditions mapped to cache items, and generation time.
                    return (block.id, FromDbTime(block.blockEndTimestamp), ParseIdList(block.recommendedBlockIDs), ConditionMapper.FromConditions(block.blockConditions), FromDbTime(block.generatedTimestamp));
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Every scope shares scopeLockPool and syncLock, the same lock the callers take after creating
    /// it.
    /// </summary>
    private DatabaseScope CreateScope(string name, bool readOnly, bool quiet)
    {
        return new DatabaseScope(name, _logger, readOnly, quiet, scopeLockPool, syncLock);
    }

    /// <summary>
    /// Gets the next possible ID for a table.
    /// </summary>
    /// <param name="table">The table.</param>
    private long GetNextId(SqliteTableDef table)
    {
        // The caller must already hold syncLock; both callers in this class call it inside their
        // lock block.
        AssertLockHeld(syncLock, StringTable.GetPropertyName(-1584614447));
        using (var command = _sqliteConnection.CreateCommand())
        {
            // The command joins the current transaction when one exists so it sees uncommitted
            // rows.
            var transaction = GetOrBeginTransaction(StringTable.GetPropertyName(-1584614447), StringTable.GetPropertyName(-1584643858), 3934);
            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            command.CommandText = StringTable.GetPropertyName(-1584614468) + table.IDColumn + StringTable.GetPropertyName(-1584614514) + table;
            // A long scalar such as 41 yields 42; any other result, such as null or DBNull from an
            // empty table, yields 1.
            var result = command.ExecuteScalar();
            if (result is long)
            {
                return (long)result + 1;
            }

            return 1;
        }
    }

    /// <summary>
    /// Gets the current rows of the recommended, effective, culled, combined culled and continuous blocks, together with the next ID of each table.
    /// </summary>
    internal BlockSnapshot2 GetLatestBlockValues(Clock clock)
    {
        // This scope is not read-only, though every step below only reads.
        using (var scope = CreateScope(StringTable.GetPropertyName(-1584614500), false, false))
        {
            lock (syncLock)
            {
                // The checkpoint runs before the reads so all five tables are read at one point
                // under the lock.
                scope.Checkpoint();

                // Recommended and continuous rows count as current when their parent ID is null;
                // the other three tables use a null expires column.
                var recommendedQuery = SqliteTableQueryExtensions.SelectAllFields(RecommendedBlockTable.GetTable()).Where(RecommendedBlockTable.GetParentIdColumn().Eq((long?)null));
                var recommended = recommendedQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<RecommendedBlockValues>().ToArray();

                var effectiveQuery = SqliteTableQueryExtensions.SelectAllFields(ContentTableSchema.GetTable()).Where(ContentTableSchema.GetExpiresColumn().Eq((long?)null));
                var effective = effectiveQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<EffectiveBlockValues>().ToArray();

                var culledQuery = SqliteTableQueryExtensions.SelectAllFields(CulledBlockTable.GetTable()).Where(CulledBlockTable.GetExpiresColumn().Eq((long?)null));
                var culled = culledQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<CulledBlockValues>().ToArray();

                var combinedQuery = SqliteTableQueryExtensions.SelectAllFields(CombinedCulledBlockTable.GetTable()).Where(CombinedCulledBlockTable.GetExpiresColumn().Eq((long?)null));
                var combined = combinedQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<CombinedCulledBlockValues>().ToArray();

                var continuousQuery = SqliteTableQueryExtensions.SelectAllFields(ContinuousBlockTable.GetTable()).Where(ContinuousBlockTable.GetParentIdColumn().Eq((long?)null));
                var continuous = continuousQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<ContinuousBlockValues>().ToArray();

                // Next IDs are read inside the same lock, so each matches the rows just returned.
                return new BlockSnapshot2(recommended, GetNextId(RecommendedBlockTable.GetTable()), effective, GetNextId(ContentTableSchema.GetTable()), culled, GetNextId(CulledBlockTable.GetTable()), combined, GetNextId(CombinedCulledBlockTable.GetTable()), continuous, GetNextId(ContinuousBlockTable.GetTable()));
            }
        }
    }

    /// <summary>
    /// Rebuilds the combined culled row and the continuous row for range from its unexpired culled
    /// blocks whose block end lies after the clock's now, all in one transaction committed at the
    /// end. The timing children only measure steps and do not change what is written.
    /// </summary>
    public void RecombineCulledBlocks(IPRange range, QueryOptions.TimingScope timing, Clock clock)
    {
        using (var scope = CreateScope(string.Format(StringTable.GetPropertyName(-1584614598), range), false, false))
        {
            lock (syncLock)
            {
                scope.Checkpoint();
                var totalTiming = timing.StartChild(StringTable.GetPropertyName(-1584614629));
                var queryTiming = totalTiming.StartChild(StringTable.GetPropertyName(-1584614659));
                var timer = ElapsedTimer.StartNew();
                var now = ToDbTime(clock.GetUtcTime());
                var transactionTiming = queryTiming.StartChild(StringTable.GetPropertyName(-1584614669));
                // All reads and writes below run in this one transaction, so the previous combined
                // row is expired and its replacement inserted together at Commit.
                using (var transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584614629), 4233, StringTable.GetPropertyName(-1584643858)))
                {
                    transactionTiming.End();
                    // Culled blocks count only when their IP matches the range, they are not
                    // expired and their block end is still in the future.
                    var culledQuery = SqliteTableQueryExtensions.SelectAllFields(CulledBlockTable.GetTable()).Where(CulledBlockTable.GetIpColumn().Eq(range.ToString()) & CulledBlockTable.GetExpiresColumn().Eq((long?)null) & CulledBlockTable.GetBlockEndColumn().Gt(now));
                    var culledBlocks = culledQuery.Execute(_sqliteConnection, true, null, false, scope).Parse<CulledBlockValues>().ToArray();
                    queryTiming.End();

                    // With no live culled blocks left, every unexpired combined row for the range
                    // is expired and the current continuous row is closed.
                    if (culledBlocks.Length == 0)
                    {
                        var endTiming = totalTiming.StartChild(StringTable.GetPropertyName(-1584614713));
                        var combinedTiming = endTiming.StartChild(StringTable.GetPropertyName(-1584614700));
                        using (var combinedUpdater = CombinedCulledBlockTable.CreateUpdater(_sqliteConnection))
                        {
                            combinedUpdater.SetCondition(CombinedCulledBlockTable.GetIpColumn().Eq(range.ToString()) & CombinedCulledBlockTable.GetExpiresColumn().Eq((long?)null));
                            // Marks rows expired by writing now into the expires column instead of
                            // deleting them.
                            combinedUpdater.SetUpdateValues(new SqliteTableFieldValue[] { CombinedCulledBlockTable.GetExpiresColumn().Value((long?)now) });
                            combinedTiming.End();
                            combinedUpdater.Update(true);
                            var continuousTiming = endTiming.StartChild(StringTable.GetPropertyName(-1584614746));
                            using (var continuousUpdater = ContinuousBlockTable.CreateUpdater(_sqliteConnection))
                            {
                                continuousUpdater.SetCondition(ContinuousBlockTable.GetNameColumn().Eq(range.ToString()) & ContinuousBlockTable.GetParentIdColumn().Eq((long?)null));
                                // Writing now into the parent ID column means the row no longer
                                // matches the parent-null filters used elsewhere, and the path
                                // column is set to a fixed table string.
                                continuousUpdater.SetUpdateValues(new SqliteTableFieldValue[] { ContinuousBlockTable.GetParentIdColumn().Value((long?)now), ContinuousBlockTable.GetPathColumn().Value(StringTable.GetPropertyName(-1584629393)) });
                                continuousTiming.End();
                                continuousUpdater.Update(true);
                                endTiming.End();
                            }
                        }
                    }
                    else
                    {
                        var recombineTiming = totalTiming.StartChild(StringTable.GetPropertyName(-1584614733));
                        var previousTiming = recombineTiming.StartChild(StringTable.GetPropertyName(-1584614784));
                        var maxTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614768));
                        // The newest block end becomes the combined row's end; blocks ending at
                        // 100, 250 and 180 give 250.
                        long latestEnd = culledBlocks.Max(DelegateCache.Instance.GetBlockEnd);
                        maxTiming.End();
                        long? previousCombinedId = null;
                        var selectTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614787));
                        var combinedQuery = SqliteTableQueryExtensions.SelectAllFields(CombinedCulledBlockTable.GetTable()).Where(CombinedCulledBlockTable.GetIpColumn().Eq(range.ToString()) & CombinedCulledBlockTable.GetExpiresColumn().Eq((long?)null));
                        selectTiming.End();
                        var executeTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614840));
                        var combinedReader = combinedQuery.Execute(_sqliteConnection, true, executeTiming, false, scope);
                        executeTiming.End();
                        var parseTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614831));
                        // Only the first unexpired combined row is read here, and only that row is
                        // expired below.
                        var previousCombined = combinedReader.Parse<CombinedCulledBlockValues>().FirstOrDefault();
                        parseTiming.End();
                        if (previousCombined != null)
                        {
                            // Its ID is kept so it can be added to the continuous row's list of
                            // earlier combined rows.
                            previousCombinedId = previousCombined.id;
                            var updaterTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614852));
                            using (var combinedUpdater = CombinedCulledBlockTable.CreateUpdater(_sqliteConnection))
                            {
                                combinedUpdater.SetCondition(CombinedCulledBlockTable.GetIdColumn().Eq(previousCombined.id));
                                combinedUpdater.SetUpdateValues(new SqliteTableFieldValue[] { CombinedCulledBlockTable.GetExpiresColumn().Value((long?)now) });
                                updaterTiming.End();
                                var updateTiming = previousTiming.StartChild(StringTable.GetPropertyName(-1584614903));
                                combinedUpdater.Update(true);
                                updateTiming.End();
                            }
                        }

                        previousTiming.End();
                        var collectTiming = recombineTiming.StartChild(StringTable.GetPropertyName(-1584614892));
                        // Recommended IDs are merged and deduplicated across culled blocks; lists
                        // [3,5] and [5,8] give [3,5,8].
                        var recommendedIds = culledBlocks.SelectMany(GetRecommendedBlockIds).Distinct().ToArray();
                        // Effective block IDs are deduplicated too, so two culled blocks from
                        // effective block 7 record it once.
                        var distinctIds = culledBlocks.Select(DelegateCache.Instance.GetEffectiveBlockId).Distinct().ToArray();
                        collectTiming.End();
                        var insertTiming = recombineTiming.StartChild(StringTable.GetPropertyName(-1584613890));
                        // The recommended list text is formatted once because both the combined
                        // row and the continuous row store it.
                        var recommendedIdList = FormatIdList(recommendedIds);
                        var inserterTiming = insertTiming.StartChild(StringTable.GetPropertyName(-1584613938));
                        long combinedId;
                        using (var combinedInserter = CombinedCulledBlockTable.CreateInserter(_sqliteConnection))
                        {
                            // The new combined row stores the IDs of all culled blocks used, as
                            // well as the recommended and effective ID lists and the current time.
                            combinedInserter.Set(new SqliteTableFieldValue[] { CombinedCulledBlockTable.GetIpColumn().Value(range.ToString()), CombinedCulledBlockTable.GetBlockEndColumn().Value(latestEnd), CombinedCulledBlockTable.GetCulledColumn().Value(FormatIdList(culledBlocks.Select(DelegateCache.Instance.GetId).ToArray())), CombinedCulledBlockTable.GetRecommendedColumn().Value(recommendedIdList), CombinedCulledBlockTable.GetEffectiveColumn().Value(FormatIdList(distinctIds)), CombinedCulledBlockTable.GetGeneratedColumn().Value(now) });
                            inserterTiming.End();
                            // The returned ID links the new combined row to the continuous block
                            // below.
                            combinedId = combinedInserter.Insert(null, true, false);
                        }

                        insertTiming.End();
                        var continuousTiming = recombineTiming.StartChild(StringTable.GetPropertyName(-1584613932));
                        var selectContinuousTiming = continuousTiming.StartChild(StringTable.GetPropertyName(-1584613980));
                        // The continuous block is looked up by range name among rows whose parent
                        // ID is null.
                        var continuousQuery = SqliteTableQueryExtensions.SelectAllFields(ContinuousBlockTable.GetTable()).Where(ContinuousBlockTable.GetNameColumn().Eq(range.ToString()) & ContinuousBlockTable.GetParentIdColumn().Eq((long?)null));
                        var continuousBlock = continuousQuery.Execute(_sqliteConnection, false, null, false, scope).Parse<ContinuousBlockValues>().FirstOrDefault();
                        selectContinuousTiming.End();
                        if (continuousBlock != null)
                        {
                            var idsTiming = continuousTiming.StartChild(StringTable.GetPropertyName(-1584613961));
                            // When a combined row was just expired, its ID is added to the
                            // continuous row's earlier-combined list; AddToIdList leaves the list
                            // unchanged if the ID is already there.
                            var combinedIds = previousCombinedId.HasValue
                                ? AddToIdList(continuousBlock.previousCombinedCulledBlockIDs, previousCombinedId.Value)
                                : continuousBlock.previousCombinedCulledBlockIDs;
                            idsTiming.End();
                            var updaterTiming = continuousTiming.StartChild(StringTable.GetPropertyName(-1584614010));
                            using (var continuousUpdater = ContinuousBlockTable.CreateUpdater(_sqliteConnection))
                            {
                                continuousUpdater.SetCondition(ContinuousBlockTable.GetIdColumn().Eq(continuousBlock.id));
                                // The existing continuous row is repointed at the new combined
                                // row, with its created column set to the latest block end and its
                                // text column to the recommended IDs.
                                continuousUpdater.SetUpdateValues(new SqliteTableFieldValue[] { ContinuousBlockTable.GetCreatedColumn().Value(latestEnd), ContinuousBlockTable.GetLengthColumn().Value(combinedId), ContinuousBlockTable.GetHashColumn().Value(combinedIds), ContinuousBlockTable.GetTextColumn().Value(recommendedIdList) });
                                updaterTiming.End();
                                var updateTiming = continuousTiming.StartChild(StringTable.GetPropertyName(-1584614040));
                                continuousUpdater.Update(true);
                                updateTiming.End();
                            }
                        }
                        else
                        {
                            var continuousInserterTiming = continuousTiming.StartChild(StringTable.GetPropertyName(-1584614068));
                            using (var continuousInserter = ContinuousBlockTable.CreateInserter(_sqliteConnection))
                            {
                                // A new continuous row starts with an empty earlier-combined list
                                // and now in its size column, since no combined row preceded it.
                                continuousInserter.Set(new SqliteTableFieldValue[] { ContinuousBlockTable.GetNameColumn().Value(range.ToString()), ContinuousBlockTable.GetCreatedColumn().Value(latestEnd), ContinuousBlockTable.GetLengthColumn().Value(combinedId), ContinuousBlockTable.GetHashColumn().Value(FormatIdList(Array.Empty<long>())), ContinuousBlockTable.GetSizeColumn().Value(now), ContinuousBlockTable.GetTextColumn().Value(recommendedIdList) });
                                continuousInserterTiming.End();
                                continuousInserter.Insert(null, true, false);
                            }
                        }

                        continuousTiming.End();
                        recombineTiming.End();
                    }

                    var commitTiming = queryTiming.StartChild(StringTable.GetPropertyName(-1584614055));
                    // Commit happens only after both branches finish, so a failure above leaves
                    // none of this call's writes committed.
                    transaction.Commit();
                    commitTiming.End();
                    var elapsed = timer.Elapsed();
                    totalTiming.End();
                    // Logs both the timing tree's total and the separate stopwatch reading.
                    _logger.LogDebug(StringTable.GetPropertyName(-1584614104), totalTiming.Elapsed(), elapsed);
                }
            }
        }
    }

    /// <summary>
    /// Returns up to 85 names from ExpiredIpTable whose count column is below time, read in
    /// ascending count order. The result is a set, so repeated names collapse and it may hold fewer
    /// than 85 entries.
    /// </summary>
    public ImmutableHashSet<string> GetExpiredIps(DateTime time)
    {
        using (var scope = CreateScope(StringTable.GetPropertyName(-1584614264), true, false))
        {
            lock (syncLock)
            {
                var cutoff = ToDbTime(time);
                // The limit caps each call at 85 rows, taking the lowest count values first.
                var query = SqliteTableQueryExtensions.Select(ExpiredIpTable.GetTable(), new SqliteTableColumnDef[] { ExpiredIpTable.GetNameColumn() }).Where(ExpiredIpTable.GetCountColumn().Lt(cutoff)).OrderBy(ExpiredIpTable.GetCountColumn().Ascending(), true).Limit(85);
                var ips = query.Execute(_sqliteConnection, false, null, true, scope).Parse<JustIP>().Select(DelegateCache.Instance.GetIp).ToImmutableHashSet();
                _logger.LogInformation(StringTable.GetPropertyName(-1584614293), ObjectDumper.DumpToString(ips));
                return ips;
            }
        }
    }

    /// <summary>
    /// Returns up to 85 range texts from combined culled rows whose expires column is below time,
    /// lowest first. Under SQL comparison rules, rows with a null expires column, the unexpired
    /// ones, do not match.
    /// </summary>
    public ImmutableHashSet<string> GetExpiredCombinedCulledRanges(DateTime time)
    {
        using (var scope = CreateScope(StringTable.GetPropertyName(-1584614308), true, false))
        {
            lock (syncLock)
            {
                var cutoff = ToDbTime(time);
                var query = SqliteTableQueryExtensions.Select(CombinedCulledBlockTable.GetTable(), new SqliteTableColumnDef[] { CombinedCulledBlockTable.GetIpColumn() }).Where(CombinedCulledBlockTable.GetExpiresColumn().Lt((long?)cutoff)).OrderBy(CombinedCulledBlockTable.GetExpiresColumn().Ascending(), true).Limit(85);
                var ranges = query.Execute(_sqliteConnection, false, null, true, scope).Parse<JustIP>().Select(DelegateCache.Instance.GetRangeText).ToImmutableHashSet();
                _logger.LogInformation(StringTable.GetPropertyName(-1584614362), ObjectDumper.DumpToString(ranges));
                return ranges;
            }
        }
    }

    /// <summary>
    /// Inserts each IP with the same stored time through one inserter, inside the scope and lock;
    /// an empty list inserts nothing.
    /// </summary>
    public void StoreIps(IReadOnlyList<string> ips, DateTime time)
    {
        // The scope name includes the dumped IP list and the time, so it grows with the list.
        using (var scope = CreateScope(string.Format(StringTable.GetPropertyName(-1584614371), ObjectDumper.DumpToString(ips), time), false, false))
        {
            lock (syncLock)
            {
                scope.Checkpoint();
                var value = ToDbTime(time);
                using (var inserter = IpTable.CreateInserter(_sqliteConnection))
                {
                    // The time column is set once before the loop, and each pass sets only the
                    // name before inserting.
                    inserter.Set(new SqliteTableFieldValue[] { IpTable.GetValueColumn().Value(value) });
                    foreach (var ip in ips)
                    {
                        inserter.Set(new SqliteTableFieldValue[] { IpTable.GetNameColumn().Value(ip) });
                        // Each insert passes the table's unique index, which governs what happens
                        // when a name is already stored.
                        inserter.Insert(IpTable.GetUniqueIndex(), false, false);
                    }
                }
            }
        }
    }
}
