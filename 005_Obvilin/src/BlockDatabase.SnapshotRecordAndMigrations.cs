/*
 * Defines nested pieces of BlockDatabase: a mutable snapshot record with value equality, schema
 * migration steps, an expression node that joins two sub-expressions into one string, and static
 * table and index definitions. Each migration receives the database, an open SqliteConnection and
 * a log callback, changes the schema through the table definition classes, and returns true. The
 * column-adding migrations read the live column list first, so running one again does not try to
 * add the same column twice. The definition classes build their columns, tables and indexes once,
 * when each type is first used, and other types read these shared static members.
 */
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

internal sealed partial class BlockDatabase : LocalDatabase
{
    public sealed partial class SnapshotRecord : IEquatable<SnapshotRecord>
    {
        /// <summary>
        /// These five fields are the record's whole state, and all five take part in Equals,
        /// GetHashCode, ToString and the copy constructor, so a new field must be added to each of
        /// those.
        /// </summary>
        private string identifier;
        private DateTime createdAt;
        private DateTime? expiresAt;
        private DateTime updatedAt;
        private string tag;

        /// <summary>
        /// The tag is optional and defaults to null; expiresAt may also be null, while the other
        /// timestamps are non-nullable structs.
        /// </summary>
        public SnapshotRecord(string identifier, DateTime createdAt, DateTime? expiresAt, DateTime updatedAt, string tag = null)
        {
            this.identifier = identifier;
            this.createdAt = createdAt;
            this.expiresAt = expiresAt;
            this.updatedAt = updatedAt;
            this.tag = tag;
        }
        /// <summary>
        /// Copy constructor used by Clone; it copies each field by assignment, so both records
        /// share the same string instances, which is harmless because strings are immutable.
        /// </summary>
        protected SnapshotRecord(SnapshotRecord original)
        {
            identifier = original.identifier;
            createdAt = original.createdAt;
            expiresAt = original.expiresAt;
            updatedAt = original.updatedAt;
            tag = original.tag;
        }
        /// <summary>
        /// Returns a fixed type rather than calling GetType; since the class is sealed, the two
        /// give the same answer, and Equals and GetHashCode both include it.
        /// </summary>
        protected Type GetRuntimeType()
        {
            return typeof(SnapshotRecord);
        }
        public string GetIdentifier()
        {
            return identifier;
        }
        public void SetIdentifier(string value)
        {
            identifier = value;
        }
        public DateTime GetCreatedAt()
        {
            return createdAt;
        }
        public void SetCreatedAt(DateTime value)
        {
            createdAt = value;
        }
        public DateTime? GetExpiresAt()
        {
            return expiresAt;
        }
        public void SetExpiresAt(DateTime? value)
        {
            expiresAt = value;
        }
        public DateTime GetUpdatedAt()
        {
            return updatedAt;
        }
        public void SetUpdatedAt(DateTime value)
        {
            updatedAt = value;
        }
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        /// <summary>
        /// Builds the text from string-table pieces, then the members, then a space and a closing
        /// brace; AppendMembers returns true on every path, so the space is always written.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(StringTable.GetPropertyName(-1584640703));
            sb.Append(StringTable.GetPropertyName(-1584578740));
            if (AppendMembers(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        /// <summary>
        /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when the stack
        /// is nearly used up, instead of letting a deep call chain crash the process. A null expiry
        /// prints as an empty string, because a Nullable with no value formats as empty, and a null
        /// tag adds nothing.
        /// </summary>
        protected bool AppendMembers(System.Text.StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringTable.GetPropertyName(-1584640726));
            builder.Append(GetIdentifier());
            builder.Append(StringTable.GetPropertyName(-1584638128));
            builder.Append(GetCreatedAt().ToString());
            builder.Append(StringTable.GetPropertyName(-1584640706));
            builder.Append(GetExpiresAt().ToString());
            builder.Append(StringTable.GetPropertyName(-1584640738));
            builder.Append(GetUpdatedAt().ToString());
            builder.Append(StringTable.GetPropertyName(-1584640798));
            builder.Append(Tag);
            return true;
        }
        /// <summary>
        /// Defined through == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(SnapshotRecord first, SnapshotRecord second)
        {
            return !(first == second);
        }
        /// <summary>
        /// The reference comparison returns true when both are null or when they are the same
        /// instance; if only first is null, the second clause is false, and otherwise Equals
        /// decides.
        /// </summary>
        public static bool operator ==(SnapshotRecord first, SnapshotRecord second)
        {
            return (first as object == second as object) || (first is object && first.Equals(second));
        }
        /// <summary>
        /// Folds the type and the five fields in a fixed order, multiplying the running value by
        /// -1521134295 before adding each field's hash, and relies on int overflow wrapping. Equal
        /// records hash alike because the same fields are used. Because the setters change these
        /// fields, a record's hash changes when it is edited, so it must not be changed while it is
        /// a key in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType()) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(identifier)) * -1521134295) + EqualityComparer<DateTime>.Default.GetHashCode(createdAt)) * -1521134295) + EqualityComparer<DateTime?>.Default.GetHashCode(expiresAt)) * -1521134295) + EqualityComparer<DateTime>.Default.GetHashCode(updatedAt)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(tag);
        }
        /// <summary>
        /// A non-SnapshotRecord argument becomes null through as, and the typed Equals then returns
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as SnapshotRecord);
        }
        /// <summary>
        /// Compares strings ordinally and DateTime values by ticks only, so two times with the same
        /// ticks but different DateTimeKind are equal. For example, a Utc and a Local value of the
        /// same clock reading compare equal here.
        /// </summary>
        public bool Equals(SnapshotRecord other)
        {
            return (this as object == other as object) || (((((((other is object) && (GetRuntimeType() == other.GetRuntimeType())) && EqualityComparer<string>.Default.Equals(identifier, other.identifier)) && EqualityComparer<DateTime>.Default.Equals(createdAt, other.createdAt)) && EqualityComparer<DateTime?>.Default.Equals(expiresAt, other.expiresAt)) && EqualityComparer<DateTime>.Default.Equals(updatedAt, other.updatedAt)) && EqualityComparer<string>.Default.Equals(tag, other.tag));
        }
        /// <summary>
        /// Shallow copy through the protected constructor; the copy can then be changed through its
        /// setters without affecting this instance.
        /// </summary>
        public SnapshotRecord Clone()
        {
            return new SnapshotRecord(this);
        }
    }

    /// <summary>
    /// Creates the item table only when it does not exist yet, so running this step against an
    /// existing database changes nothing.
    /// </summary>
    private sealed class CreateTableMigration : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584641872);

        /// <summary>
        /// The body contains no await, so the returned task is already complete when Perform
        /// returns.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            // Create table
            ItemTableAccessor.GetTable().CreateTableIfNotExists(connection);
            return true;
        }
    }
    private sealed partial class ReloadOperation : DatabaseOperation
    {
        /// <summary>
        /// Item1 of each column tuple is compared with the new column's name; the column is added
        /// only when no existing column has that name, and a null default is given for rows already
        /// stored.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            // Create new columns
            bool hasColumn = ObservationTableSchema.GetTable().GetColumns(connection).Any(c => c.Item1 == ObservationTableSchema.GetNewColumn().ColumnName);
            if (!hasColumn) ObservationTableSchema.GetTable().AlterTableAddTableColumn(connection, ObservationTableSchema.GetNewColumn(), (string)null);

            return true;
        }
    }
    private sealed class ColumnAndIndexMigration : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584639992);

        /// <summary>
        /// Adds the count column with a default of 0, so rows already in the table read 0 rather
        /// than null, and then creates three indexes on the same table. For example, on a table
        /// that already has the count column, only the index step does any work.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            bool hasColumn = ObservationTableDefs.GetTable().GetColumns(connection).Any(c => c.Item1 == ObservationTableDefs.GetCountColumn().ColumnName);
            if (!hasColumn) ObservationTableDefs.GetTable().AlterTableAddTableColumn(connection, ObservationTableDefs.GetCountColumn(), (long?)0);

            CreateIndexes(connection, new SqliteTableIndexDef[] { ObservationTableDefs.GetPrimaryIndex(), ObservationTableDefs.GetNameIndex(), ObservationTableDefs.GetRangeIndex() });
            return true;
        }
    }

    /// <summary>
    /// Expression node that combines two child nodes with a label into one string.
    /// </summary>
    private sealed class CombinedSqlExpression : ExpressionNode
    {
        private readonly string label;
        private readonly ExpressionNode left;
        private readonly ExpressionNode right;

        public CombinedSqlExpression(string label, ExpressionNode left, ExpressionNode right)
        {
            this.label = label;
            this.left = left;
            this.right = right;
        }
        public string GetLabel()
        {
            return label;
        }
        public ExpressionNode GetLeft()
        {
            return left;
        }
        public ExpressionNode GetRight()
        {
            return right;
        }
        /// <summary>
        /// Resolves the left child first and then the right child, and both share the same context
        /// by reference, so anything the left side changes in the context is seen by the right
        /// side. The result is the label, a separator, the left value, a second separator, the
        /// right value and a closing piece, in that order.
        /// </summary>
        public override string ResolveValue(ref ExpressionContext context)
        {
            string leftValue = GetLeft().ResolveValue(ref context);
            string rightValue = GetRight().ResolveValue(ref context);
            return GetLabel() + StringTable.GetPropertyName(-1584589515) + leftValue + StringTable.GetPropertyName(-1584589555) + rightValue + StringTable.GetPropertyName(-1584575277);
        }
    }

    /// <summary>
    /// Event table schema, built once in the static constructor when the type is first used.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class EventTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<long> IdColumn;
        internal static readonly SqliteTableColumnDef<long> TargetIdColumn;
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static readonly SqliteTableDef Table;

        /// <summary>
        /// IdColumn and TargetIdColumn pass another table's IDColumn as the fourth argument, and
        /// reading those members runs the other types' static initialization first. All four
        /// columns are added before Configure is called.
        /// </summary>
        static EventTableDefinitions()
        {
            IdColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640470), StringTable.GetPropertyName(-1584589950), false, SampleTableDefinitions.Table.IDColumn);
            TargetIdColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640458), StringTable.GetPropertyName(-1584589950), false, ReferenceTables.Table.IDColumn);
            NameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584586929), StringTable.GetPropertyName(-1584590073), false, null);
            CountColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587362), StringTable.GetPropertyName(-1584589950), false, null);
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591453), StringTable.GetPropertyName(-1584592523));
            table.Add(IdColumn);
            table.Add(TargetIdColumn);
            table.Add(NameColumn);
            table.Add(CountColumn);
            // PrimaryIndex is assigned inside the callback given to Configure, so it holds a value
            // only after Configure runs that callback; Table holds whatever Configure returns.
            Table = table.Configure(delegate (SqliteTableDef def)
            {
                PrimaryIndex = def.AddIndex(false, delegate (SqliteTableIndexDef builder)
                {
                    builder.AddColumn(IdColumn, true);
                });
            });
        }
    }

    private sealed class AddLongColumnMigration2 : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584639168);

        /// <summary>
        /// Adds the weight column only when the table lacks it; default(long?) is null, so existing
        /// rows get no value in the new column.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            bool hasColumn = RecommendedBlockTable.GetTable().GetColumns(connection).Any(c => c.Item1 == RecommendedBlockTable.GetWeightColumn().ColumnName);
            if (!hasColumn) RecommendedBlockTable.GetTable().AlterTableAddTableColumn(connection, RecommendedBlockTable.GetWeightColumn(), default(long?));

            return true;
        }
    }

    private sealed class CreateIndexMigration : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584639407);

        /// <summary>
        /// Creates only the secondary index, which ExpiredIpTable takes from
        /// SampleTableDefinitions.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            CreateIndexes(connection, new SqliteTableIndexDef[] { ExpiredIpTable.GetSecondaryIndex() });
            return true;
        }
    }

    /// <summary>
    /// Re-exposes the members of SampleTableDefinitions under accessor methods, together with an
    /// inserter and an updater for that table.
    /// </summary>
    private static class ExpiredIpTable
    {
        /// <summary>
        /// Static field initializers run in textual order, so Table must stay first: IdColumn reads
        /// GetTable().IDColumn, and if it came before Table, GetTable would still return null at
        /// that point. The field values are read once, when this type is initialized, and later
        /// changes to the source fields are not seen here.
        /// </summary>
        private static readonly SqliteTableDef Table = SampleTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> NameColumn = SampleTableDefinitions.NameColumn;
        private static readonly SqliteTableColumnDef<bool> EnabledColumn = SampleTableDefinitions.EnabledColumn;
        private static readonly SqliteTableColumnDef<string> DescriptionColumn = SampleTableDefinitions.DescriptionColumn;
        private static readonly SqliteTableColumnDef<long> CountColumn = SampleTableDefinitions.CountColumn;
        private static readonly SqliteTableColumnDef<long> TimestampColumn = SampleTableDefinitions.TimestampColumn;
        private static readonly SqliteTableColumnDef<string> ValueColumn = SampleTableDefinitions.ValueColumn;
        private static readonly SqliteTableIndexDef PrimaryIndex = SampleTableDefinitions.PrimaryIndex;
        private static readonly SqliteTableIndexDef SecondaryIndex = SampleTableDefinitions.SecondaryIndex;
        private static readonly SqliteTableIndexDef TertiaryIndex = SampleTableDefinitions.TertiaryIndex;
        private static readonly SqliteTableIndexDef CompositeIndex = SampleTableDefinitions.CompositeIndex;

        public static SqliteTableDef GetTable()
        {
            return Table;
        }
        public static SqliteTableColumnDef<long> GetIdColumn()
        {
            return IdColumn;
        }
        public static SqliteTableColumnDef<string> GetNameColumn()
        {
            return NameColumn;
        }
        public static SqliteTableColumnDef<bool> GetEnabledColumn()
        {
            return EnabledColumn;
        }
        public static SqliteTableColumnDef<string> GetDescriptionColumn()
        {
            return DescriptionColumn;
        }
        public static SqliteTableColumnDef<long> GetCountColumn()
        {
            return CountColumn;
        }
        public static SqliteTableColumnDef<long> GetTimestampColumn()
        {
            return TimestampColumn;
        }
        public static SqliteTableColumnDef<string> GetValueColumn()
        {
            return ValueColumn;
        }
        public static SqliteTableIndexDef GetPrimaryIndex()
        {
            return PrimaryIndex;
        }
        public static SqliteTableIndexDef GetSecondaryIndex()
        {
            return SecondaryIndex;
        }
        public static SqliteTableIndexDef GetTertiaryIndex()
        {
            return TertiaryIndex;
        }
        public static SqliteTableIndexDef GetCompositeIndex()
        {
            return CompositeIndex;
        }
        /// <summary>
        /// Asks the shared table definition for an inserter bound to the given connection; every
        /// call asks again, and nothing is cached here.
        /// </summary>
        public static SqliteTableDef.IInserter GetInserter4(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }
        /// <summary>
        /// Same as GetInserter4, but returns an updater.
        /// </summary>
        public static SqliteTableDef.IUpdater GetUpdater4(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// Rule table schema with three columns.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class RuleTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<bool> EnabledColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static readonly SqliteTableDef Table;

        /// <summary>
        /// Unlike the other definition classes, Configure is not called and no index is declared,
        /// so the table holds only the three columns added here.
        /// </summary>
        static RuleTableDefinitions()
        {
            KeyColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587606), StringTable.GetPropertyName(-1584590073), false, null);
            EnabledColumn = new SqliteTableColumnDef<bool>(StringTable.GetPropertyName(-1584587600), StringTable.GetPropertyName(-1584589950), false, null);
            CountColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), false, null);
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584590950), StringTable.GetPropertyName(-1584592523));
            table.Add(KeyColumn);
            table.Add(EnabledColumn);
            table.Add(CountColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Archive table schema: five columns, one of them a byte array, and three indexes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class ArchiveTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<string> TitleColumn;
        internal static readonly SqliteTableColumnDef<string> CategoryColumn;
        internal static readonly SqliteTableColumnDef<byte[]> DataColumn;
        internal static readonly SqliteTableColumnDef<long> VersionColumn;
        internal static SqliteTableIndexDef KeyIndex;
        internal static SqliteTableIndexDef CategoryIndex;
        internal static SqliteTableIndexDef CompositeIndex;
        internal static readonly SqliteTableDef Table;

        /// <summary>
        /// Columns are built and added before Configure runs, because the index callbacks refer to
        /// the column fields and need them to be already assigned.
        /// </summary>
        static ArchiveTableDefinitions()
        {
            ArchiveTableDefinitions.KeyColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588293), StringTable.GetPropertyName(-1584590073), false, null);
            TitleColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588474), StringTable.GetPropertyName(-1584590073), false, null);
            CategoryColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587680), StringTable.GetPropertyName(-1584590073), false, null);
            DataColumn = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588559), StringTable.GetPropertyName(-1584590056), false, null);
            VersionColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587477), StringTable.GetPropertyName(-1584589950), false, null);
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591064), StringTable.GetPropertyName(-1584592523));
            table.Add(KeyColumn);
            table.Add(TitleColumn);
            table.Add(CategoryColumn);
            table.Add(DataColumn);
            table.Add(VersionColumn);
            // The three indexes share the same leading columns: the first has the key alone, the
            // second adds category after it, and the third adds version after both. Each index
            // field is set only when Configure runs its callback.
            ArchiveTableDefinitions.Table = table.Configure(delegate (SqliteTableDef def)
            {
                KeyIndex = def.AddIndex(false, delegate (SqliteTableIndexDef builder)
                {
                    builder.AddColumn(ArchiveTableDefinitions.KeyColumn, true);
                });
                CategoryIndex = def.AddIndex(false, delegate (SqliteTableIndexDef builder)
                {
                    builder.AddColumn(ArchiveTableDefinitions.KeyColumn, true);
                    builder.AddColumn(ArchiveTableDefinitions.CategoryColumn, true);
                });
                CompositeIndex = def.AddIndex(false, delegate (SqliteTableIndexDef builder)
                {
                    builder.AddColumn(ArchiveTableDefinitions.KeyColumn, true);
                    builder.AddColumn(ArchiveTableDefinitions.CategoryColumn, true);
                    builder.AddColumn(ArchiveTableDefinitions.VersionColumn, true);
                });
            });
        }
    }
}
