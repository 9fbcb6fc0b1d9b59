/*
 * Keeps local SQLite records in step with account IP list entries, submitted blocks and signing
 * keys; every method enters a database scope and takes the shared syncLock before touching the
 * connection. SyncAccountIPListEntries matches incoming entries against stored rows whose optional
 * column is still null, then inserts or updates them. UpdateIPListEntryTimes writes a time into
 * that same column, so those rows drop out of the next sync's match set. Submitted distributed and
 * shared blocks are added in batches and looked up only while their stamp column is null. The
 * Stamp methods set null stamp columns to the current time, and signing keys are inserted and then
 * read back as the newest row for their key pair.
 */
using Dapper;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class BlockDatabase : LocalDatabase
{
    /// <summary>
    /// Each incoming entry is matched by id against this account's rows whose optional column is
    /// null; a matched row is updated in place and an unmatched entry is inserted, all in one
    /// transaction. An entry whose ipRangeMask does not parse as an IPRange is skipped on both
    /// paths. Nothing is deleted, so stored rows absent from the input stay as they are.
    /// </summary>
    public void SyncAccountIPListEntries(
        long accountID,
        IReadOnlyList<(Guid id, Guid listID, string ipRangeMask, string deviceName, string userAndDeviceNote, bool userEnabled, string userText, DateTime userCreated, DateTime userModified)> entries)
    {
        // The scope is entered before the lock is taken, and both are released in reverse order
        // when the block exits, so the reads and writes below all run under syncLock.
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584616729), false, false))
        lock (syncLock)
        {
            // Holds the pre-sync rows so that FindExistingBlock can pair each incoming entry with
            // its stored row, if there is one.
            var lookup = new BlockIdLookup();

            // Inserts and updates share this transaction and are committed together only after the
            // loop.
            using (var transaction = GetOrStartTransaction())
            {
                // The formatted ids restrict the query to rows that could match an incoming entry,
                // instead of reading every row for the account.
                var uniqueIDs = entries.Select(DelegateCache.Instance.FormatSigningTuple).ToArray();

                // Get the already existing entries which have not yet been synchronized; these
                // are updated, all others are inserted.
                //
                lookup.ExistingBlocks =
                    ObservationTableColumns.GetTable().SelectAllFields()
                        .Where(ObservationTableColumns.GetTextColumn().In(uniqueIDs) &
                               ObservationTableColumns.GetSequenceColumn().Eq(accountID) &
                               ObservationTableColumns.GetOptionalColumn().Eq(default(long?)))
                        .Execute(_sqliteConnection).Parse<AccountIPListEntryValues>()
                        .Select(DelegateCache.Instance.TryParseEntryKey)
                        .Where(DelegateCache.Instance.HasEntryKey)
                        .ToDictionary(DelegateCache.Instance.GetEntryGuid, DelegateCache.Instance.GetEntryPair);

                // Each result carries the original entry plus its stored row, or no value when
                // none was found; the second item of the stored value is the local row id that the
                // update branch targets. A stored row whose optional column is already set is not
                // in the lookup, so its entry takes the insert path.
                var matchedEntries = entries.Select(lookup.FindExistingBlock).ToArray();

                // Lists of this account whose nullable long column is null, keyed by list Guid.
                // Only these can receive new entries, and each value's id is the local list id
                // written into the inserted row. ToDictionary throws if two such rows share a
                // Guid.
                var existingLists =
                    BlockTableSchema.GetTable().SelectAllFields()
                        .Where(BlockTableSchema.GetPrimaryLongColumn().Eq(accountID) &
                               BlockTableSchema.GetNullableLongColumn().Eq(default(long?)))
                        .Execute(_sqliteConnection).Parse<AccountIPListValues>()
                        .Select(DelegateCache.Instance.TryParseIpList2)
                        .Where(DelegateCache.Instance.HasIpList2)
                        .ToDictionary(DelegateCache.Instance.GetIpList2Guid);

                // Each entry takes exactly one of three paths: insert, update, or silent skip.
                foreach (var (_, entry, existing) in matchedEntries)
                {
                    if (!existing.HasValue)
                    {
                        // New entries can only be inserted if they belong to a known list.
                        //
                        if (IPRange.ParseOrNull(entry.ipRangeMask) != null && existingLists.TryGetValue(entry.listID, out var existingList))
                        {
                            // A new inserter is created for every inserted row. The row records
                            // its list both by Guid in the key column and by local id in the
                            // version column, together with the account and both user timestamps.
                            var inserter = ObservationTableColumns.CreateVersionInserter(_sqliteConnection);
                            // A null deviceName is stored as an empty string; the note and text
                            // are passed through unchanged.
                            inserter.Set(new SqliteTableFieldValue[]
                            {
                                ObservationTableColumns.GetKeyColumn().Value(entry.listID.ToString()),
                                ObservationTableColumns.GetTextColumn().Value(entry.id.ToString()),
                                ObservationTableColumns.GetVersionColumn().Value(existingList.Value.id),
                                ObservationTableColumns.GetSequenceColumn().Value(accountID),
                                ObservationTableColumns.GetCountColumn().Value(ToDbTime(entry.userCreated)),
                                ObservationTableColumns.GetTotalColumn().Value(ToDbTime(entry.userModified)),
                                ObservationTableColumns.GetHashColumn().Value(entry.ipRangeMask),
                                ObservationTableColumns.GetLabelColumn().Value(entry.deviceName ?? string.Empty),
                                ObservationTableColumns.GetCodeColumn().Value(entry.userAndDeviceNote),
                                ObservationTableColumns.GetFlagColumn().Value(entry.userEnabled),
                                ObservationTableColumns.GetDetailColumn().Value(entry.userText),
                            });
                            inserter.Insert();
                        }
                    }
                    else if (IPRange.ParseOrNull(entry.ipRangeMask) != null)
                    {
                        // Only the mask, name, note, modified time, enabled flag and text are
                        // rewritten; the list columns, the account and the created time keep their
                        // stored values.
                        var updater = ObservationTableColumns.CreateVersionUpdater(_sqliteConnection);
                        // The condition targets the single stored row found by the lookup, by its
                        // local id.
                        updater.SetCondition(ObservationTableColumns.GetIdColumn().Eq(existing.Value.Item2));
                        updater.SetUpdateValues(new SqliteTableFieldValue[]
                        {
                            ObservationTableColumns.GetHashColumn().Value(entry.ipRangeMask),
                            ObservationTableColumns.GetLabelColumn().Value(entry.deviceName ?? string.Empty),
                            ObservationTableColumns.GetCodeColumn().Value(entry.userAndDeviceNote),
                            ObservationTableColumns.GetTotalColumn().Value(ToDbTime(entry.userModified)),
                            ObservationTableColumns.GetFlagColumn().Value(entry.userEnabled),
                            ObservationTableColumns.GetDetailColumn().Value(entry.userText),
                        });
                        updater.Update();
                    }
                }

                // Commit is reached only after every entry has been processed; an exception
                // earlier leaves it unreached.
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Writes each entry's modified time into the optional column of its stored row, which is the
    /// column SyncAccountIPListEntries requires to be null; once it is set, the row leaves that
    /// method's lookup. Here rows are found whether or not that column is already set, so a later
    /// call overwrites an earlier time.
    /// </summary>
    public void UpdateIPListEntryTimes(long accountID, IReadOnlyList<(Guid listID, Guid id, DateTime modified)> entries)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584616762), false, false))
        lock (syncLock)
        using (var transaction = GetOrStartTransaction())
        {
            // Only the ids of the given entries are queried, which limits the read to rows that
            // could be updated.
            var uniqueIDs = entries.Select(DelegateCache.Instance.FormatEntryDate).ToArray();

            // Maps each entry Guid to its stored list Guid and local id. ToDictionary throws an
            // ArgumentException if two stored rows for this account carry the same Guid.
            var existingEntries =
                ObservationTableColumns.GetTable().SelectAllFields()
                    .Where(ObservationTableColumns.GetTextColumn().In(uniqueIDs) &
                           ObservationTableColumns.GetSequenceColumn().Eq(accountID))
                    .Execute(_sqliteConnection).Parse<AccountIPListEntryValues>()
                    .Select(DelegateCache.Instance.TryParseEntryKey2)
                    .Where(DelegateCache.Instance.HasEntryKey2)
                    .ToDictionary(DelegateCache.Instance.GetEntryGuid2, DelegateCache.Instance.GetEntryPair2);

            // One updater is reused for every row; its condition and values are reset on each
            // iteration before Update.
            var updater = ObservationTableColumns.CreateVersionUpdater(_sqliteConnection);

            foreach (var (listID, id, modified) in entries)
            {
                // Entries with no stored row are ignored; nothing is inserted here.
                if (existingEntries.TryGetValue(id, out var existing))
                {
                    // For example, an entry (listA, e1, t) whose stored row belongs to listA gets
                    // t written, while one whose stored row now belongs to listB is left
                    // unchanged.
                    var (existingListID, localID) = existing;

                    // Only entries still belonging to the same list are updated.
                    //
                    if (existingListID == listID)
                    {
                        var modifiedTime = ToDbTime(modified);

                        updater.SetCondition(ObservationTableColumns.GetIdColumn().Value(localID));
                        updater.SetUpdateValues(new SqliteTableFieldValue[]
                        {
                            ObservationTableColumns.GetOptionalColumn().Value(modifiedTime),
                        });
                        updater.Update();
                    }
                }
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Sets the current UTC time on every row of the index and configuration tables whose stamp
    /// column is still null, so a row keeps the first stamp it receives. Configuration rows stamped
    /// here stop matching GetSubmittedSharedBlock and MarkSharedBlockSubmissionProcessed, which
    /// both require a null parent column.
    /// </summary>
    public void StampPendingBlockSigningRecords()
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584616410), false, false))
        lock (syncLock)
        {
            // One timestamp is taken so both tables receive the same value.
            var now = ToDbTime(DateTime.UtcNow);

            var indexUpdater = BlockIndexSchema.CreateUpdater(_sqliteConnection);
            indexUpdater.SetCondition(BlockIndexSchema.GetExpiredColumn().Eq(default(long?)));
            indexUpdater.SetUpdateValues(new SqliteTableFieldValue[] { BlockIndexSchema.GetExpiredColumn().Value(now) });
            indexUpdater.Update();

            var configurationUpdater = ConfigurationTableSchema.CreateUpdater(_sqliteConnection);
            configurationUpdater.SetCondition(ConfigurationTableSchema.GetParentColumn().Eq(default(long?)));
            configurationUpdater.SetUpdateValues(new SqliteTableFieldValue[] { ConfigurationTableSchema.GetParentColumn().Value(now) });
            configurationUpdater.Update();
        }
    }

    /// <summary>
    /// Stamps the null match and deleted columns of the two observation tables with one shared
    /// current time. Schema rows stamped here stop matching GetSubmittedDistributedBlock, which
    /// requires the deleted column to be null.
    /// </summary>
    public void StampPendingSubmissions()
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584616444), false, false))
        lock (syncLock)
        {
            var now = ToDbTime(DateTime.UtcNow);

            var definitionsUpdater = ObservationTableDefs.CreateUpdater(_sqliteConnection);
            definitionsUpdater.SetCondition(ObservationTableDefs.GetMatchColumn().Eq(default(long?)));
            definitionsUpdater.SetUpdateValues(new SqliteTableFieldValue[] { ObservationTableDefs.GetMatchColumn().Value(now) });
            definitionsUpdater.Update();

            var schemaUpdater = ObservationTableSchema.GetUpdater8(_sqliteConnection);
            schemaUpdater.SetCondition(ObservationTableSchema.GetDeletedColumn().Eq(default(long?)));
            schemaUpdater.SetUpdateValues(new SqliteTableFieldValue[] { ObservationTableSchema.GetDeletedColumn().Value(now) });
            schemaUpdater.Update();
        }
    }

    /// <summary>
    /// Stamps only the definitions table, the same update StampPendingSubmissions runs first; rows
    /// that already have a time keep it.
    /// </summary>
    public void StampPendingDistributedSubmissions()
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615580), true, false))
        lock (syncLock)
        {
            var now = ToDbTime(DateTime.UtcNow);

            var updater = ObservationTableDefs.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ObservationTableDefs.GetMatchColumn().Eq(default(long?)));
            updater.SetUpdateValues(new SqliteTableFieldValue[] { ObservationTableDefs.GetMatchColumn().Value(now) });
            updater.Update();
        }
    }

    /// <summary>
    /// Stamps only the block index table, the same update StampPendingBlockSigningRecords runs
    /// first.
    /// </summary>
    public void StampPendingSigningKeys()
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615589), true, false))
        lock (syncLock)
        {
            var now = ToDbTime(DateTime.UtcNow);

            var updater = BlockIndexSchema.CreateUpdater(_sqliteConnection);
            updater.SetCondition(BlockIndexSchema.GetExpiredColumn().Eq(default(long?)));
            updater.SetUpdateValues(new SqliteTableFieldValue[] { BlockIndexSchema.GetExpiredColumn().Value(now) });
            updater.Update();
        }
    }

    /// <summary>
    /// Sets the enabled flag on one configuration row, matched by id, flipping the false written by
    /// AddSubmittedSharedBlocks. The null-parent condition leaves a row already stamped by
    /// StampPendingBlockSigningRecords unchanged, and an unknown id matches no row.
    /// </summary>
    public void MarkSharedBlockSubmissionProcessed(long id)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615629), true, false))
        lock (syncLock)
        {
            var updater = ConfigurationTableSchema.CreateUpdater(_sqliteConnection);
            updater.SetCondition(ConfigurationTableSchema.GetIdColumn().Eq(id) &
                                 ConfigurationTableSchema.GetParentColumn().Eq(default(long?)));
            updater.SetUpdateValues(new SqliteTableFieldValue[] { ConfigurationTableSchema.GetEnabledColumn().Value(true) });
            updater.Update();
        }
    }

    /// <summary>
    /// Returns the row with the latest time column for this key pair, or the default value when no
    /// row matches. Both Guids are compared in their ToString form, which is how AddBlockSigningKey
    /// stores them.
    /// </summary>
    public BlockSigningKeyValues GetBlockSigningKey(Guid publicEd25519SigningKey, Guid publicX25519ExchangeKey)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615804), true, false))
        lock (syncLock)
        {
            return
                BlockSigningKeyTable.GetTable().SelectAllFields()
                    .Where(BlockSigningKeyTable.GetNameColumn().Eq(publicEd25519SigningKey.ToString()) &
                           BlockSigningKeyTable.GetValueColumn().Eq(publicX25519ExchangeKey.ToString()))
                    .OrderBy(BlockSigningKeyTable.GetTimeColumn().Descending(), true)
                        .Execute(_sqliteConnection).Parse<BlockSigningKeyValues>()
                        .FirstOrDefault();
        }
    }

    /// <summary>
    /// The same lookup against the history table, where the signing key sits in the key column and
    /// the exchange key in the name column, with the newest created time first.
    /// </summary>
    public SharedBlockSigningKeyValues GetSharedBlockSigningKey(Guid publicEd25519SigningKey, Guid publicX25519ExchangeKey)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615836), true, false))
        lock (syncLock)
        {
            return
                HistoryTableSchema.GetTable().SelectAllFields()
                    .Where(HistoryTableSchema.GetKeyColumn().Eq(publicEd25519SigningKey.ToString()) &
                           HistoryTableSchema.GetNameColumn().Eq(publicX25519ExchangeKey.ToString()))
                    .OrderBy(HistoryTableSchema.GetCreatedColumn().Descending(), true)
                        .Execute(_sqliteConnection).Parse<SharedBlockSigningKeyValues>()
                        .FirstOrDefault();
        }
    }

    /// <summary>
    /// Inserts one row and reads it back through GetBlockSigningKey; the nested call takes syncLock
    /// again on the same thread, which C# lock allows. The read-back returns the row with the
    /// latest sent time for the pair. For example, if a stored row was sent at 10:00 and the new
    /// one at 09:00, the 10:00 row is returned.
    /// </summary>
    public BlockSigningKeyValues AddBlockSigningKey(
        Guid submitDistributedBlockEntryID,
        Guid publicEd25519SigningKey, Guid publicX25519ExchangeKey,
        byte[] signedPublicKeyPacket, byte[] signedSharedKeyPacket,
        DateTime sent, long knownValidity)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615870), true, false))
        lock (syncLock)
        {
            // The submission entry id goes into the key column, and the two packets are stored as
            // raw bytes in the data and hash columns.
            var inserter = BlockSigningKeyTable.GetInserter5(_sqliteConnection);
            inserter.Set(new SqliteTableFieldValue[]
            {
                BlockSigningKeyTable.GetKeyColumn().Value(submitDistributedBlockEntryID.ToString()),
                BlockSigningKeyTable.GetNameColumn().Value(publicEd25519SigningKey.ToString()),
                BlockSigningKeyTable.GetValueColumn().Value(publicX25519ExchangeKey.ToString()),
                BlockSigningKeyTable.GetDataColumn().Value(signedPublicKeyPacket),
                BlockSigningKeyTable.GetHashColumn().Value(signedSharedKeyPacket),
                BlockSigningKeyTable.GetTimeColumn().Value(ToDbTime(sent)),
                BlockSigningKeyTable.GetFlagColumn().Value(knownValidity),
            });
            inserter.Insert();

            return GetBlockSigningKey(publicEd25519SigningKey, publicX25519ExchangeKey);
        }
    }

    /// <summary>
    /// Mirrors AddBlockSigningKey for the history table, with the account Guid in the source id
    /// column and the read-back done through GetSharedBlockSigningKey, which has the same
    /// newest-first rule.
    /// </summary>
    public SharedBlockSigningKeyValues AddSharedBlockSigningKey(
        Guid accountID,
        Guid publicEd25519SigningKey, Guid publicX25519ExchangeKey,
        byte[] signedPublicKeyPacket, byte[] signedSharedKeyPacket,
        DateTime sent, long knownValidity)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615898), true, false))
        lock (syncLock)
        {
            var inserter = HistoryTableSchema.CreateInserter(_sqliteConnection);
            inserter.Set(new SqliteTableFieldValue[]
            {
                HistoryTableSchema.GetSourceIdColumn().Value(accountID.ToString()),
                HistoryTableSchema.GetKeyColumn().Value(publicEd25519SigningKey.ToString()),
                HistoryTableSchema.GetNameColumn().Value(publicX25519ExchangeKey.ToString()),
                HistoryTableSchema.GetValuesColumn().Value(signedPublicKeyPacket),
                HistoryTableSchema.GetChecksumColumn().Value(signedSharedKeyPacket),
                HistoryTableSchema.GetCreatedColumn().Value(ToDbTime(sent)),
                HistoryTableSchema.GetVersionColumn().Value(knownValidity),
            });
            inserter.Insert();

            return GetSharedBlockSigningKey(publicEd25519SigningKey, publicX25519ExchangeKey);
        }
    }

    /// <summary>
    /// Finds a submitted distributed block by account, operation id and delivery distribution id,
    /// considering only rows whose deleted column is null, that is, rows not yet stamped by
    /// StampPendingSubmissions. No ordering is applied, so if several rows match, the query result
    /// decides which one comes first.
    /// </summary>
    public ObservationKey2? GetSubmittedDistributedBlock(long accountID, long submitBlockOperationID, string deliveryDistributionID)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584615936), true, false))
        lock (syncLock)
        {
            var found =
                ObservationTableSchema.GetTable().SelectAllFields()
                    .Where(ObservationTableSchema.GetUpdatedColumn().Eq(accountID) &
                           ObservationTableSchema.GetCreatedColumn().Eq(submitBlockOperationID) &
                           ObservationTableSchema.GetStatusColumn().Eq(deliveryDistributionID) &
                           ObservationTableSchema.GetDeletedColumn().Eq(default(long?)))
                        .Execute(_sqliteConnection).Parse<SubmittedDistributedBlockValues>()
                        .FirstOrDefault();

            // A match is converted into an ObservationKey2 carrying the block Guid, the ip and the
            // created and expires times; no match yields null.
            if (found != null)
            {
                return new ObservationKey2(
                    found.submitDistributedBlockID,
                    found.ip,
                    FromDbTime(found.created),
                    FromDbTime(found.expires));
            }

            return null;
        }
    }

    /// <summary>
    /// The shared-block counterpart in the configuration table, where account, operation and
    /// delivery distribution id sit in the length, size and hash columns. A null parent column
    /// marks rows not yet stamped by StampPendingBlockSigningRecords. The enabled flag set by
    /// MarkSharedBlockSubmissionProcessed is not part of the filter.
    /// </summary>
    public SubmittedSharedBlock? GetSubmittedSharedBlock(long accountID, long submitBlockOperationID, string deliveryDistributionID)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584619014), true, false))
        lock (syncLock)
        {
            var found =
                ConfigurationTableSchema.GetTable().SelectAllFields()
                    .Where(ConfigurationTableSchema.GetLengthColumn().Eq(accountID) &
                           ConfigurationTableSchema.GetSizeColumn().Eq(submitBlockOperationID) &
                           ConfigurationTableSchema.GetHashColumn().Eq(deliveryDistributionID) &
                           ConfigurationTableSchema.GetParentColumn().Eq(default(long?)))
                        .Execute(_sqliteConnection).Parse<SubmittedSharedBlockValues>()
                        .FirstOrDefault();

            if (found != null)
            {
                return new SubmittedSharedBlock(
                    found.submitSharedBlockID,
                    found.ip,
                    FromDbTime(found.created),
                    FromDbTime(found.expires));
            }

            return null;
        }
    }

    /// <summary>
    /// Inserts one row per block into the observation schema table in a single transaction, all
    /// sharing the account and the delivery distribution id. The deleted column, which
    /// GetSubmittedDistributedBlock and StampPendingSubmissions test for null, is not set here.
    /// </summary>
    public void AddSubmittedDistributedBlocks(
        long accountID,
        IReadOnlyList<(Guid submitDistributedBlockID, long submitBlockOperationID, string ip, DateTime created, DateTime expires)> blocks, string deliveryDistributionID)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584619255), true, false))
        lock (syncLock)
        using (var transaction = GetOrStartTransaction())
        {
            // The account value is set once before the loop; each iteration supplies only the
            // per-block columns before Insert.
            var inserter = ObservationTableSchema.GetInserter8(_sqliteConnection);
            inserter.Set(new SqliteTableFieldValue[] { ObservationTableSchema.GetUpdatedColumn().Value(accountID) });

            foreach (var entry in blocks)
            {
                inserter.Set(new SqliteTableFieldValue[]
                {
                    ObservationTableSchema.GetNameColumn().Value(entry.submitDistributedBlockID.ToString()),
                    ObservationTableSchema.GetCreatedColumn().Value(entry.submitBlockOperationID),
                    ObservationTableSchema.GetDescriptionColumn().Value(entry.ip),
                    ObservationTableSchema.GetStartColumn().Value(ToDbTime(entry.created)),
                    ObservationTableSchema.GetEndColumn().Value(ToDbTime(entry.expires)),
                    ObservationTableSchema.GetStatusColumn().Value(deliveryDistributionID),
                });
                inserter.Insert();
            }

            // An empty list still reaches Commit and inserts nothing.
            transaction.Commit();
        }
    }

    /// <summary>
    /// Batch insert into the configuration table, following the same pattern as
    /// AddSubmittedDistributedBlocks. Each row starts with enabled set to false, which
    /// MarkSharedBlockSubmissionProcessed later sets to true.
    /// </summary>
    public void AddSubmittedSharedBlocks(
        long accountID,
        IReadOnlyList<(Guid submitSharedBlockID, long submitBlockOperationID, string ip, DateTime created, DateTime expires)> blocks, string deliveryDistributionID)
    {
        using (EnterDatabaseScope(StringTable.GetPropertyName(-1584619291), false, false))
        lock (syncLock)
        using (var transaction = GetOrStartTransaction())
        {
            // As in the distributed variant, the account is set once here and only the per-block
            // columns change inside the loop.
            var inserter = ConfigurationTableSchema.CreateInserter(_sqliteConnection);
            inserter.Set(new SqliteTableFieldValue[] { ConfigurationTableSchema.GetLengthColumn().Value(accountID) });

            foreach (var entry in blocks)
            {
                inserter.Set(new SqliteTableFieldValue[]
                {
                    ConfigurationTableSchema.GetNameColumn().Value(entry.submitSharedBlockID.ToString()),
                    ConfigurationTableSchema.GetSizeColumn().Value(entry.submitBlockOperationID),
                    ConfigurationTableSchema.GetPathColumn().Value(entry.ip),
                    ConfigurationTableSchema.GetStartColumn().Value(ToDbTime(entry.created)),
                    ConfigurationTableSchema.GetEndColumn().Value(ToDbTime(entry.expires)),
                    ConfigurationTableSchema.GetHashColumn().Value(deliveryDistributionID),
                    ConfigurationTableSchema.GetEnabledColumn().Value(false),
                });
                inserter.Insert();
            }

            // All rows of the batch are committed together after the loop.
            transaction.Commit();
        }
    }
}
