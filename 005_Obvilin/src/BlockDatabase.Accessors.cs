using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

// Tables that the queries of BlockDatabase reach through accessor classes declared nowhere else.
internal sealed partial class BlockDatabase : LocalDatabase
{
    /// <summary>
    /// Rules: id, name, the condition, the observation window and threshold, block duration, the
    /// reset mode, group, priority, whether it may be shared, and when it was deleted.
    /// </summary>
    private static class ObservationTableAccessor
    {
        private static readonly SqliteTableColumnDef<string> descriptionColumn = new SqliteTableColumnDef<string>("reference", Text, false);
        private static readonly SqliteTableColumnDef<bool> enabledColumn = new SqliteTableColumnDef<bool>("enabled", Integer, false);
        private static readonly SqliteTableColumnDef<string> nameColumn = new SqliteTableColumnDef<string>("name", Text, false);
        private static readonly SqliteTableColumnDef<long> createdTicksColumn = new SqliteTableColumnDef<long>("rangeMinutes", Integer, false);
        private static readonly SqliteTableColumnDef<long> updatedTicksColumn = new SqliteTableColumnDef<long>("count", Integer, false);
        private static readonly SqliteTableColumnDef<long> sizeColumn = new SqliteTableColumnDef<long>("blockDurationMinutes", Integer, false);
        private static readonly SqliteTableColumnDef<byte[]> hashColumn = new SqliteTableColumnDef<byte[]>("condition", Blob, false);
        private static readonly SqliteTableColumnDef<long> offsetColumn = new SqliteTableColumnDef<long>("resetOnSuccessMode", Integer, false);
        private static readonly SqliteTableColumnDef<long> countColumn = new SqliteTableColumnDef<long>("ruleGroupID", Integer, false);
        private static readonly SqliteTableColumnDef<long> limitColumn = new SqliteTableColumnDef<long>("priority", Integer, false);
        private static readonly SqliteTableColumnDef<bool> pinnedColumn = new SqliteTableColumnDef<bool>("allowShare", Integer, false);
        private static readonly SqliteTableColumnDef<long?> expiresColumn = new SqliteTableColumnDef<long?>("deletedTimestamp", Integer, true);
        private static readonly SqliteTableDef table = new SqliteTableDef("Rule", "id")
        {
            descriptionColumn, enabledColumn, nameColumn, createdTicksColumn, updatedTicksColumn, sizeColumn,
            hashColumn, offsetColumn, countColumn, limitColumn, pinnedColumn, expiresColumn,
        };

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<long> GetIdColumn() => table.IDColumn;
        public static SqliteTableColumnDef<string> GetDescriptionColumn() => descriptionColumn;
        public static SqliteTableColumnDef<bool> GetEnabledColumn() => enabledColumn;
        public static SqliteTableColumnDef<string> GetNameColumn() => nameColumn;
        public static SqliteTableColumnDef<long> GetCreatedTicksColumn() => createdTicksColumn;
        public static SqliteTableColumnDef<long> GetUpdatedTicksColumn() => updatedTicksColumn;
        public static SqliteTableColumnDef<long> GetSizeColumn() => sizeColumn;
        public static SqliteTableColumnDef<byte[]> GetHashColumn() => hashColumn;
        public static SqliteTableColumnDef<long> GetOffsetColumn() => offsetColumn;
        public static SqliteTableColumnDef<long> GetCountColumn() => countColumn;
        public static SqliteTableColumnDef<long> GetLimitColumn() => limitColumn;
        public static SqliteTableColumnDef<bool> GetPinnedColumn() => pinnedColumn;
        public static SqliteTableColumnDef<long?> GetExpiresColumn() => expiresColumn;
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) => table.GetInserter(connection);
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) => table.GetUpdater(connection);
    }

    /// <summary>
    /// Rule groups: id, the group's guid, name and priority.
    /// </summary>
    private static class ItemTableAccessor
    {
        private static readonly SqliteTableColumnDef<string> kindColumn = new SqliteTableColumnDef<string>("reference", Text, false);
        private static readonly SqliteTableColumnDef<string> nameColumn = new SqliteTableColumnDef<string>("name", Text, false);
        private static readonly SqliteTableColumnDef<long> sizeColumn = new SqliteTableColumnDef<long>("priority", Integer, false);
        private static readonly SqliteTableDef table = new SqliteTableDef("RuleGroup", "id")
        {
            kindColumn, nameColumn, sizeColumn,
        };

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<long> GetIdColumn() => table.IDColumn;
        public static SqliteTableColumnDef<string> GetKindColumn() => kindColumn;
        public static SqliteTableColumnDef<string> GetNameColumn() => nameColumn;
        public static SqliteTableColumnDef<long> GetSizeColumn() => sizeColumn;
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) => table.GetInserter(connection);
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) => table.GetUpdater(connection);
    }

    /// <summary>
    /// Combined culled blocks: a range blocked by several culled blocks at once, until the latest
    /// of them ends.
    /// </summary>
    private static class CombinedCulledBlockTable
    {
        private static readonly SqliteTableColumnDef<string> ipColumn = new SqliteTableColumnDef<string>("ip", Text, false);
        private static readonly SqliteTableColumnDef<long> blockEndColumn = new SqliteTableColumnDef<long>("blockEndTimestamp", Integer, false);
        private static readonly SqliteTableColumnDef<string> recommendedColumn = new SqliteTableColumnDef<string>("recommendedBlockIDs", Text, false);
        private static readonly SqliteTableColumnDef<string> effectiveColumn = new SqliteTableColumnDef<string>("effectiveBlockIDs", Text, false);
        private static readonly SqliteTableColumnDef<string> culledColumn = new SqliteTableColumnDef<string>("culledBlockIDs", Text, false);
        private static readonly SqliteTableColumnDef<long> generatedColumn = new SqliteTableColumnDef<long>("generatedTimestamp", Integer, false);
        private static readonly SqliteTableColumnDef<long?> expiresColumn = new SqliteTableColumnDef<long?>("expiredTimestamp", Integer, true);
        private static readonly SqliteTableDef table = new SqliteTableDef("CombinedCulledBlock", "id")
        {
            ipColumn, blockEndColumn, recommendedColumn, effectiveColumn, culledColumn, generatedColumn, expiresColumn,
        };

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<long> GetIdColumn() => table.IDColumn;
        public static SqliteTableColumnDef<long?> GetExpiresColumn() => expiresColumn;
        public static SqliteTableColumnDef<string> GetIpColumn() => ipColumn;
        public static SqliteTableColumnDef<long> GetBlockEndColumn() => blockEndColumn;
        public static SqliteTableColumnDef<string> GetRecommendedColumn() => recommendedColumn;
        public static SqliteTableColumnDef<string> GetEffectiveColumn() => effectiveColumn;
        public static SqliteTableColumnDef<string> GetCulledColumn() => culledColumn;
        public static SqliteTableColumnDef<long> GetGeneratedColumn() => generatedColumn;
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) => table.GetInserter(connection);
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection) => table.GetUpdater(connection);
    }

    /// <summary>
    /// Payloads stored under a parent: the payload id, parent, item, data, time and a count.
    /// </summary>
    private static class SchemaAccessor
    {
        private static readonly SqliteTableColumnDef<string> payloadColumn = new SqliteTableColumnDef<string>("payloadID", Text, false);
        private static readonly SqliteTableColumnDef<string> parentIdColumn = new SqliteTableColumnDef<string>("parentID", Text, false);
        private static readonly SqliteTableColumnDef<string> itemIdColumn = new SqliteTableColumnDef<string>("itemID", Text, false);
        private static readonly SqliteTableColumnDef<byte[]> dataColumn = new SqliteTableColumnDef<byte[]>("data", Blob, true);
        private static readonly SqliteTableColumnDef<long> timestampColumn = new SqliteTableColumnDef<long>("timestamp", Integer, false);
        private static readonly SqliteTableColumnDef<long> countColumn = new SqliteTableColumnDef<long>("count", Integer, false);
        private static SqliteTableIndexDef index;
        private static readonly SqliteTableDef table = new SqliteTableDef("Payload", "id")
        {
            payloadColumn, parentIdColumn, itemIdColumn, dataColumn, timestampColumn, countColumn,
        }.Configure(_ => index = _.AddIndex(false, i => i.AddColumn(parentIdColumn, true)));

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<string> GetPayloadColumn() => payloadColumn;
        public static SqliteTableColumnDef<string> GetParentIdColumn() => parentIdColumn;
        public static SqliteTableColumnDef<string> GetItemIdColumn() => itemIdColumn;
        public static SqliteTableColumnDef<byte[]> GetDataColumn() => dataColumn;
        public static SqliteTableColumnDef<long> GetTimestampColumn() => timestampColumn;
        public static SqliteTableColumnDef<long> GetCountColumn() => countColumn;
        public static SqliteTableIndexDef GetIndex() => index;
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) => table.GetInserter(connection);
    }

    /// <summary>
    /// Hourly snapshots of the block state.
    /// </summary>
    private static class SnapshotTableSchema
    {
        private static readonly SqliteTableColumnDef<long> snapshotHourColumn = new SqliteTableColumnDef<long>("snapshotHour", Integer, false);
        private static readonly SqliteTableDef table = new SqliteTableDef("Snapshot", "id")
        {
            snapshotHourColumn,
        };

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<long> GetSnapshotHourColumn() => snapshotHourColumn;
    }

    static partial class RecordTableSchema
    {
        internal static readonly SqliteTableColumnDef<bool> IsActive;
        internal static readonly SqliteTableColumnDef<string> Name;
        internal static readonly SqliteTableColumnDef<string> Description;
        internal static readonly SqliteTableColumnDef<long> CreatedAt;
        internal static readonly SqliteTableColumnDef<long> UpdatedAt;
        internal static readonly SqliteTableColumnDef<long> ExpiresAt;
        internal static readonly SqliteTableColumnDef<byte[]> Payload;
        internal static readonly SqliteTableColumnDef<long> Sequence;
        internal static readonly SqliteTableColumnDef<long> IdColumn;
        internal static readonly SqliteTableColumnDef<long> Size;
        internal static readonly SqliteTableColumnDef<long?> ParentId;
        internal static readonly SqliteTableColumnDef<bool> IsDeleted;
        internal static readonly SqliteTableDef Schema;
    }
}
