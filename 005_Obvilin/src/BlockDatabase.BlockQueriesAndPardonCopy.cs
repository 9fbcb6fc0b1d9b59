/*
 * Defines the SQLite table schemas and block queries for the block database, plus two migration
 * operations. Each schema class holds its table and column definitions in static fields. Most take
 * them from other definition classes, while KeyValueTableSchema2 and BlobRecordTableSchema build
 * them in static constructors from StringTable lookups. BlockQueryContext runs select queries
 * through the owner's connection and the anchor scope, filtering by id lists and a non-null
 * column, and turns stored id-list columns into ids with owner.ParseIdList.
 * PardonDeduplicationOperation copies each IP's latest pardon timestamp into the link table inside
 * a transaction, and AddMissingColumnOperation3 adds the observation table's value column only
 * when a column check finds it absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Data.Sqlite;
using Dapper;

using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : Obvilin.Core.Common.LocalDatabase.LocalDatabase {
    
    #region Tables
    
    /// <summary>
    /// Exposes columns of ItemTableSchema under generic names, so callers here reach the item table
    /// only through these getters and the inserter and updater factories below.
    /// </summary>
    private static class BlockTableSchema {
        private static readonly SqliteTableDef table = ItemTableSchema.Table;
        /// <summary>
        /// Static field initializers run in textual order, so table must stay declared above this
        /// line; otherwise GetTable() would still return null here and reading IDColumn would throw
        /// during type initialization.
        /// </summary>
        private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<long> primaryLongColumn = ItemTableSchema.IdColumn;
        private static readonly SqliteTableColumnDef<string> primaryTextColumn = ItemTableSchema.NameColumn;
        private static readonly SqliteTableColumnDef<long> secondLongColumn = ItemTableSchema.SizeColumn;
        private static readonly SqliteTableColumnDef<long?> nullableLongColumn = ItemTableSchema.ParentIdColumn;
        private static readonly SqliteTableColumnDef<long> thirdLongColumn = ItemTableSchema.OrderColumn;
        private static readonly SqliteTableColumnDef<long> fourthLongColumn = ItemTableSchema.FlagsColumn;
        private static readonly SqliteTableColumnDef<string> secondTextColumn = ItemTableSchema.TypeColumn;
        private static readonly SqliteTableColumnDef<string> thirdTextColumn = ItemTableSchema.ValueColumn;
        
        public static SqliteTableDef GetTable() {
            return table;
        }
        public static SqliteTableColumnDef<long> GetIdColumn() {
            return idColumn;
        }
        public static SqliteTableColumnDef<long> GetPrimaryLongColumn() {
            return primaryLongColumn;
        }
        public static SqliteTableColumnDef<string> GetPrimaryTextColumn() {
            return primaryTextColumn;
        }
        public static SqliteTableColumnDef<long> GetSecondLongColumn() {
            return secondLongColumn;
        }
        public static SqliteTableColumnDef<long?> GetNullableLongColumn() {
            return nullableLongColumn;
        }
        public static SqliteTableColumnDef<long> GetThirdLongColumn() {
            return thirdLongColumn;
        }
        public static SqliteTableColumnDef<long> GetFourthLongColumn() {
            return fourthLongColumn;
        }
        public static SqliteTableColumnDef<string> GetSecondTextColumn() {
            return secondTextColumn;
        }
        public static SqliteTableColumnDef<string> GetThirdTextColumn() {
            return thirdTextColumn;
        }
        /// <summary>
        /// Returns the table's inserter bound to the given connection; callers set column values on
        /// it and then call Insert, as the pardon migration below does.
        /// </summary>
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) {
            return GetTable().GetInserter(connection);
        }
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) {
            return GetTable().GetUpdater(connection);
        }
    }
    
    /// <summary>
    /// Builds its definitions in the static constructor rather than borrowing them from another
    /// class, so all fields are ready once any member is first touched.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class KeyValueTableSchema2 {
        internal static readonly SqliteTableColumnDef<string> nameColumn;
        internal static readonly SqliteTableColumnDef<long> createdAtColumn;
        /// <summary>
        /// Not readonly because it is assigned inside the Configure lambda, and C# allows readonly
        /// static fields to be assigned only directly in the static constructor or an initializer,
        /// not in a lambda body.
        /// </summary>
        internal static SqliteTableIndexDef uniqueIndex;
        internal static readonly SqliteTableDef table;
        
        static KeyValueTableSchema2() {
            // The third argument is false for every column here and true only for the long?
            // expiresColumn in BlobRecordTableSchema, matching the column's nullable type; the
            // second argument is the same lookup for columns of the same C# type.
            nameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), false, null);
            createdAtColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587362), StringTable.GetPropertyName(-1584589950), false, null);
            // Both columns must be added before Configure runs, because the index created in the
            // callback refers to nameColumn.
            SqliteTableDef definition = new SqliteTableDef(StringTable.GetPropertyName(-1584591805), StringTable.GetPropertyName(-1584592523));
            definition.Add(nameColumn);
            definition.Add(createdAtColumn);
            // Configure's result becomes the table, and its callback captures the index it
            // creates; the first argument true is the unique flag, so two rows may not share a
            // name.
            table = definition.Configure(t => {
                uniqueIndex = t.AddIndex(true, index => index.AddColumn(nameColumn, true));
            });
        }
    }
    
    /// <summary>
    /// Wraps PardonTableDefinitions, whose rows carry an IP, a pardon timestamp and a reason; the
    /// deduplication migration reads this table in full.
    /// </summary>
    private static class PardonTableSchema {
        private static readonly SqliteTableDef table = PardonTableDefinitions.Table;
        /// <summary>
        /// Depends on table being initialized first, for the same textual-order reason as in
        /// BlockTableSchema.
        /// </summary>
        private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> ipColumn = PardonTableDefinitions.IpColumn;
        private static readonly SqliteTableColumnDef<long> pardonTimestampColumn = PardonTableDefinitions.PardonTimestampColumn;
        private static readonly SqliteTableColumnDef<string> reasonColumn = PardonTableDefinitions.ReasonColumn;
        
        public static SqliteTableDef GetTable() {
            return table;
        }
        public static SqliteTableColumnDef<long> GetIdColumn() {
            return idColumn;
        }
        public static SqliteTableColumnDef<string> GetIpColumn() {
            return ipColumn;
        }
        public static SqliteTableColumnDef<long> GetPardonTimestampColumn() {
            return pardonTimestampColumn;
        }
        public static SqliteTableColumnDef<string> GetReasonColumn() {
            return reasonColumn;
        }
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) {
            return GetTable().GetInserter(connection);
        }
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) {
            return GetTable().GetUpdater(connection);
        }
    }
    
    /// <summary>
    /// The name and value getters are backed by PrimaryTableDefinitions.NameColumn and CountColumn,
    /// so the value column holds that count column.
    /// </summary>
    private static class IpTable {
        private static readonly SqliteTableDef table = PrimaryTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> nameColumn = PrimaryTableDefinitions.NameColumn;
        private static readonly SqliteTableColumnDef<long> valueColumn = PrimaryTableDefinitions.CountColumn;
        private static readonly SqliteTableIndexDef uniqueIndex = PrimaryTableDefinitions.Index;
        
        public static SqliteTableDef GetTable() {
            return table;
        }
        public static SqliteTableColumnDef<long> GetIdColumn() {
            return idColumn;
        }
        public static SqliteTableColumnDef<string> GetNameColumn() {
            return nameColumn;
        }
        public static SqliteTableColumnDef<long> GetValueColumn() {
            return valueColumn;
        }
        public static SqliteTableIndexDef GetUniqueIndex() {
            return uniqueIndex;
        }
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) {
            return GetTable().GetInserter(connection);
        }
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) {
            return GetTable().GetUpdater(connection);
        }
    }
    
    /// <summary>
    /// Exposes ContinuousBlockTableDefinitions with both of its indexes, so code here can refer to
    /// either index as well as to the columns.
    /// </summary>
    private static class ContinuousBlockTable {
        private static readonly SqliteTableDef table = ContinuousBlockTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> nameColumn = ContinuousBlockTableDefinitions.NameColumn;
        private static readonly SqliteTableColumnDef<long> createdColumn = ContinuousBlockTableDefinitions.CreatedColumn;
        private static readonly SqliteTableColumnDef<string> textColumn = ContinuousBlockTableDefinitions.TextColumn;
        private static readonly SqliteTableColumnDef<long> lengthColumn = ContinuousBlockTableDefinitions.LengthColumn;
        private static readonly SqliteTableColumnDef<string> hashColumn = ContinuousBlockTableDefinitions.HashColumn;
        private static readonly SqliteTableColumnDef<long> sizeColumn = ContinuousBlockTableDefinitions.SizeColumn;
        private static readonly SqliteTableColumnDef<long?> parentIdColumn = ContinuousBlockTableDefinitions.ParentIdColumn;
        private static readonly SqliteTableColumnDef<string> pathColumn = ContinuousBlockTableDefinitions.PathColumn;
        private static readonly SqliteTableIndexDef primaryIndex = ContinuousBlockTableDefinitions.PrimaryIndex;
        private static readonly SqliteTableIndexDef secondaryIndex = ContinuousBlockTableDefinitions.SecondaryIndex;
        
        public static SqliteTableDef GetTable() {
            return table;
        }
        public static SqliteTableColumnDef<long> GetIdColumn() {
            return idColumn;
        }
        public static SqliteTableColumnDef<string> GetNameColumn() {
            return nameColumn;
        }
        public static SqliteTableColumnDef<long> GetCreatedColumn() {
            return createdColumn;
        }
        public static SqliteTableColumnDef<string> GetTextColumn() {
            return textColumn;
        }
        public static SqliteTableColumnDef<long> GetLengthColumn() {
            return lengthColumn;
        }
        public static SqliteTableColumnDef<string> GetHashColumn() {
            return hashColumn;
        }
        public static SqliteTableColumnDef<long> GetSizeColumn() {
            return sizeColumn;
        }
        public static SqliteTableColumnDef<long?> GetParentIdColumn() {
            return parentIdColumn;
        }
        public static SqliteTableColumnDef<string> GetPathColumn() {
            return pathColumn;
        }
        public static SqliteTableIndexDef GetPrimaryIndex() {
            return primaryIndex;
        }
        public static SqliteTableIndexDef GetSecondaryIndex() {
            return secondaryIndex;
        }
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) {
            return GetTable().GetInserter(connection);
        }
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) {
            return GetTable().GetUpdater(connection);
        }
    }
    
    /// <summary>
    /// Unlike KeyValueTableSchema2, this schema declares no index and assigns the definition
    /// straight to table without a Configure step.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class BlobRecordTableSchema {
        internal static readonly SqliteTableColumnDef<string> nameColumn;
        internal static readonly SqliteTableColumnDef<byte[]> dataColumn;
        internal static readonly SqliteTableColumnDef<byte[]> signatureColumn;
        internal static readonly SqliteTableColumnDef<string> typeColumn;
        internal static readonly SqliteTableColumnDef<string> sourceColumn;
        internal static readonly SqliteTableColumnDef<long> lengthColumn;
        internal static readonly SqliteTableColumnDef<long?> expiresColumn;
        internal static readonly SqliteTableColumnDef<long> modifiedColumn;
        internal static readonly SqliteTableDef table;
        
        static BlobRecordTableSchema() {
            nameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587451), StringTable.GetPropertyName(-1584590073), false, null);
            // The two byte[] columns share one type lookup, as the long columns share another.
            dataColumn = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588338), StringTable.GetPropertyName(-1584590056), false, null);
            signatureColumn = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588559), StringTable.GetPropertyName(-1584590056), false, null);
            typeColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588293), StringTable.GetPropertyName(-1584590073), false, null);
            sourceColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588474), StringTable.GetPropertyName(-1584590073), false, null);
            lengthColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), false, null);
            // The only column built with the nullable flag true, which fits its long? type; every
            // other column passes false.
            expiresColumn = new SqliteTableColumnDef<long?>(StringTable.GetPropertyName(-1584588585), StringTable.GetPropertyName(-1584589950), true, null);
            modifiedColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587477), StringTable.GetPropertyName(-1584589950), false, null);
            // Columns are added in declaration order, which fixes their order in the table
            // definition.
            SqliteTableDef definition = new SqliteTableDef(StringTable.GetPropertyName(-1584591828), StringTable.GetPropertyName(-1584592523));
            definition.Add(nameColumn);
            definition.Add(dataColumn);
            definition.Add(signatureColumn);
            definition.Add(typeColumn);
            definition.Add(sourceColumn);
            definition.Add(lengthColumn);
            definition.Add(expiresColumn);
            definition.Add(modifiedColumn);
            table = definition;
        }
    }
    #endregion
    
    #region Queries
    
    /// <summary>
    /// Bundles the owning database and a scope so each query method can run on
    /// owner._sqliteConnection within anchor without taking them as parameters.
    /// </summary>
    private sealed class BlockQueryContext {
        public BlockDatabase owner;
        public DatabaseScope anchor;
        /// <summary>
        /// Each Func field has the same signature as one of the methods below, so a method can be
        /// stored in a field and called through it by code that only holds the context.
        /// </summary>
        public Func<IReadOnlyList<long>, IEnumerable<CombinedCulledBlockValues>> combinedCulledBlocksByIds;
        public Func<IReadOnlyList<long>, IEnumerable<CulledBlockValues>> culledBlocksByIds;
        public Func<IReadOnlyList<long>, IEnumerable<EffectiveBlockValues>> effectiveBlocksByIds;
        public Func<IReadOnlyList<long>, IEnumerable<RecommendedBlockValues>> recommendedBlocksByIds;
        public Func<ContinuousBlockValues, IEnumerable<long>> continuousPreviousIdsSelector;
        public Func<CombinedCulledBlockValues, IEnumerable<long>> combinedCulledBlockIdsSelector;
        public Func<CombinedCulledBlockValues, IEnumerable<long>> combinedCulledEffectiveIdsSelector;
        public Func<ContinuousBlockValues, IEnumerable<long>> continuousRecommendedIdsSelector;
        public Func<CombinedCulledBlockValues, IEnumerable<long>> combinedCulledRecommendedIdsSelector;
        public Func<CulledBlockValues, IEnumerable<long>> culledRecommendedIdsSelector;
        public Func<EffectiveBlockValues, IEnumerable<long>> effectiveRecommendedIdsSelector;
        
        internal IEnumerable<CombinedCulledBlockValues> QueryCombinedCulledBlocks(IReadOnlyList<long> ids) {
            // Keeps rows whose id is in ids and whose expires column differs from default(long?),
            // which is null; the other Execute arguments are fixed false or null values and only
            // the connection and anchor vary.
            SqliteTableSelectQuery query =
                CombinedCulledBlockTable.GetTable()
                .SelectAllFields()
                .Where(CombinedCulledBlockTable.GetIdColumn().In(ids) & CombinedCulledBlockTable.GetExpiresColumn().NotEq(default(long?)));
            // Dapper parses the rows returned by Execute into CombinedCulledBlockValues objects,
            // one per matching row.
            return SqlMapper.Parse<CombinedCulledBlockValues>(
                query.Execute(owner._sqliteConnection, false, default(QueryOptions.TimingScope?), false, anchor));
        }
        
        internal IEnumerable<CulledBlockValues> QueryCulledBlocks(IReadOnlyList<long> ids) {
            // Same shape as the combined culled query, with the id and expires filter applied to
            // CulledBlockTable instead.
            SqliteTableSelectQuery query =
                CulledBlockTable.GetTable()
                .SelectAllFields()
                .Where(CulledBlockTable.GetIdColumn().In(ids) & CulledBlockTable.GetExpiresColumn().NotEq(default(long?)));
            return SqlMapper.Parse<CulledBlockValues>(
                query.Execute(owner._sqliteConnection, false, default(QueryOptions.TimingScope?), false, anchor));
        }
        
        /// <summary>
        /// Collects the ids a culled block refers to: each id parsed from recommendedBlockIDs goes
        /// to recommendedIds, and the single effectiveBlockID goes to effectiveIds.
        /// </summary>
        internal void AppendCulledBlockIds(CulledBlockValues values, ref BlockIdSets ids) {
            foreach (long id in owner.ParseIdList(values.recommendedBlockIDs)) {
                ids.recommendedIds.Add(id);
            }
            ids.effectiveIds.Add(values.effectiveBlockID);
        }
        
        internal IEnumerable<EffectiveBlockValues> QueryEffectiveBlocks(IReadOnlyList<long> ids) {
            // Reads effective blocks from ContentTableSchema, using the same id-list and non-null
            // expires filter as the culled queries.
            SqliteTableSelectQuery query =
                ContentTableSchema.GetTable()
                .SelectAllFields()
                .Where(ContentTableSchema.GetIdColumn().In(ids) & ContentTableSchema.GetExpiresColumn().NotEq(default(long?)));
            return SqlMapper.Parse<EffectiveBlockValues>(
                query.Execute(owner._sqliteConnection, false, default(QueryOptions.TimingScope?), false, anchor));
        }
        
        /// <summary>
        /// Unlike AppendCulledBlockIds, this adds only the recommended ids, because an effective
        /// block row supplies no separate effective id.
        /// </summary>
        internal void AppendEffectiveBlockIds(EffectiveBlockValues values, ref BlockIdSets ids) {
            foreach (long id in owner.ParseIdList(values.recommendedBlockIDs)) {
                ids.recommendedIds.Add(id);
            }
        }
        
        internal IEnumerable<RecommendedBlockValues> QueryRecommendedBlocks(IReadOnlyList<long> ids) {
            // Recommended blocks are filtered on a non-null parent id rather than on an expires
            // column, so rows without a parent are left out even when their id is listed.
            SqliteTableSelectQuery query =
                RecommendedBlockTable.GetTable()
                .SelectAllFields()
                .Where(RecommendedBlockTable.GetIdColumn().In(ids) & RecommendedBlockTable.GetParentIdColumn().NotEq(default(long?)));
            return SqlMapper.Parse<RecommendedBlockValues>(
                query.Execute(owner._sqliteConnection, false, default(QueryOptions.TimingScope?), false, anchor));
        }
        
        internal IEnumerable<long> GetContinuousBlockIds(ContinuousBlockValues values) {
            // Produces the ids parsed from previousCombinedCulledBlockIDs together with
            // combinedCulledBlockID, through the Add that ParseIdList's result provides; for
            // example, a stored list of 3 and 5 with a current id of 8 gives 3, 5 and 8.
            return owner.ParseIdList(values.previousCombinedCulledBlockIDs).Add(values.combinedCulledBlockID);
        }
        
        /// <summary>
        /// This and the selectors below each parse exactly one stored id-list column and add
        /// nothing further, so their output is only as complete as that column.
        /// </summary>
        internal IEnumerable<long> GetCombinedCulledCulledIds(CombinedCulledBlockValues values) {
            return owner.ParseIdList(values.culledBlockIDs);
        }
        
        internal IEnumerable<long> GetCombinedCulledEffectiveIds(CombinedCulledBlockValues values) {
            return owner.ParseIdList(values.effectiveBlockIDs);
        }
        
        internal IEnumerable<long> GetContinuousRecommendedIds(ContinuousBlockValues values) {
            return owner.ParseIdList(values.recommendedBlockIDs);
        }
        
        internal IEnumerable<long> GetCombinedCulledRecommendedIds(CombinedCulledBlockValues values) {
            return owner.ParseIdList(values.recommendedBlockIDs);
        }
        
        internal IEnumerable<long> GetCulledRecommendedIds(CulledBlockValues values) {
            return owner.ParseIdList(values.recommendedBlockIDs);
        }
        
        internal IEnumerable<long> GetEffectiveRecommendedIds(EffectiveBlockValues values) {
            return owner.ParseIdList(values.recommendedBlockIDs);
        }
    }
    #endregion
    
    #region Async migrations
    
    /// <summary>
    /// An operation which copies the latest pardon of each IP into the link table.
    /// </summary>
    private sealed class PardonDeduplicationOperation : DatabaseOperation {
        
        /// <summary>
        /// The name comes from a StringTable lookup, like the table and column names.
        /// </summary>
        public override string OperationName {
            get {
                return StringTable.GetPropertyName(-1584638899);
            }
        }
        
        /// <summary>
        /// Creates the link table if needed, reads every pardon, keeps the newest timestamp per IP
        /// and inserts one link row for each IP.
        /// </summary>
        public override async Task<bool> Perform(
            BlockDatabase database,
            SqliteConnection sqliteConnection,
            Action<string> progressReporter
        ) {
            
            // Ensure that the target table exists.
            //
            LinkTableSchema.GetTable().CreateTableIfNotExists(sqliteConnection);
            
            // The inserts share this transaction, so they are committed together; if anything
            // throws before Commit, disposing the uncommitted SqliteTransaction rolls back the
            // inserted rows.
            using (SqliteTransaction transaction = sqliteConnection.BeginTransaction()) {
                // Read every pardon.
                //
                IEnumerable<PardonValues> allPardons =
                    SqlMapper.Parse<PardonValues>(
                        PardonTableSchema.GetTable()
                        .SelectAllFields()
                        .Execute(sqliteConnection, false, default(QueryOptions.TimingScope?), false, null));
                
                (string, long)[] latestPardons = // Collect latest values
                    (from x in allPardons
                     group x by x.ip into g
                     select (g.Key, g.Max(x => x.pardonTimestamp))).ToArray();
                
                // Populate the link table.
                //
                SqliteTableDef.IInserter inserter = LinkTableSchema.CreateInserter(sqliteConnection);
                // ToArray above materializes the grouping before any insert runs. For example,
                // pardons (A, 100), (A, 250) and (B, 50) yield (A, 250) and (B, 50), so two rows
                // are inserted.
                foreach ((string ip, long pardonTimestamp) in latestPardons) {
                    // The same inserter is reused for every IP: the IP goes to the target column
                    // and its latest timestamp to the order column, replacing the previous
                    // iteration's values.
                    inserter.Set(
                        LinkTableSchema.GetTargetColumn().Value(ip),
                        LinkTableSchema.GetOrderColumn().Value(pardonTimestamp)
                    );
                    // Writes one row from the values set just above, once per distinct IP.
                    inserter.Insert(null, false, false);
                }
                
                // Runs only after every insert has succeeded.
                transaction.Commit();
                // An empty pardon table still reaches this point, committing no rows and reporting
                // success.
                return true;
            }
        }
    }
    
    /// <summary>
    /// An operation which adds the value column to the observation table when it is missing.
    /// </summary>
    private sealed partial class AddMissingColumnOperation3 : DatabaseOperation {
        
        /// <summary>
        /// Looked up from StringTable, like the other operation's name.
        /// </summary>
        public override string OperationName {
            get {
                return StringTable.GetPropertyName(-1584639069);
            }
        }
        
        public override async Task<bool> Perform(
            BlockDatabase database,
            SqliteConnection sqliteConnection,
            Action<string> progressReporter
        ) {
            // Lists the table's columns as string, string, bool tuples and stops at the first one
            // the filter accepts; the filter delegate is created from instance.IsValueColumn on
            // first use and kept in columnFilter, so later runs reuse it.
            bool hasColumn = ObservationTableDefs.GetTable()
                .GetColumns(sqliteConnection)
                .Any(ColumnPresenceChecks.columnFilter ?? (ColumnPresenceChecks.columnFilter = ColumnPresenceChecks.instance.IsValueColumn));
            // Adding the column only when the check fails lets the operation run again on an
            // already migrated table without altering it a second time.
            if (!hasColumn) {
                // Adds the value column defined by ObservationTableDefs, passing string.Empty as
                // the final argument.
                ObservationTableDefs.GetTable().AlterTableAddTableColumn(sqliteConnection, ObservationTableDefs.GetValueColumn(), string.Empty);
            }
            // Reports success both when the column was added and when it was already present.
            return true;
        }
        
        internal sealed partial class ColumnPresenceChecks {
            /// <summary>
            /// Starts out null and is filled by the ?? assignment in Perform the first time the
            /// check runs.
            /// </summary>
            public static Func<(string, string, bool), bool> columnFilter;
            /// <summary>
            /// The single instance whose IsValueColumn method backs the cached filter.
            /// </summary>
            public static readonly ColumnPresenceChecks instance = new ColumnPresenceChecks();
        }
    }
    #endregion
}
