/*
 * Reads and writes an account's IP-list state in the local SQLite store; every public method runs
 * inside a StartDataAccess scope and holds syncLock. A row in the RuleTableColumns table whose end
 * column is null is the open list bucket: SaveListBucket creates, refreshes or replaces it, and
 * GetListBucketState reads it back. List rows live in BlockTableSchema, opt-in flags in
 * RuleTableSchema keyed by list id text, and entries in ObservationTableColumns keyed by list row
 * id. SyncIPLists and UpdateEntryTimestamps each write in one transaction. The load methods turn
 * rows into records and silently drop any row whose id or enum value fails to parse.
 */
using Dapper;
using Newtonsoft.Json;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

internal sealed partial class BlockDatabase : LocalDatabase
{
	/// <summary>
	/// Returns the list records of the open bucket for serverID together with an opt-in flag per
	/// list id; both are empty when no such bucket exists.
	/// </summary>
	public (IReadOnlyList<AccountRecord> Entries, IReadOnlyDictionary<Guid, bool> OptedInIPListIDDict) LoadAccountIPLists(long serverID)
	{
		using (StartDataAccess(nameof(LoadAccountIPLists)))
		lock (syncLock)
		{
			// Only the open bucket counts, because closed buckets carry an end tick, and the row
			// must also have an id equal to serverID.
			AccountListBucketValues bucketValues = RuleTableColumns.GetTable().SelectAllFields().Where(RuleTableColumns.GetEndColumn().Eq(null) & RuleTableColumns.GetIdColumn().Eq(serverID)).Execute(_sqliteConnection).Parse<AccountListBucketValues>().FirstOrDefault();

			if (bucketValues != null)
			{
				// List rows are matched by the bucket row's id and must still have a null value in
				// the nullable long column.
				AccountIPListValues[] ipListEntryValues = BlockTableSchema.GetTable().SelectAllFields().Where(BlockTableSchema.GetPrimaryLongColumn().Eq(bucketValues.id) & BlockTableSchema.GetNullableLongColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountIPListValues>().ToArray();
				string[] ipListIDArray = ipListEntryValues.Select(x => x.ipListID).ToArray();

				// Opt-in rows are looked up by the list ids as stored text, so a single IN query
				// covers every list.
				AccountIPListOptValues[] optedInStatusValues = RuleTableSchema.GetTable().SelectAllFields().Where(RuleTableSchema.GetNameColumn().In(ipListIDArray)).Execute(_sqliteConnection).Parse<AccountIPListOptValues>().ToArray();
				var optedInIPListIDDict = new Dictionary<Guid, bool>();

				foreach (var optStatus in optedInStatusValues)
				{
					// Opt rows whose id text is not a Guid are skipped; if two rows share a Guid,
					// the later one wins.
					if (Guid.TryParse(optStatus.accountIPListID, out Guid ipListID))
						optedInIPListIDDict[ipListID] = optStatus.optIn;
				}

				var ipListEntryList = new List<AccountRecord>(ipListEntryValues.Length);

				foreach (var valuesStruct in ipListEntryValues)
				{
					// The byte cast happens before validation; rows are kept only if the checks
					// below succeed.
					GeoIPMode ipListType = (GeoIPMode)(byte)valuesStruct.ipListType;

					// A row becomes a record only when its id parses and both ToOptionalStatusKind
					// and ToOptionalReasonKind give a value; otherwise it is dropped without
					// error.
					if (Guid.TryParse(valuesStruct.ipListID, out Guid ipListID) &&
						ToOptionalStatusKind(valuesStruct.ipListType).HasValue &&
						ToOptionalReasonKind(valuesStruct.ipListParticipation) is IpOverrideMode ipListParticipation)
					{
						Guid? licenseGroupID = null;

						// A missing or malformed license group id becomes null rather than
						// rejecting the row.
						if (Guid.TryParse(valuesStruct.licenseGroupID, out Guid licenseGroupIDValue))
							licenseGroupID = licenseGroupIDValue;

						ipListEntryList.Add(new AccountRecord(valuesStruct.id, ipListID, ipListType, ipListParticipation, valuesStruct.name, licenseGroupID));
					}
				}

				return (ipListEntryList, optedInIPListIDDict);
			}

			return (Array.Empty<AccountRecord>(), new Dictionary<Guid, bool>());
		}
	}

	/// <summary>
	/// Resolves a list by id within the open bucket and returns its entries, or an empty list when
	/// the bucket, the list row or its entries are absent.
	/// </summary>
	public IReadOnlyList<BlockRecord> GetIPListEntries(Guid ipListID)
	{
		using (StartDataAccess(nameof(GetIPListEntries)))
		lock (syncLock)
		{
			// Unlike LoadAccountIPLists, this query does not filter the open bucket by server id.
			AccountListBucketValues bucketValues = RuleTableColumns.GetTable().SelectAllFields().Where(RuleTableColumns.GetEndColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountListBucketValues>().FirstOrDefault();

			if (bucketValues != null)
			{
				AccountIPListValues ipListValues = BlockTableSchema.GetTable().SelectAllFields().Where(BlockTableSchema.GetPrimaryLongColumn().Eq(bucketValues.id) & BlockTableSchema.GetNullableLongColumn().Eq(null) & BlockTableSchema.GetPrimaryTextColumn().Eq(ipListID.ToString())).Execute(_sqliteConnection).Parse<AccountIPListValues>().FirstOrDefault();

				if (ipListValues != null)
				{
					// Only entries whose optional column is still null are returned;
					// UpdateEntryTimestamps fills that column, which hides the entry from this
					// query.
					AccountIPListEntryValues[] ipListEntryValues = ObservationTableColumns.GetTable().SelectAllFields().Where(ObservationTableColumns.GetOptionalColumn().Eq(null) & ObservationTableColumns.GetVersionColumn().Eq(ipListValues.id)).Execute(_sqliteConnection).Parse<AccountIPListEntryValues>().ToArray();

					var ipListEntryList = new List<BlockRecord>(ipListEntryValues.Length);

					foreach (var valuesStruct in ipListEntryValues)
					{
						// An entry is dropped when its id is not a Guid or IPRange.ParseOrNull
						// yields null for its range text.
						if (Guid.TryParse(valuesStruct.ipListEntryID, out Guid ipListEntryID))
						{
							var ipRange = IPRange.ParseOrNull(valuesStruct.ipRange);

							if (ipRange != null)
							{
								// A null description becomes an empty string, so BlockRecord never
								// receives null there.
								ipListEntryList.Add(new BlockRecord(ipListEntryID, ipRange, valuesStruct.description ?? string.Empty, valuesStruct.anyLocalNetwork, valuesStruct.localNetworkID, valuesStruct.country));
							}
						}
					}

					return ipListEntryList;
				}
			}

			return Array.Empty<BlockRecord>();
		}
	}

	/// <summary>
	/// Overwrites the start column of the bucket row whose id equals serverID, outside any
	/// transaction, and does not check whether that bucket is open.
	/// </summary>
	public void UpdateBucketCursor(long serverID, long bucketCursor)
	{
		using (StartDataAccess($"{nameof(UpdateBucketCursor)}(serverID={serverID}, bucketCursor={bucketCursor})"))
		lock (syncLock)
		{
			var updater = RuleTableColumns.CreateUpdater(_sqliteConnection);

			updater.SetCondition(RuleTableColumns.GetIdColumn().Eq(serverID));
			updater.SetUpdateValues(
				RuleTableColumns.GetStartColumn().Value(bucketCursor)
			);

			updater.Update();
		}
	}

	/// <summary>
	/// Keeps exactly one open bucket for the given server, account and license group, then returns
	/// its state as read by GetListBucketState.
	/// </summary>
	public ExportRecord? SaveListBucket(long serverID, string server, Guid accountID, Guid licenseGroupID, long? expiryUtcTick)
	{
		using (StartDataAccess(nameof(SaveListBucket)))
		lock (syncLock)
		{
			// The current time as a tick is used both to close a replaced bucket and to stamp a
			// new one.
			long cursorUtcTick = DateTimeToUtcTick(DateTime.UtcNow);

			AccountListBucketValues bucketValues = RuleTableColumns.GetTable().SelectAllFields().Where(RuleTableColumns.GetEndColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountListBucketValues>().FirstOrDefault();

			if (bucketValues != null)
			{
				// All four identity values must match the open bucket; otherwise the bucket is
				// replaced rather than updated.
				if (bucketValues.listBucketID == serverID && bucketValues.bucketServer == server && bucketValues.accountID == accountID.ToString() && bucketValues.licenseGroupID == licenseGroupID.ToString())
				{
					if (expiryUtcTick is long expiryValue)
					{
						// The expiry only moves forward: with a stored cursor of 100, an expiry of
						// 150 is written but 90 is not, and a null stored cursor always accepts
						// it. A null expiry changes nothing.
						if ((bucketValues.bucketCursor is long bucketCursor && expiryValue > bucketCursor) || (bucketValues.bucketCursor == null))
						{
							var updater = RuleTableColumns.CreateUpdater(_sqliteConnection);

							updater.SetCondition(RuleTableColumns.GetIdColumn().Eq(bucketValues.id));
							updater.SetUpdateValues(
								RuleTableColumns.GetStartColumn().Value(expiryValue),
								RuleTableColumns.GetValueColumn().Value(accountID.ToString()),
								RuleTableColumns.GetPathColumn().Value(licenseGroupID.ToString())
							);

							updater.Update();
						}
					}

					// A matching bucket returns here, so no new row is inserted.
					return GetListBucketState();
				}
				else
				{
					var updater = RuleTableColumns.CreateUpdater(_sqliteConnection);

					// Every open row is closed by writing the current tick to the end column; the
					// same update also overwrites its start, account and license group columns.
					updater.SetCondition(RuleTableColumns.GetEndColumn().Eq(null));
					updater.SetUpdateValues(
						RuleTableColumns.GetEndColumn().Value(cursorUtcTick),
						RuleTableColumns.GetStartColumn().Value(expiryUtcTick),
						RuleTableColumns.GetValueColumn().Value(accountID.ToString()),
						RuleTableColumns.GetPathColumn().Value(licenseGroupID.ToString())
					);

					updater.Update();
				}
			}

			{
				// Reached both when no bucket was open and after closing a mismatched one, so the
				// new row becomes the only open bucket.
				var inserter = RuleTableColumns.CreateInserter(_sqliteConnection);

				inserter.Set(
					RuleTableColumns.GetSizeColumn().Value(serverID),
					RuleTableColumns.GetNameColumn().Value(server),
					RuleTableColumns.GetTicksColumn().Value(cursorUtcTick),
					RuleTableColumns.GetStartColumn().Value(expiryUtcTick),
					RuleTableColumns.GetValueColumn().Value(accountID.ToString()),
					RuleTableColumns.GetPathColumn().Value(licenseGroupID.ToString())
				);

				inserter.Insert();
			}

			// The state is re-read inside the same lock; C# locks are reentrant, so the nested
			// lock in GetListBucketState does not block.
			return GetListBucketState();
		}
	}

	/// <summary>
	/// Returns null when there is no open bucket or its account or license group id is not a valid
	/// Guid.
	/// </summary>
	public ExportRecord? GetListBucketState()
	{
		using (StartDataAccess(nameof(GetListBucketState)))
		lock (syncLock)
		{
			AccountListBucketValues bucketValues = RuleTableColumns.GetTable().SelectAllFields().Where(RuleTableColumns.GetEndColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountListBucketValues>().FirstOrDefault();

			if (bucketValues != null && Guid.TryParse(bucketValues.accountID, out var accountID) && Guid.TryParse(bucketValues.licenseGroupID, out var licenseGroupID))
			{
				return new ExportRecord(bucketValues.listBucketID, bucketValues.bucketServer, bucketValues.bucketCursor, bucketValues.id, accountID, licenseGroupID);
			}

			return null;
		}
	}

	/// <summary>
	/// Maps the three ZoneKind values shown to GeoIPMode; any other value gives null.
	/// </summary>
	private static GeoIPMode? ConvertToListType(ZoneKind value)
	{
		switch (value)
		{
			case ZoneKind.Whitelist: return GeoIPMode.Whitelist;
			case ZoneKind.Blacklist: return GeoIPMode.Blacklist;
			case ZoneKind.Disabled : return GeoIPMode.Disabled;
		}

		return null;
	}

	/// <summary>
	/// Accepts stored values from 0 to 254 that name a defined GeoIPMode; 300 or -1 give null
	/// without casting.
	/// </summary>
	private static GeoIPMode? ParseListType(long value)
	{
		if (value >= 0 && value < 255)
		{
			var enumValue = (GeoIPMode)(byte)value;
			if (Enum.IsDefined(typeof(GeoIPMode), enumValue))
				return enumValue;
		}

		return null;
	}

	/// <summary>
	/// Same range and defined-value check as ParseListType, applied to IpOverrideMode.
	/// </summary>
	private static IpOverrideMode? ParseListParticipation(long value)
	{
		if (value >= 0 && value < 255)
		{
			var enumValue = (IpOverrideMode)(byte)value;
			if (Enum.IsDefined(typeof(IpOverrideMode), enumValue))
				return enumValue;
		}

		return null;
	}

	/// <summary>
	/// Inserts incoming lists that have no row yet for serverID and refreshes the name,
	/// participation and license group of existing rows, all in one transaction.
	/// </summary>
	public void SyncIPLists(long serverID, IReadOnlyList<(Guid IPListID, DateTime UpdatedAt, ZoneKind IPListType, IpOverrideMode IPListParticipation, Guid? LicenseGroupID, DateTime EntriesUpdatedAt, string Name)> ipListEntries)
	{
		using (StartDataAccess(nameof(SyncIPLists)))
		lock (syncLock)
		{
			using (var trans = GetOrStartTransaction(nameof(SyncIPLists)))
			{
				string[] ipListIDArray = ipListEntries.Select(x => x.IPListID.ToString()).ToArray();
				// Guid.Parse throws on a malformed stored id, and ToDictionary throws if two rows
				// share the same id, which aborts the sync before commit.
				Dictionary<Guid, AccountIPListValues> ipListEntryByID = BlockTableSchema.GetTable().SelectAllFields().Where(BlockTableSchema.GetPrimaryTextColumn().In(ipListIDArray) & BlockTableSchema.GetPrimaryLongColumn().Eq(serverID) & BlockTableSchema.GetNullableLongColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountIPListValues>().Select(x => (Key: Guid.Parse(x.ipListID), Values: x)).Where(x => x.Key != default).ToDictionary(x => x.Key, x => x.Values);

				// The lookup is built once before the loop, so a row inserted here is not seen by
				// later items with the same id.
				foreach (var ipListEntry in ipListEntries.Select(x => (Guid: x.IPListID, OldValues: x, NewValues: ipListEntryByID.TryGetValue(x.IPListID, out var value) ? value : null)).ToArray())
				{
					var oldItem = ipListEntry.OldValues;
					var dbItem = ipListEntry.NewValues;

					// A new row stores the incoming UpdatedAt tick; updates below leave that
					// column unchanged.
					if (dbItem == null)
					{
						var inserter = BlockTableSchema.CreateInserter(_sqliteConnection);

						inserter.Set(
							BlockTableSchema.GetSecondLongColumn().Value(DateTimeToUtcTick(oldItem.UpdatedAt)),
							BlockTableSchema.GetThirdLongColumn().Value((int)oldItem.IPListType),
							BlockTableSchema.GetFourthLongColumn().Value((int)oldItem.IPListParticipation),
							BlockTableSchema.GetSecondTextColumn().Value(oldItem.Name),
							BlockTableSchema.GetPrimaryTextColumn().Value(ipListEntry.Guid.ToString()),
							BlockTableSchema.GetPrimaryLongColumn().Value(serverID),
							BlockTableSchema.GetThirdTextColumn().Value(oldItem.LicenseGroupID?.ToString())
						);

						inserter.Insert();
					}
					else if (ParseListType(dbItem.ipListType) is GeoIPMode dbIPListType && ConvertToListType(oldItem.IPListType) is GeoIPMode oldIPListType && ParseListParticipation(dbItem.ipListParticipation).HasValue)
					{
						// When the stored list type differs from the incoming one, or either value
						// fails to parse, the row is left as it is.
						if (dbIPListType == oldIPListType)
						{
							var updater = BlockTableSchema.CreateUpdater(_sqliteConnection);

							updater.SetCondition(BlockTableSchema.GetIdColumn().Eq(dbItem.id));
							updater.SetUpdateValues(
								BlockTableSchema.GetSecondTextColumn().Value(oldItem.Name),
								BlockTableSchema.GetFourthLongColumn().Value((int)oldItem.IPListParticipation),
								BlockTableSchema.GetThirdTextColumn().Value(oldItem.LicenseGroupID?.ToString())
							);

							updater.Update();
						}
					}
				}

				// Nothing is committed unless every item has been processed without an exception.
				trans.Commit();
			}
		}
	}

	/// <summary>
	/// Saves the opt-in flag for a list: null deletes any stored flag, a value inserts or updates
	/// it, and an unchanged value writes nothing.
	/// </summary>
	public void SetAccountOptIn(Guid ipListID, bool? optedIn)
	{
		using (StartDataAccess(nameof(SetAccountOptIn)))
		lock (syncLock)
		{
			var optRecord = RuleTableSchema.GetTable().SelectAllFields().Where(RuleTableSchema.GetNameColumn().Eq(ipListID.ToString())).Execute(_sqliteConnection).Parse<AccountIPListOptValues>().FirstOrDefault();
			var cursorUtcTick = DateTimeToUtcTick(DateTime.UtcNow);

			// With no stored row and a null flag, there is nothing to do.
			if (optRecord == null)
			{
				if (optedIn is bool optedInValue)
				{
					var inserter = RuleTableSchema.CreateInserter(_sqliteConnection);

					inserter.Set(
						RuleTableSchema.GetNameColumn().Value(ipListID.ToString()),
						RuleTableSchema.GetPriorityColumn().Value(cursorUtcTick),
						RuleTableSchema.GetEnabledColumn().Value(optedInValue)
					);

					inserter.Insert();
				}
			}
			else
			{
				if (optedIn is bool optedInValue)
				{
					// Returns early, so an unchanged flag does not cause a write.
					if (optRecord.optIn == optedInValue)
						return;

					var updater = RuleTableSchema.CreateUpdater(_sqliteConnection);

					updater.SetCondition(RuleTableSchema.GetIdColumn().Eq(optRecord.id));
					updater.SetUpdateValues(
						RuleTableSchema.GetEnabledColumn().Value(optedInValue)
					);

					updater.Update();
				}
				else
				{
					// Clearing the flag removes the row, so LoadAccountIPLists then has no entry
					// for this list in its opt-in dictionary.
					RuleTableSchema.GetTable().DeleteWhere(_sqliteConnection, RuleTableSchema.GetIdColumn().Eq(optRecord.id));
				}
			}
		}
	}

	/// <summary>
	/// Stamps each known list row and its still-unstamped entries with the list's UpdatedAt tick,
	/// in one transaction.
	/// </summary>
	public void UpdateEntryTimestamps(long serverID, IReadOnlyList<(Guid EntryListID, DateTime UpdatedAt)> ipListEntryLists)
	{
		using (StartDataAccess(nameof(UpdateEntryTimestamps)))
		lock (syncLock)
		{
			using (var trans = GetOrStartTransaction(nameof(UpdateEntryTimestamps)))
			{
				string[] ipListIDArray = ipListEntryLists.Select(x => x.EntryListID.ToString()).ToArray();
				// Maps each list Guid to its row id for serverID; ids missing from the store are
				// skipped in the loop below.
				Dictionary<Guid, long> ipListByID = BlockTableSchema.GetTable().SelectAllFields().Where(BlockTableSchema.GetPrimaryTextColumn().In(ipListIDArray) & BlockTableSchema.GetPrimaryLongColumn().Eq(serverID) & BlockTableSchema.GetNullableLongColumn().Eq(null)).Execute(_sqliteConnection).Parse<AccountIPListValues>().Select(x => (Key: Guid.Parse(x.ipListID), Values: x)).Where(x => x.Key != default).ToDictionary(x => x.Key, x => x.Values.id);

				// One updater is reused for every list, with its condition and values reset on
				// each pass.
				var ipListUpdater = BlockTableSchema.CreateUpdater(_sqliteConnection);

				foreach (var ipListEntryList in ipListEntryLists)
				{
					if (ipListByID.TryGetValue(ipListEntryList.EntryListID, out long ipListRecordID))
					{
						long dbEntryListCursor = DateTimeToUtcTick(ipListEntryList.UpdatedAt);

						ipListUpdater.SetCondition(BlockTableSchema.GetIdColumn().Value(ipListRecordID));
						ipListUpdater.SetUpdateValues(
							BlockTableSchema.GetNullableLongColumn().Value(dbEntryListCursor)
						);

						ipListUpdater.Update();

						var updater = ObservationTableColumns.CreateVersionUpdater(_sqliteConnection);

						// Only entries of this list row that are still unstamped and whose
						// sequence column equals serverID receive the tick.
						updater.SetCondition(ObservationTableColumns.GetVersionColumn().Eq(ipListRecordID) & ObservationTableColumns.GetOptionalColumn().Eq(null) & ObservationTableColumns.GetSequenceColumn().Eq(serverID));
						updater.SetUpdateValues(
							ObservationTableColumns.GetOptionalColumn().Value(dbEntryListCursor)
						);

						updater.Update();
					}
				}

				trans.Commit();
			}
		}
	}
}
