/*
 * Declares, inside the partial BlockDatabase, the SQLite table layouts the database uses and the
 * steps that create or extend them. Accessor classes such as ContentTableSchema and
 * ArchiveTableSchema expose columns and indexes owned by separate definition classes under their
 * own field names, and hand out inserters and updaters for a caller's connection. ItemTableSchema,
 * KeyValueTableSchema and TagTableSchema build their tables directly in static constructors. The
 * DatabaseOperation subclasses run against an open connection, create tables or add a missing
 * column, and report success by returning true. BlobRecord is a value type holding one record's
 * id, checksum, content and owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Obvilin.Core.Common.LocalDatabase;
using Microsoft.Data.Sqlite;

internal sealed partial class BlockDatabase : Obvilin.Core.Common.LocalDatabase.LocalDatabase
{
    private static partial class RecordTableAccessor
    {
        /// <summary>
        /// Builds nothing itself: it asks this class's GetTable() for an inserter for the
        /// connection passed in, and the accessor classes below repeat this same two-method
        /// pattern.
        /// </summary>
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            // GetTable() is called on every request, so the inserter always matches whatever table
            // definition the class currently exposes.
            return GetTable().GetInserter(connection);
        }

        /// <summary>
        /// Works like CreateInserter, but for updates; nothing is cached here, so every call goes
        /// back to GetTable() for a new request.
        /// </summary>
        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// Value type, so assigning or passing a BlobRecord copies its four fields, but the two byte
    /// arrays inside are shared by reference between the copies.
    /// </summary>
    public struct BlobRecord : IEquatable<BlobRecord>
    {
        /// <summary>
        /// The fields are private and reached only through the Get/Set methods; calling a setter on
        /// a copy, such as one read from a list indexer, changes only that copy.
        /// </summary>
        private long RecordId;
        private byte[] Checksum;
        private byte[] Content;
        private Guid OwnerId;

        /// <summary>
        /// Stores the arrays exactly as given, without copying or null checks, so later changes to
        /// the caller's checksum or content arrays show through GetChecksum and GetContent.
        /// </summary>
        public BlobRecord(long recordId, byte[] checksum, byte[] content, Guid ownerId)
        {
            RecordId = recordId;
            Checksum = checksum;
            Content = content;
            OwnerId = ownerId;
        }

        public long GetRecordId()
        {
            return RecordId;
        }

        public void SetRecordId(long value)
        {
            RecordId = value;
        }

        public byte[] GetChecksum()
        {
            return Checksum;
        }

        public void SetChecksum(byte[] value)
        {
            Checksum = value;
        }

        public byte[] GetContent()
        {
            return Content;
        }

        public void SetContent(byte[] value)
        {
            Content = value;
        }

        public Guid GetOwnerId()
        {
            return OwnerId;
        }

        public void SetOwnerId(Guid value)
        {
            OwnerId = value;
        }

        /// <summary>
        /// Builds the text from two leading string-table pieces, the labelled fields from
        /// AppendFields, then a space and a closing brace; AppendFields always returns true, so the
        /// space is always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // This piece and the next are fixed prefixes; only the field values vary between
            // records.
            builder.Append(StringTable.GetPropertyName(-1584640818));
            builder.Append(StringTable.GetPropertyName(-1584578740));
            if (AppendFields(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Writes each field after its own string-table label, in the order id, checksum, content,
        /// owner, and returns the flag that ToString uses to decide on the trailing space.
        /// </summary>
        private bool AppendFields(StringBuilder builder)
        {
            builder.Append(StringTable.GetPropertyName(-1584638925));
            builder.Append(GetRecordId().ToString());
            builder.Append(StringTable.GetPropertyName(-1584638976));
            // The byte arrays go through StringBuilder.Append(object), which appends the array's
            // type name rather than its bytes; a null array appends nothing.
            builder.Append(GetChecksum());
            builder.Append(StringTable.GetPropertyName(-1584637970));
            builder.Append(GetContent());
            builder.Append(StringTable.GetPropertyName(-1584640850));
            builder.Append(GetOwnerId().ToString());
            return true;
        }

        /// <summary>
        /// Defined through == so that the two operators can never disagree.
        /// </summary>
        public static bool operator !=(BlobRecord left, BlobRecord right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Calls the typed Equals directly, so comparing two records does not box either of them.
        /// </summary>
        public static bool operator ==(BlobRecord left, BlobRecord right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Folds the four field hashes with the multiplier -1521134295. In C#'s default unchecked
        /// context, overflow wraps instead of throwing. For example, with RecordId 0 the long hash
        /// is 0, so the first product is 0 and only the arrays and the Guid shape the result. A
        /// null array hashes to 0. A non-null array hashes by reference, which keeps this in step
        /// with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ((EqualityComparer<long>.Default.GetHashCode(RecordId) * -1521134295
                + EqualityComparer<byte[]>.Default.GetHashCode(Checksum)) * -1521134295
                + EqualityComparer<byte[]>.Default.GetHashCode(Content)) * -1521134295
                + EqualityComparer<Guid>.Default.GetHashCode(OwnerId);
        }

        /// <summary>
        /// Only a boxed BlobRecord can match; null or any other type gives false before the cast
        /// runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is BlobRecord && Equals((BlobRecord)obj);
        }

        /// <summary>
        /// Compares the id and owner by value but both arrays by reference, since
        /// EqualityComparer&lt;byte[]&gt;.Default uses the array's own equality. Two records built
        /// from separate arrays with identical bytes are therefore unequal, while two records whose
        /// arrays are both null match.
        /// </summary>
        public bool Equals(BlobRecord other)
        {
            return EqualityComparer<long>.Default.Equals(RecordId, other.RecordId)
                && EqualityComparer<byte[]>.Default.Equals(Checksum, other.Checksum)
                && EqualityComparer<byte[]>.Default.Equals(Content, other.Content)
                && EqualityComparer<Guid>.Default.Equals(OwnerId, other.OwnerId);
        }

        /// <summary>
        /// Allows var (id, checksum, content, owner) = record; the values come through the getters,
        /// and the arrays are handed out by reference.
        /// </summary>
        public void Deconstruct(out long recordId, out byte[] checksum, out byte[] content, out Guid ownerId)
        {
            recordId = GetRecordId();
            checksum = GetChecksum();
            content = GetContent();
            ownerId = GetOwnerId();
        }
    }

    /// <summary>
    /// Gives the content table's definition members local names. Which SQL column a field stands
    /// for is fixed by the member it copies, not by the field's name: SizeColumn holds
    /// ContentTableDefinitions.TimestampColumn and PathColumn holds its CategoryColumn.
    /// </summary>
    private static class ContentTableSchema
    {
        /// <summary>
        /// Table must stay first: static initialisers run in text order, and the next line calls
        /// GetTable(). If Table were moved below it, that call would return null and the type's
        /// initialisation would fail.
        /// </summary>
        private static readonly SqliteTableDef Table = ContentTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> KeyColumn = ContentTableDefinitions.IdentifierColumn;
        /// <summary>
        /// TimestampColumn and ExpiresColumn below likewise copy DurationColumn and EndTimeColumn.
        /// </summary>
        private static readonly SqliteTableColumnDef<long> SizeColumn = ContentTableDefinitions.TimestampColumn;
        private static readonly SqliteTableColumnDef<string> PathColumn = ContentTableDefinitions.CategoryColumn;
        private static readonly SqliteTableColumnDef<byte[]> DataColumn = ContentTableDefinitions.PayloadColumn;
        private static readonly SqliteTableColumnDef<long> TimestampColumn = ContentTableDefinitions.DurationColumn;
        /// <summary>
        /// The only column in this class typed long?, so reads and writes through it can carry
        /// null.
        /// </summary>
        private static readonly SqliteTableColumnDef<long?> ExpiresColumn = ContentTableDefinitions.EndTimeColumn;
        private static readonly SqliteTableIndexDef PrimaryIndex = ContentTableDefinitions.PrimaryIndex;
        private static readonly SqliteTableIndexDef PathIndex = ContentTableDefinitions.EndIndex;

        public static SqliteTableDef GetTable()
        {
            return Table;
        }

        public static SqliteTableColumnDef<long> GetIdColumn()
        {
            return IdColumn;
        }

        public static SqliteTableColumnDef<string> GetKeyColumn()
        {
            return KeyColumn;
        }

        public static SqliteTableColumnDef<long> GetSizeColumn()
        {
            return SizeColumn;
        }

        public static SqliteTableColumnDef<string> GetPathColumn()
        {
            return PathColumn;
        }

        public static SqliteTableColumnDef<byte[]> GetDataColumn()
        {
            return DataColumn;
        }

        public static SqliteTableColumnDef<long> GetTimestampColumn()
        {
            return TimestampColumn;
        }

        public static SqliteTableColumnDef<long?> GetExpiresColumn()
        {
            return ExpiresColumn;
        }

        public static SqliteTableIndexDef GetPrimaryIndex()
        {
            return PrimaryIndex;
        }

        public static SqliteTableIndexDef GetPathIndex()
        {
            return PathIndex;
        }

        /// <summary>
        /// Same inserter and updater pattern as RecordTableAccessor, bound to the content table.
        /// </summary>
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// Same aliasing pattern for the archive table: TitleColumn is
    /// ArchiveTableDefinitions.KeyColumn, UrlColumn is its TitleColumn and HashColumn is its
    /// CategoryColumn. Code built through these getters therefore works on the definition's
    /// columns.
    /// </summary>
    private static class ArchiveTableSchema
    {
        private static readonly SqliteTableDef Table = ArchiveTableDefinitions.Table;
        /// <summary>
        /// Depends on Table being assigned on the line above, for the same text-order reason as in
        /// ContentTableSchema.
        /// </summary>
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> TitleColumn = ArchiveTableDefinitions.KeyColumn;
        private static readonly SqliteTableColumnDef<string> UrlColumn = ArchiveTableDefinitions.TitleColumn;
        private static readonly SqliteTableColumnDef<string> HashColumn = ArchiveTableDefinitions.CategoryColumn;
        private static readonly SqliteTableColumnDef<byte[]> BodyColumn = ArchiveTableDefinitions.DataColumn;
        private static readonly SqliteTableColumnDef<long> CreatedColumn = ArchiveTableDefinitions.VersionColumn;
        /// <summary>
        /// The three indexes are only exposed here; whatever creates them lives with the definition
        /// class, not in this accessor.
        /// </summary>
        private static readonly SqliteTableIndexDef HashIndex = ArchiveTableDefinitions.KeyIndex;
        private static readonly SqliteTableIndexDef CreatedIndex = ArchiveTableDefinitions.CategoryIndex;
        private static readonly SqliteTableIndexDef UrlIndex = ArchiveTableDefinitions.CompositeIndex;

        public static SqliteTableDef GetTable()
        {
            return Table;
        }

        public static SqliteTableColumnDef<long> GetIdColumn()
        {
            return IdColumn;
        }

        public static SqliteTableColumnDef<string> GetTitleColumn()
        {
            return TitleColumn;
        }

        public static SqliteTableColumnDef<string> GetUrlColumn()
        {
            return UrlColumn;
        }

        public static SqliteTableColumnDef<string> GetHashColumn()
        {
            return HashColumn;
        }

        public static SqliteTableColumnDef<byte[]> GetBodyColumn()
        {
            return BodyColumn;
        }

        public static SqliteTableColumnDef<long> GetCreatedColumn()
        {
            return CreatedColumn;
        }

        public static SqliteTableIndexDef GetHashIndex()
        {
            return HashIndex;
        }

        public static SqliteTableIndexDef GetCreatedIndex()
        {
            return CreatedIndex;
        }

        public static SqliteTableIndexDef GetUrlIndex()
        {
            return UrlIndex;
        }

        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// EditorBrowsable(Never) only hides the class from IDE completion lists and has no effect at
    /// run time.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class ItemTableSchema
    {
        /// <summary>
        /// Readonly and assigned once in the static constructor below, which the runtime runs
        /// before the first access to any of these fields.
        /// </summary>
        internal static readonly SqliteTableColumnDef<long> IdColumn;
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> SizeColumn;
        internal static readonly SqliteTableColumnDef<long?> ParentIdColumn;
        internal static readonly SqliteTableColumnDef<long> OrderColumn;
        internal static readonly SqliteTableColumnDef<long> FlagsColumn;
        internal static readonly SqliteTableColumnDef<string> TypeColumn;
        internal static readonly SqliteTableColumnDef<string> ValueColumn;
        internal static readonly SqliteTableDef Table;

        /// <summary>
        /// Long-typed columns all share one type string and string-typed columns share another. The
        /// third argument is true only for ParentIdColumn and ValueColumn, and ParentIdColumn is
        /// also the only long? column.
        /// </summary>
        static ItemTableSchema()
        {
            // Only IdColumn passes a fourth argument, the IDColumn of MessageTableSchema.Table.
            // Reading it here runs MessageTableSchema's static initialisation first, so that table
            // must already be fully built at this point.
            IdColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640328), StringTable.GetPropertyName(-1584589950), false, MessageTableSchema.Table.IDColumn);
            NameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584590362), StringTable.GetPropertyName(-1584590073), false, null);
            SizeColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), false, null);
            ParentIdColumn = new SqliteTableColumnDef<long?>(StringTable.GetPropertyName(-1584587550), StringTable.GetPropertyName(-1584589950), true, null);
            OrderColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584590345), StringTable.GetPropertyName(-1584589950), false, null);
            FlagsColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584590394), StringTable.GetPropertyName(-1584589950), false, null);
            TypeColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588458), StringTable.GetPropertyName(-1584590073), false, null);
            ValueColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588537), StringTable.GetPropertyName(-1584590073), true, null);
            // The table is assembled in a local and stored in Table only after all eight columns
            // have been added, in the same order as the fields are declared.
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584590937), StringTable.GetPropertyName(-1584592523));
            table.Add(IdColumn);
            table.Add(NameColumn);
            table.Add(SizeColumn);
            table.Add(ParentIdColumn);
            table.Add(OrderColumn);
            table.Add(FlagsColumn);
            table.Add(TypeColumn);
            table.Add(ValueColumn);
            Table = table;
        }
    }

    private sealed class CreateAllTablesOperation : DatabaseOperation
    {
        /// <summary>
        /// The name comes from the string table, like every other name in this file.
        /// </summary>
        public override string OperationName => StringTable.GetPropertyName(-1584638599);

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task. If
        /// any CreateTableIfNotExists call throws, the tables after it are not created and the
        /// exception travels through that task.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> notifier)
        {
            // Creates history, configuration, archive and block-index tables in that order on one
            // connection, and returns true only if none of the calls throws.
            HistoryTableSchema.GetTable().CreateTableIfNotExists(connection);
            ConfigurationTableSchema.GetTable().CreateTableIfNotExists(connection);
            ArchiveTableSchema.GetTable().CreateTableIfNotExists(connection);
            BlockIndexSchema.GetTable().CreateTableIfNotExists(connection);
            return true;
        }
    }

    /// <summary>
    /// Wraps EventTableDefinitions: StartColumn is its IdColumn, EndColumn is its TargetIdColumn,
    /// LabelColumn is its NameColumn and LookupIndex is its PrimaryIndex.
    /// </summary>
    private static class ConfigTableSchema
    {
        /// <summary>
        /// Must come before IdColumn, which reads it through GetTable() during static
        /// initialisation.
        /// </summary>
        private static readonly SqliteTableDef Table = EventTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<long> StartColumn = EventTableDefinitions.IdColumn;
        private static readonly SqliteTableColumnDef<long> EndColumn = EventTableDefinitions.TargetIdColumn;
        private static readonly SqliteTableColumnDef<string> LabelColumn = EventTableDefinitions.NameColumn;
        private static readonly SqliteTableColumnDef<long> CountColumn = EventTableDefinitions.CountColumn;
        private static readonly SqliteTableIndexDef LookupIndex = EventTableDefinitions.PrimaryIndex;

        public static SqliteTableDef GetTable()
        {
            return Table;
        }

        public static SqliteTableColumnDef<long> GetIdColumn()
        {
            return IdColumn;
        }

        public static SqliteTableColumnDef<long> GetStartColumn()
        {
            return StartColumn;
        }

        public static SqliteTableColumnDef<long> GetEndColumn()
        {
            return EndColumn;
        }

        public static SqliteTableColumnDef<string> GetLabelColumn()
        {
            return LabelColumn;
        }

        public static SqliteTableColumnDef<long> GetCountColumn()
        {
            return CountColumn;
        }

        public static SqliteTableIndexDef GetLookupIndex()
        {
            return LookupIndex;
        }

        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// Base for objects that produce a name from an ExpressionContext. The context is passed by
    /// ref, so any change an implementation makes to it is seen by the caller.
    /// </summary>
    private abstract class RecordDescriber
    {
        public abstract string ResolveName(ref ExpressionContext context);
    }

    /// <summary>
    /// NameColumn comes from RuleTableDefinitions.KeyColumn and PriorityColumn from its
    /// CountColumn; EnabledColumn is the only bool column in this file.
    /// </summary>
    private static class RuleTableSchema
    {
        /// <summary>
        /// Must stay first for the same text-order reason as the other accessor classes.
        /// </summary>
        private static readonly SqliteTableDef Table = RuleTableDefinitions.Table;
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> NameColumn = RuleTableDefinitions.KeyColumn;
        private static readonly SqliteTableColumnDef<bool> EnabledColumn = RuleTableDefinitions.EnabledColumn;
        private static readonly SqliteTableColumnDef<long> PriorityColumn = RuleTableDefinitions.CountColumn;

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

        public static SqliteTableColumnDef<long> GetPriorityColumn()
        {
            return PriorityColumn;
        }

        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// A three-column table built directly here. No column passes true as the third argument or
    /// links to another table, unlike parts of ItemTableSchema.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class KeyValueTableSchema
    {
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<string> ValueColumn;
        internal static readonly SqliteTableColumnDef<long> VersionColumn;
        internal static readonly SqliteTableDef Table;

        static KeyValueTableSchema()
        {
            // Uses the same string-table id for its name as ItemTableSchema.TypeColumn, and the
            // table's second argument matches the one used by the item and tag tables.
            KeyColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588458), StringTable.GetPropertyName(-1584590073), false, null);
            ValueColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588621), StringTable.GetPropertyName(-1584590073), false, null);
            VersionColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588669), StringTable.GetPropertyName(-1584589950), false, null);
            // Stored in Table only after the key, value and version columns are added.
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584592359), StringTable.GetPropertyName(-1584592523));
            table.Add(KeyColumn);
            table.Add(ValueColumn);
            table.Add(VersionColumn);
            Table = table;
        }
    }

    private sealed class CreateCacheTableOperation : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584641640);

        /// <summary>
        /// A single-table version of the creation step above: synchronous despite async, and true
        /// whenever creating the cache table does not throw.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> notifier)
        {
            CacheTableSchema.GetTable().CreateTableIfNotExists(connection);
            return true;
        }
    }

    private sealed class AddMissingColumnOperation2 : DatabaseOperation
    {
        public override string OperationName => StringTable.GetPropertyName(-1584638986);

        /// <summary>
        /// Makes the column addition repeatable: a second run finds the column and leaves the table
        /// alone, still returning true.
        /// </summary>
        public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> notifier)
        {
            // Lists the table's current columns and compares each tuple's first item with the
            // count column's name using plain string equality. For example, a table listing only
            // an id and a name column finds no match and goes on to the add.
            if (!SchemaAccessor.GetTable().GetColumns(connection).Any(column => column.Item1 == SchemaAccessor.GetCountColumn().ColumnName))
            {
                // Runs only when no match was found, passing 0L along with the column definition.
                SchemaAccessor.GetTable().AlterTableAddTableColumn(connection, SchemaAccessor.GetCountColumn(), 0L);
            }
            return true;
        }
    }

    /// <summary>
    /// Aliases members of KeyValueTableSchema2: TargetColumn is its nameColumn, OrderColumn is its
    /// createdAtColumn and OrderIndex is its uniqueIndex.
    /// </summary>
    private static class LinkTableSchema
    {
        /// <summary>
        /// Must stay above IdColumn, which reads it through GetTable() during static
        /// initialisation.
        /// </summary>
        private static readonly SqliteTableDef Table = KeyValueTableSchema2.table;
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
        private static readonly SqliteTableColumnDef<string> TargetColumn = KeyValueTableSchema2.nameColumn;
        private static readonly SqliteTableColumnDef<long> OrderColumn = KeyValueTableSchema2.createdAtColumn;
        private static readonly SqliteTableIndexDef OrderIndex = KeyValueTableSchema2.uniqueIndex;

        public static SqliteTableDef GetTable()
        {
            return Table;
        }

        public static SqliteTableColumnDef<long> GetIdColumn()
        {
            return IdColumn;
        }

        public static SqliteTableColumnDef<string> GetTargetColumn()
        {
            return TargetColumn;
        }

        public static SqliteTableColumnDef<long> GetOrderColumn()
        {
            return OrderColumn;
        }

        public static SqliteTableIndexDef GetOrderIndex()
        {
            return OrderIndex;
        }

        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
        {
            return GetTable().GetInserter(connection);
        }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
        {
            return GetTable().GetUpdater(connection);
        }
    }

    /// <summary>
    /// Two columns, an id and a label, both passing false as the third argument. Unlike
    /// ItemTableSchema.IdColumn, this id links to no other table.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private static class TagTableSchema
    {
        internal static readonly SqliteTableColumnDef<long> IdColumn;
        internal static readonly SqliteTableColumnDef<string> LabelColumn;
        internal static readonly SqliteTableDef Table;

        static TagTableSchema()
        {
            IdColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588175), StringTable.GetPropertyName(-1584589950), false, null);
            LabelColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588193), StringTable.GetPropertyName(-1584590073), false, null);
            // The table is assembled in a local and stored in Table only after both columns have
            // been added.
            SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591699), StringTable.GetPropertyName(-1584592523));
            table.Add(IdColumn);
            table.Add(LabelColumn);
            Table = table;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private static partial class MessageTableSchema
    {
        /// <summary>
        /// Readonly and declared without initialisers in this part of the class.
        /// </summary>
        internal static readonly SqliteTableColumnDef<string> SubjectColumn;
        internal static readonly SqliteTableColumnDef<long> SenderColumn;
        internal static readonly SqliteTableColumnDef<string> BodyColumn;
        internal static readonly SqliteTableColumnDef<string> StatusColumn;
        internal static readonly SqliteTableColumnDef<long> CreatedColumn;
        internal static readonly SqliteTableColumnDef<long?> ReadAtColumn;
        internal static readonly SqliteTableColumnDef<long?> DeletedAtColumn;
        /// <summary>
        /// ItemTableSchema's static constructor reads Table.IDColumn from here, so Table must
        /// already be assigned when the item schema is first used.
        /// </summary>
        internal static readonly SqliteTableDef Table;
    }
}
