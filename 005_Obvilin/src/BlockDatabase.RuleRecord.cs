using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : LocalDatabase
{
    /// <summary>
    /// Supplies the block table's definition and its ID, name, size and updated columns to the rest
    /// of the class, plus inserters and updaters bound to a caller's connection.
    /// </summary>
    private static class TableDefinitions
    {
        private static readonly SqliteTableDef Table = BlockDatabase.TableSchema.Table;

        /// <summary>
        /// GetTable() reads the Table field, and static initializers run in the order they are
        /// written, so Table must stay declared above this line or this initializer would read null
        /// and fail.
        /// </summary>
        private static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;

        private static readonly SqliteTableColumnDef<string> NameColumn = BlockDatabase.TableSchema.NameColumn;

        private static readonly SqliteTableColumnDef<long> SizeColumn = BlockDatabase.TableSchema.SizeColumn;

        private static readonly SqliteTableColumnDef<long> UpdatedColumn = BlockDatabase.TableSchema.UpdatedColumn;

        public static SqliteTableDef GetTable() { return Table; }

        public static SqliteTableColumnDef<long> GetIdColumn() { return IdColumn; }

        public static SqliteTableColumnDef<string> GetNameColumn() { return NameColumn; }

        public static SqliteTableColumnDef<long> GetSizeColumn() { return SizeColumn; }

        public static SqliteTableColumnDef<long> GetUpdatedColumn() { return UpdatedColumn; }

        /// <summary>
        /// Each call asks the table definition for an inserter tied to the given connection, so the
        /// inserter works only with that connection.
        /// </summary>
        public static SqliteTableDef.IInserter CreateInserter(SqliteConnection a) { return GetTable().GetInserter(a); }

        public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection a) { return GetTable().GetUpdater(a); }
    }

    /// <summary>
    /// Used as a predicate object: set Reference first, then call Matches on each RuleGroupValues
    /// to find the ones whose reference agrees, with the comparison done by IsSameReference.
    /// </summary>
    private sealed class ReferenceMatcher
    {
        public Guid Reference;

        public ReferenceMatcher() { }

        internal bool Matches(BlockDatabase.RuleGroupValues a) { return BlockDatabase.IsSameReference(a.reference, Reference); }
    }

    /// <summary>
    /// A value type whose equality, hash and text form all cover the same four fields: reference,
    /// version, timestamp and label.
    /// </summary>
    public struct RuleRecord : IEquatable<BlockDatabase.RuleRecord>
    {
        private Guid Reference;

        private long Version;

        private long Timestamp;

        private string Label;

        public RuleRecord(Guid reference, long version, long timestamp, string label)
        {
            this.Reference = reference;
            this.Version = version;
            this.Timestamp = timestamp;
            this.Label = label;
        }

        public Guid GetReference() { return Reference; }

        public void SetReference(Guid reference) { Reference = reference; }

        public long GetVersion() { return Version; }

        public void SetVersion(long version) { this.Version = version; }

        public long GetTimestamp() { return Timestamp; }

        public void SetTimestamp(long timestamp) { this.Timestamp = timestamp; }

        public string GetLabel() { return Label; }

        public void SetLabel(string label) { Label = label; }

        /// <summary>
        /// Writes two string-table prefixes, then the fields, then a space and a closing brace.
        /// AppendFields always returns true, so the space before the brace is always written.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(StringTable.GetPropertyName(-1584641526));
            sb.Append(StringTable.GetPropertyName(-1584578740));
            if (AppendFields(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Appends a string-table caption before each value, in the order reference, version,
        /// timestamp, label. A null label adds no text.
        /// </summary>
        private bool AppendFields(StringBuilder builder)
        {
            builder.Append(StringTable.GetPropertyName(-1584640515));
            builder.Append(GetReference());
            builder.Append(StringTable.GetPropertyName(-1584654829));
            builder.Append(GetVersion());
            builder.Append(StringTable.GetPropertyName(-1584640576));
            builder.Append(GetTimestamp());
            builder.Append(StringTable.GetPropertyName(-1584640579));
            builder.Append(GetLabel());
            return true;
        }

        /// <summary>
        /// Defined as the negation of ==, which calls Equals, so ==, != and Equals always agree.
        /// </summary>
        public static bool operator !=(BlockDatabase.RuleRecord left, BlockDatabase.RuleRecord right) { return !(left == right); }

        public static bool operator ==(BlockDatabase.RuleRecord left, BlockDatabase.RuleRecord right) { return left.Equals(right); }

        /// <summary>
        /// Folds the four field hashes in field order: each running value is multiplied by
        /// -1521134295 and the next hash is added. Changing the order changes the result. A null
        /// label contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (((EqualityComparer<Guid>.Default.GetHashCode(Reference) * -1521134295) +
                  EqualityComparer<long>.Default.GetHashCode(Version)) * -1521134295 +
                 EqualityComparer<long>.Default.GetHashCode(Timestamp)) * -1521134295 +
                EqualityComparer<string>.Default.GetHashCode(Label);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a RuleRecord. Otherwise it unboxes
        /// the object and compares field by field.
        /// </summary>
        public override bool Equals(object obj) { return obj is RuleRecord && Equals((RuleRecord)obj); }

        /// <summary>
        /// Compares the fields in order and stops at the first difference. Labels use ordinal
        /// string equality, so two null labels are equal.
        /// </summary>
        public bool Equals(BlockDatabase.RuleRecord other)
        {
            return EqualityComparer<Guid>.Default.Equals(Reference, other.Reference) &&
                   EqualityComparer<long>.Default.Equals(Version, other.Version) &&
                   EqualityComparer<long>.Default.Equals(Timestamp, other.Timestamp) &&
                   EqualityComparer<string>.Default.Equals(Label, other.Label);
        }

        /// <summary>
        /// Lets callers write var (reference, version, timestamp, label) = record; the values come
        /// from the getters in the same order as the constructor's parameters.
        /// </summary>
        public void Deconstruct(out Guid reference, out long version, out long timestamp, out string label)
        {
            reference = GetReference();
            version = GetVersion();
            timestamp = GetTimestamp();
            label = GetLabel();
        }
    }

    public sealed partial class SnapshotRecord : IEquatable<BlockDatabase.SnapshotRecord>
    {
        /// <summary>
        /// Hands out five values in parameter order. All but Tag come through their getters.
        /// </summary>
        public void Snapshot(out string identifier, out DateTime createdAt, out DateTime? expiresAt, out DateTime updatedAt, out string tag)
        {
            identifier = GetIdentifier();
            createdAt = GetCreatedAt();
            expiresAt = GetExpiresAt();
            updatedAt = GetUpdatedAt();
            tag = Tag;
        }
    }

    /// <summary>
    /// Schema upgrade step that adds the configuration table's enabled column when an existing
    /// database lacks it.
    /// </summary>
    private sealed class ColumnUpgradeOperation : DatabaseOperation
    {
        public override string OperationName { get { return StringTable.GetPropertyName(-1584638543); } }

        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            // Each column tuple's Item1 is matched against a column name, so the check is by name
            // only.
            var columns = ConfigurationTableSchema.GetTable().GetColumns(connection);
            // Adding the column only when no column has that name lets this step run again on an
            // already upgraded database without trying to add it twice. The column is added with
            // 0L as the extra argument.
            if (!columns.Any(a => a.Item1 == ConfigurationTableSchema.GetEnabledColumn().ColumnName)) ConfigurationTableSchema.GetTable().AlterTableAddTableColumn(connection, ConfigurationTableSchema.GetEnabledColumn(), 0L);
            // Reports success both when the column was added and when it was already there.
            return true;
        }
    }
}
