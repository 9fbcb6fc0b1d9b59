/*
 * Writes batches of rows into a local SQLite block database and reads continuous-block rows back
 * as records. Each batch writer follows the same steps. It opens a named DatabaseScope, takes
 * syncLock, and joins or starts a transaction through GetOrStartTransaction. It then applies one
 * inserter or updater to every list entry and commits. The readers query ContinuousBlockTable and
 * parse each row's recommended-id list. They collect the distinct ids so that
 * LoadRecommendedBlocks runs once per call, then build one result per row from the returned
 * details. PardonAddress records a pardon, keeps a per-address latest-timestamp row current and
 * can add the address to two range lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dapper;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : LocalDatabase
{
	/// <summary>
	/// Writes one row per tuple, and every row gets the same parentId. The two Guids are stored as
	/// their string form, the byte array as data and the long as the timestamp.
	/// </summary>
	public void InsertPayloads(IReadOnlyList<(Guid, Guid, byte[], long)> entries, Guid parentId)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618594), true, false))
		{
			lock (syncLock)
			{
				// The transaction is obtained while syncLock is held, so other callers that also
				// take syncLock cannot interleave rows on the shared connection.
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618594), 6055, StringTable.GetPropertyName(-1584643858)))
				{
					// One inserter serves the whole batch: Set replaces the field values before
					// each Insert, so no values carry over between rows.
					SqliteTableDef.IInserter inserter = SchemaAccessor.CreateInserter(_sqliteConnection);
					foreach ((Guid, Guid, byte[], long) entry in entries)
					{
						inserter.Set(new SqliteTableFieldValue[]
						{
							SchemaAccessor.GetPayloadColumn().Value(entry.Item1.ToString()),
							SchemaAccessor.GetParentIdColumn().Value(parentId.ToString()),
							SchemaAccessor.GetItemIdColumn().Value(entry.Item2.ToString()),
							SchemaAccessor.GetDataColumn().Value(entry.Item3),
							SchemaAccessor.GetTimestampColumn().Value(entry.Item4)
						});
						inserter.Insert(null, false, false);
					}
					// Commit runs only after every Insert has returned. An exception skips it and
					// leaves through the using block. An empty list inserts nothing but still
					// commits.
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// Has the same shape as InsertPayloads but writes to ArchiveTableSchema. The shared parentId
	/// goes into the url column as a string for every row.
	/// </summary>
	public void InsertArchiveEntries(IReadOnlyList<(Guid, Guid, byte[], long)> entries, Guid parentId)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618626), true, false))
		{
			lock (syncLock)
			{
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618626), 6072, StringTable.GetPropertyName(-1584643858)))
				{
					SqliteTableDef.IInserter inserter = ArchiveTableSchema.CreateInserter(_sqliteConnection);
					foreach ((Guid, Guid, byte[], long) entry in entries)
					{
						inserter.Set(new SqliteTableFieldValue[]
						{
							ArchiveTableSchema.GetHashColumn().Value(entry.Item1.ToString()),
							ArchiveTableSchema.GetUrlColumn().Value(parentId.ToString()),
							ArchiveTableSchema.GetTitleColumn().Value(entry.Item2.ToString()),
							ArchiveTableSchema.GetBodyColumn().Value(entry.Item3),
							ArchiveTableSchema.GetCreatedColumn().Value(entry.Item4)
						});
						inserter.Insert(null, false, false);
					}
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// The count argument is written into every row's count column. The address is stored through
	/// IpAddressConverter2.FormatAddress, and both DateTimes go through ToTimestamp into long
	/// columns.
	/// </summary>
	public void InsertObservations(IReadOnlyList<(string, Guid, IPAddress, DateTime, DateTime, string)> observations, long count)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618668), true, false))
		{
			lock (syncLock)
			{
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618668), 6091, StringTable.GetPropertyName(-1584643858)))
				{
					SqliteTableDef.IInserter inserter = ObservationTableDefs.CreateInserter(_sqliteConnection);
					foreach ((string, Guid, IPAddress, DateTime, DateTime, string) observation in observations)
					{
						inserter.Set(new SqliteTableFieldValue[]
						{
							ObservationTableDefs.GetKeyColumn().Value(observation.Item1),
							ObservationTableDefs.GetSourceColumn().Value(observation.Item2.ToString()),
							ObservationTableDefs.GetNamespaceColumn().Value(IpAddressConverter2.FormatAddress(observation.Item3)),
							ObservationTableDefs.GetStartColumn().Value(ToTimestamp(observation.Item4)),
							ObservationTableDefs.GetEndColumn().Value(ToTimestamp(observation.Item5)),
							ObservationTableDefs.GetValueColumn().Value(observation.Item6),
							ObservationTableDefs.GetCountColumn().Value(count)
						});
						inserter.Insert(null, false, false);
					}
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// The revision argument is shared by all rows. Item6 fills the hash column and Item7 the
	/// content column, and the times and address are converted as in InsertObservations.
	/// </summary>
	public void InsertIndexedBlocks(IReadOnlyList<(string, Guid, IPAddress, DateTime, DateTime, string, string)> blocks, long revision)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618703), true, false))
		{
			lock (syncLock)
			{
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618703), 6112, StringTable.GetPropertyName(-1584643858)))
				{
					SqliteTableDef.IInserter inserter = BlockIndexSchema.CreateInserter(_sqliteConnection);
					foreach ((string, Guid, IPAddress, DateTime, DateTime, string, string) block in blocks)
					{
						inserter.Set(new SqliteTableFieldValue[]
						{
							BlockIndexSchema.GetNameColumn().Value(block.Item1),
							BlockIndexSchema.GetKindColumn().Value(block.Item2.ToString()),
							BlockIndexSchema.GetPathColumn().Value(IpAddressConverter2.FormatAddress(block.Item3)),
							BlockIndexSchema.GetStartColumn().Value(ToTimestamp(block.Item4)),
							BlockIndexSchema.GetEndColumn().Value(ToTimestamp(block.Item5)),
							BlockIndexSchema.GetHashColumn().Value(block.Item6),
							BlockIndexSchema.GetRevisionColumn().Value(revision),
							BlockIndexSchema.GetContentColumn().Value(block.Item7)
						});
						inserter.Insert(null, false, false);
					}
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// For each pair, sets the match timestamp on observation rows whose key equals Item1.
	/// </summary>
	public void UpdateObservationMatches(IReadOnlyList<(string, DateTime)> matches)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618729), true, false))
		{
			lock (syncLock)
			{
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618729), 6132, StringTable.GetPropertyName(-1584643858)))
				{
					SqliteTableDef.IUpdater updater = ObservationTableDefs.CreateUpdater(_sqliteConnection);
					foreach ((string, DateTime) match in matches)
					{
						string key = match.Item1;
						DateTime matchedAt = match.Item2;
						// The condition and the values are set again on every pass, so each Update
						// applies only the current key and its time.
						updater.SetCondition(ObservationTableDefs.GetKeyColumn().Value(key));
						updater.SetUpdateValues(new SqliteTableFieldValue[] { ObservationTableDefs.GetMatchColumn().Value(new long?(ToTimestamp(matchedAt))) });
						updater.Update(false);
					}
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// Does the same for the block index: rows whose name equals Item1 get Item2, converted with
	/// ToTimestamp, in the expired column.
	/// </summary>
	public void UpdateIndexedBlockExpiry(IReadOnlyList<(string, DateTime)> expiries)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584618785), true, false))
		{
			lock (syncLock)
			{
				using (TransactionStackTransaction transaction = GetOrStartTransaction(StringTable.GetPropertyName(-1584618785), 6146, StringTable.GetPropertyName(-1584643858)))
				{
					SqliteTableDef.IUpdater updater = BlockIndexSchema.CreateUpdater(_sqliteConnection);
					foreach ((string, DateTime) expiry in expiries)
					{
						string name = expiry.Item1;
						DateTime expiredAt = expiry.Item2;
						updater.SetCondition(BlockIndexSchema.GetNameColumn().Value(name));
						updater.SetUpdateValues(new SqliteTableFieldValue[] { BlockIndexSchema.GetExpiredColumn().Value(new long?(ToTimestamp(expiredAt))) });
						updater.Update(false);
					}
					transaction.Commit();
				}
			}
		}
	}

	/// <summary>
	/// Returns one ActivityRecord per continuous-block row whose parent id is null, with the cache
	/// items and quads of its recommended blocks attached.
	/// </summary>
	public IReadOnlyList<ActivityRecord> GetActiveContinuousBlocks()
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584617717), true, false))
		{
			lock (syncLock)
			{
				// Eq(default(long?)) compares the parent id column with null, which selects the
				// rows that have no parent.
				SqliteTableSelectQuery query = ContinuousBlockTable.GetTable().SelectAllFields().Where(ContinuousBlockTable.GetParentIdColumn().Eq(default(long?)));
				ContinuousBlockValues[] blocks = query.Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), false, scope).Parse<ContinuousBlockValues>().ToArray();
				if (blocks != null)
				{
					var blocksWithIds = new List<(ContinuousBlockValues, IReadOnlyList<long>)>(blocks.Length);
					// The set removes ids shared between rows. For example, rows listing [3,5] and
					// [5,7] cause only 3, 5 and 7 to be loaded.
					var recommendedIds = new HashSet<long>(blocks.Length);
					foreach (ContinuousBlockValues block in blocks)
					{
						var ids = ParseIdList(block.recommendedBlockIDs);
						blocksWithIds.Add((block, ids));
						foreach (long id in ids)
						{
							recommendedIds.Add(id);
						}
					}
					var result = new List<ActivityRecord>();
					// One batched load for all rows, so the loop below only looks up ids in
					// memory.
					var details = LoadRecommendedBlocks(recommendedIds.ToArray(), false, false);
					foreach ((ContinuousBlockValues block, IReadOnlyList<long> ids) in blocksWithIds)
					{
						var cacheItems = new List<CacheItem>();
						var quads = new List<TextQuad>();
						foreach (long id in ids)
						{
							// An id with no entry in details is skipped, so a record can end up
							// with empty item and quad lists.
							if (details.TryGetValue(id, out var detail))
							{
								cacheItems.AddRange(detail.Item1);
								quads.AddRange(detail.Item2);
							}
						}
						// The record's time comes from blockEndTimestamp, converted back with
						// FromTimestamp.
						result.Add(new ActivityRecord(block.id, FromTimestamp(block.blockEndTimestamp), block.ip, block.combinedCulledBlockID, cacheItems, quads));
					}
					return result;
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Returns at most 25 sessions for rows whose name equals range.ToString(), ordered by the size
	/// column in descending order.
	/// </summary>
	public IReadOnlyList<ScanSession> GetContinuousBlockHistory(IPRange range)
	{
		using (DatabaseScope scope = OpenScope(string.Format(StringTable.GetPropertyName(-1584617758), range), true, true))
		{
			lock (syncLock)
			{
				SqliteTableSelectQuery query = ContinuousBlockTable.GetTable().SelectAllFields().Where(ContinuousBlockTable.GetNameColumn().Eq(range.ToString())).OrderBy(ContinuousBlockTable.GetSizeColumn().Descending(), true).Limit(25);
				ContinuousBlockValues[] blocks = query.Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), false, scope).Parse<ContinuousBlockValues>().ToArray();
				if (blocks != null)
				{
					var blocksWithIds = new List<(ContinuousBlockValues, IReadOnlyList<long>)>(blocks.Length);
					var recommendedIds = new HashSet<long>(blocks.Length);
					foreach (ContinuousBlockValues block in blocks)
					{
						var ids = ParseIdList(block.recommendedBlockIDs);
						blocksWithIds.Add((block, ids));
						foreach (long id in ids)
						{
							recommendedIds.Add(id);
						}
					}
					var result = new List<ScanSession>();
					// Unlike GetActiveContinuousBlocks, this load passes true as its third
					// argument.
					var details = LoadRecommendedBlocks(recommendedIds.ToArray(), false, true);
					foreach ((ContinuousBlockValues block, IReadOnlyList<long> ids) in blocksWithIds)
					{
						var cacheItems = new List<CacheItem>();
						var quads = new List<TextQuad>();
						string overrideCode = null;
						foreach (long id in ids)
						{
							if (details.TryGetValue(id, out var detail))
							{
								IReadOnlyList<CacheItem> items = detail.Item1;
								foreach (CacheItem item in items)
								{
									// The break leaves only the inner loop. A later recommended id
									// can therefore replace overrideCode. Once any item yields a
									// code, the lookup below is skipped and countryCode takes
									// that code.
									if (item.Metadata.TryGetValue(StringTable.GetPropertyName(-1584582041), out string value) && IpOverrideFormatter.Normalize(value) != StringTable.GetPropertyName(-1584590655))
									{
										overrideCode = value;
										break;
									}
								}
								cacheItems.AddRange(items);
								quads.AddRange(detail.Item2);
							}
						}
						// Without an override code from any item, countryCode stays null unless
						// the expired-IP lookup below supplies one.
						string countryCode = overrideCode != null ? IpOverrideFormatter.Normalize(overrideCode) : null;
						if (overrideCode == null && cacheItems.Any())
						{
							// Takes the highest address-list id over all items. DefaultIfEmpty(-1)
							// makes -1 mean that no item has a list, so ids {4, 9} give 9 and no
							// ids give -1.
							long listId = cacheItems.SelectMany<CacheItem, long>(DelegateCache.Instance.GetAddressListIds).DefaultIfEmpty(-1L).Max();
							if (listId != -1L)
							{
								// Reads the value column of the ExpiredIpTable row with that id,
								// and uses only the first parsed row.
								ObservationValues observation = SqliteTableQueryExtensions.Select(ExpiredIpTable.GetTable(), new SqliteTableColumnDef[] { ExpiredIpTable.GetValueColumn() }).Where(ExpiredIpTable.GetIdColumn().Eq(listId)).Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), false, null).Parse<ObservationValues>().FirstOrDefault();
								if (observation != null)
								{
									string normalized = IpOverrideFormatter.Normalize(observation.countryCode);
									// The normalized code replaces countryCode only when it is
									// non-null and differs from the excluded normalized value.
									if (normalized != null && normalized != StringTable.GetPropertyName(-1584590655))
									{
										countryCode = normalized;
									}
								}
							}
						}
						// Rows whose block end is earlier than their first-generated time are
						// dropped. For example, first-generated 100 and end 90 give no session.
						if (block.blockEndTimestamp >= block.firstGeneratedTimestamp)
						{
							DateTime firstGenerated = FromTimestamp(block.firstGeneratedTimestamp);
							DateTime blockEnd = FromTimestamp(block.blockEndTimestamp);
							// A null endedTimestamp stays null rather than being converted.
							DateTime? ended = block.endedTimestamp.HasValue ? FromTimestamp(block.endedTimestamp.Value) : (DateTime?)null;
							result.Add(new ScanSession(block.id, firstGenerated, blockEnd, ended, block.ip, block.combinedCulledBlockID, cacheItems, quads, countryCode));
						}
					}
					return result;
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Selects rows whose size column lies between the converted from and to values, with both ends
	/// included.
	/// </summary>
	public IReadOnlyList<ArchivedSession> GetContinuousBlocksInPeriod(DateTime from, DateTime to)
	{
		using (DatabaseScope scope = OpenScope(StringTable.GetPropertyName(-1584617795), true, false))
		{
			lock (syncLock)
			{
				long fromTimestamp = ToTimestamp(from);
				long toTimestamp = ToTimestamp(to);
				SqliteTableSelectQuery query = ContinuousBlockTable.GetTable().SelectAllFields().Where(ContinuousBlockTable.GetSizeColumn().GtEq(fromTimestamp) & ContinuousBlockTable.GetSizeColumn().LtEq(toTimestamp));
				ContinuousBlockValues[] blocks = query.Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), false, scope).Parse<ContinuousBlockValues>().ToArray();
				// Here the parsed array is used directly, and the null branch of the other readers
				// is absent.
				var blocksWithIds = new List<(ContinuousBlockValues, IReadOnlyList<long>)>(blocks.Length);
				var recommendedIds = new HashSet<long>(blocks.Length);
				foreach (ContinuousBlockValues block in blocks)
				{
					var ids = ParseIdList(block.recommendedBlockIDs);
					blocksWithIds.Add((block, ids));
					foreach (long id in ids)
					{
						recommendedIds.Add(id);
					}
				}
				var result = new List<ArchivedSession>();
				var details = LoadRecommendedBlocks(recommendedIds.ToArray(), false, true);
				foreach ((ContinuousBlockValues block, IReadOnlyList<long> ids) in blocksWithIds)
				{
					var cacheItems = new List<CacheItem>();
					foreach (long id in ids)
					{
						if (details.TryGetValue(id, out var detail))
						{
							cacheItems.AddRange(detail.Item1);
						}
					}
					// A session is kept only if at least one of its cache items has an address
					// list that DelegateCache.Instance.IsAddressListActive reports as active. Rows
					// with no loaded items are therefore left out.
					if (cacheItems.Any(DelegateCache.Instance.IsAddressListActive))
					{
						result.Add(new ArchivedSession(block.id, FromTimestamp(block.firstGeneratedTimestamp), FromTimestamp(block.blockEndTimestamp), block.ip, block.combinedCulledBlockID, cacheItems));
					}
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Records a pardon for one address and returns the clock time it used.
	/// </summary>
	public DateTime PardonAddress(IPAddress address, string reason, Clock clock, bool addToLists)
	{
		lock (syncLock)
		{
			// This single reading sets both the stored timestamp and the return value. The list
			// notes further down read the clock again.
			DateTime now = clock.GetUtcNow();
			string ip = IpAddressConverter2.FormatAddress(address);
			long timestamp = ToTimestamp(now);
			using (SqliteTableDef.IInserter inserter = PardonTableSchema.CreateInserter(_sqliteConnection))
			{
				// A null reason is stored as an empty string.
				inserter.Set(new SqliteTableFieldValue[]
				{
					PardonTableSchema.GetIpColumn().Value(ip),
					PardonTableSchema.GetPardonTimestampColumn().Value(timestamp),
					PardonTableSchema.GetReasonColumn().Value(reason ?? string.Empty)
				});
				inserter.Insert(null, false, false);
				// Looks up the existing link row for this address, if any, by its formatted IP.
				// Only the first parsed row is used.
				PardonLatestValues latest = LinkTableSchema.GetTable().SelectAllFields().Where(LinkTableSchema.GetTargetColumn().Eq(ip)).Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), false, null).Parse<PardonLatestValues>().FirstOrDefault();
				if (latest != null)
				{
					// The stored order timestamp only moves forward: a timestamp equal to or older
					// than the current one leaves the row unchanged.
					if (timestamp > latest.timestamp)
					{
						SqliteTableDef.IUpdater updater = LinkTableSchema.CreateUpdater(_sqliteConnection);
						updater.SetCondition(LinkTableSchema.GetIdColumn().Eq(latest.id));
						updater.SetUpdateValues(new SqliteTableFieldValue[] { LinkTableSchema.GetOrderColumn().Value(timestamp) });
						updater.Update(false);
					}
				}
				else
				{
					// The first pardon for an address creates its link row with this timestamp.
					SqliteTableDef.IInserter latestInserter = LinkTableSchema.CreateInserter(_sqliteConnection);
					latestInserter.Set(new SqliteTableFieldValue[]
					{
						LinkTableSchema.GetTargetColumn().Value(ip),
						LinkTableSchema.GetOrderColumn().Value(timestamp)
					});
					latestInserter.Insert(null, false, false);
				}
				// Each list receives a single-address range, with a note built from the address
				// text and the freshly formatted clock time. A null address adds nothing to the
				// note text.
				if (addToLists)
				{
					InsertIpRanges(
						StringTable.GetPropertyName(-1584544607),
						new RangeList<IPRange>(IPAddressExtensions.ToIPRange(address)),
						StringTable.GetPropertyName(-1584617857) + address?.ToString() + StringTable.GetPropertyName(-1584617906) + clock.GetUtcNow().ToString(StringTable.GetPropertyName(-1584546882)),
						clock);
					InsertIpRanges(
						StringTable.GetPropertyName(-1584544200),
						new RangeList<IPRange>(IPAddressExtensions.ToIPRange(address)),
						StringTable.GetPropertyName(-1584617857) + address?.ToString() + StringTable.GetPropertyName(-1584617906) + clock.GetUtcNow().ToString(StringTable.GetPropertyName(-1584546882)),
						clock);
				}
				// The time written to the pardon row is returned, not either of the later clock
				// readings used in the notes.
				return now;
			}
		}
	}
}
