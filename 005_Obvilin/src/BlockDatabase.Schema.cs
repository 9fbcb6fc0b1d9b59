using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

// The table definitions that the accessor classes of BlockDatabase read their columns from. Where
// a query reads rows into one of the *Values types, the column names are those of its properties.
internal sealed partial class BlockDatabase : LocalDatabase
{
    private const string Text = "TEXT";
    private const string Integer = "INTEGER";
    private const string Blob = "BLOB";

    /// <summary>
    /// Observations: address, time, outcome, account name, the country of the address and the
    /// kind of observation.
    /// </summary>
    private static class SampleTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<bool> EnabledColumn;
        internal static readonly SqliteTableColumnDef<string> DescriptionColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static readonly SqliteTableColumnDef<long> TimestampColumn;
        internal static readonly SqliteTableColumnDef<string> ValueColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef SecondaryIndex;
        internal static SqliteTableIndexDef TertiaryIndex;
        internal static SqliteTableIndexDef CompositeIndex;
        internal static readonly SqliteTableDef Table;

        static SampleTableDefinitions()
        {
            NameColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            EnabledColumn = new SqliteTableColumnDef<bool>("success", Integer, false);
            DescriptionColumn = new SqliteTableColumnDef<string>("username", Text, true);
            CountColumn = new SqliteTableColumnDef<long>("timestamp", Integer, false);
            TimestampColumn = new SqliteTableColumnDef<long>("observationTypeID", Integer, false);
            ValueColumn = new SqliteTableColumnDef<string>("countryCode", Text, true);
            var table = new SqliteTableDef("Observation", "id");
            table.Add(NameColumn);
            table.Add(EnabledColumn);
            table.Add(DescriptionColumn);
            table.Add(CountColumn);
            table.Add(TimestampColumn);
            table.Add(ValueColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(NameColumn, true));
                SecondaryIndex = _.AddIndex(false, index => index.AddColumn(CountColumn, true));
                TertiaryIndex = _.AddIndex(false, index => index.AddColumn(TimestampColumn, true));
                CompositeIndex = _.AddIndex(false, index =>
                {
                    index.AddColumn(NameColumn, true);
                    index.AddColumn(CountColumn, true);
                });
            });
        }
    }

    /// <summary>
    /// Global block list entries as downloaded.
    /// </summary>
    private static class BlockTableDefs
    {
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<string> ValueColumn;
        internal static readonly SqliteTableColumnDef<long> CreatedColumn;
        internal static readonly SqliteTableColumnDef<long> UpdatedColumn;
        internal static readonly SqliteTableColumnDef<long> ExpiresColumn;
        internal static readonly SqliteTableColumnDef<long> SizeColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<string> PathColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static readonly SqliteTableColumnDef<bool> FlagColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef SecondaryIndex;
        internal static readonly SqliteTableDef Table;

        static BlockTableDefs()
        {
            KeyColumn = new SqliteTableColumnDef<string>("entryID", Text, false);
            ValueColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            CreatedColumn = new SqliteTableColumnDef<long>("numberOfCustomers", Integer, false);
            UpdatedColumn = new SqliteTableColumnDef<long>("numberOfServers", Integer, false);
            ExpiresColumn = new SqliteTableColumnDef<long>("numberOfBlocks", Integer, false);
            SizeColumn = new SqliteTableColumnDef<long>("score", Integer, false);
            HashColumn = new SqliteTableColumnDef<string>("dnsHostname", Text, true);
            PathColumn = new SqliteTableColumnDef<string>("countryCode", Text, true);
            CountColumn = new SqliteTableColumnDef<long>("timestamp", Integer, false);
            FlagColumn = new SqliteTableColumnDef<bool>("active", Integer, false);
            var table = new SqliteTableDef("GlobalBlockListEntry", "id");
            table.Add(KeyColumn);
            table.Add(ValueColumn);
            table.Add(CreatedColumn);
            table.Add(UpdatedColumn);
            table.Add(ExpiresColumn);
            table.Add(SizeColumn);
            table.Add(HashColumn);
            table.Add(PathColumn);
            table.Add(CountColumn);
            table.Add(FlagColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(true, index => index.AddColumn(KeyColumn, true));
                SecondaryIndex = _.AddIndex(true, index => index.AddColumn(ValueColumn, true));
            });
        }
    }

    /// <summary>
    /// Recent blocks as reported to the backend: address, kind, hostname, start, end, time of
    /// expiry, checksum, details and revision.
    /// </summary>
    private static class BlockIndexTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<string> KindColumn;
        internal static readonly SqliteTableColumnDef<string> PathColumn;
        internal static readonly SqliteTableColumnDef<long> StartColumn;
        internal static readonly SqliteTableColumnDef<long> EndColumn;
        internal static readonly SqliteTableColumnDef<long?> ExpiredColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<string> ContentColumn;
        internal static readonly SqliteTableColumnDef<long> RevisionColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef LookupIndex;
        internal static SqliteTableIndexDef ExpiryIndex;
        internal static readonly SqliteTableDef Table;

        static BlockIndexTableDefinitions()
        {
            NameColumn = new SqliteTableColumnDef<string>("name", Text, false);
            KindColumn = new SqliteTableColumnDef<string>("kind", Text, false);
            PathColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            StartColumn = new SqliteTableColumnDef<long>("startTimestamp", Integer, false);
            EndColumn = new SqliteTableColumnDef<long>("endTimestamp", Integer, false);
            ExpiredColumn = new SqliteTableColumnDef<long?>("expiredTimestamp", Integer, true);
            HashColumn = new SqliteTableColumnDef<string>("checksum", Text, true);
            ContentColumn = new SqliteTableColumnDef<string>("details", Text, true);
            RevisionColumn = new SqliteTableColumnDef<long>("revision", Integer, false);
            var table = new SqliteTableDef("ReportedBlock", "id");
            table.Add(NameColumn);
            table.Add(KindColumn);
            table.Add(PathColumn);
            table.Add(StartColumn);
            table.Add(EndColumn);
            table.Add(ExpiredColumn);
            table.Add(HashColumn);
            table.Add(ContentColumn);
            table.Add(RevisionColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(NameColumn, true));
                LookupIndex = _.AddIndex(false, index => index.AddColumn(PathColumn, true));
                ExpiryIndex = _.AddIndex(false, index => index.AddColumn(ExpiredColumn, true));
            });
        }
    }

    /// <summary>
    /// Effective blocks: the range, until when it is blocked, when the block was generated, the
    /// recommended blocks behind it, its conditions and when it expired.
    /// </summary>
    private static class ContentTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> IdentifierColumn;
        internal static readonly SqliteTableColumnDef<long> TimestampColumn;
        internal static readonly SqliteTableColumnDef<string> CategoryColumn;
        internal static readonly SqliteTableColumnDef<byte[]> PayloadColumn;
        internal static readonly SqliteTableColumnDef<long> DurationColumn;
        internal static readonly SqliteTableColumnDef<long?> EndTimeColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef EndIndex;
        internal static readonly SqliteTableDef Table;

        static ContentTableDefinitions()
        {
            IdentifierColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            TimestampColumn = new SqliteTableColumnDef<long>("blockEndTimestamp", Integer, false);
            CategoryColumn = new SqliteTableColumnDef<string>("recommendedBlockIDs", Text, false);
            PayloadColumn = new SqliteTableColumnDef<byte[]>("blockConditions", Blob, true);
            DurationColumn = new SqliteTableColumnDef<long>("generatedTimestamp", Integer, false);
            EndTimeColumn = new SqliteTableColumnDef<long?>("expiredTimestamp", Integer, true);
            var table = new SqliteTableDef("EffectiveBlock", "id");
            table.Add(IdentifierColumn);
            table.Add(TimestampColumn);
            table.Add(CategoryColumn);
            table.Add(PayloadColumn);
            table.Add(DurationColumn);
            table.Add(EndTimeColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(IdentifierColumn, true));
                EndIndex = _.AddIndex(false, index => index.AddColumn(EndTimeColumn, true));
            });
        }
    }

    /// <summary>
    /// Continuous blocks: a range kept blocked across consecutive combined blocks.
    /// </summary>
    private static class ContinuousBlockTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> CreatedColumn;
        internal static readonly SqliteTableColumnDef<string> TextColumn;
        internal static readonly SqliteTableColumnDef<long> LengthColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<long> SizeColumn;
        internal static readonly SqliteTableColumnDef<long?> ParentIdColumn;
        internal static readonly SqliteTableColumnDef<string> PathColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef SecondaryIndex;
        internal static readonly SqliteTableDef Table;

        static ContinuousBlockTableDefinitions()
        {
            NameColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            CreatedColumn = new SqliteTableColumnDef<long>("blockEndTimestamp", Integer, false);
            TextColumn = new SqliteTableColumnDef<string>("recommendedBlockIDs", Text, false);
            LengthColumn = new SqliteTableColumnDef<long>("combinedCulledBlockID", Integer, false);
            HashColumn = new SqliteTableColumnDef<string>("previousCombinedCulledBlockIDs", Text, false);
            SizeColumn = new SqliteTableColumnDef<long>("firstGeneratedTimestamp", Integer, false);
            ParentIdColumn = new SqliteTableColumnDef<long?>("endedTimestamp", Integer, true);
            PathColumn = new SqliteTableColumnDef<string>("endReason", Text, true);
            var table = new SqliteTableDef("ContinuousBlock", "id");
            table.Add(NameColumn);
            table.Add(CreatedColumn);
            table.Add(TextColumn);
            table.Add(LengthColumn);
            table.Add(HashColumn);
            table.Add(SizeColumn);
            table.Add(ParentIdColumn);
            table.Add(PathColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(NameColumn, true));
                SecondaryIndex = _.AddIndex(false, index => index.AddColumn(ParentIdColumn, true));
            });
        }
    }

    /// <summary>
    /// Pending pipeline records: the operation id they belong to, when, height, hash, value and a
    /// flag.
    /// </summary>
    private static class RecordTableColumns
    {
        internal static readonly SqliteTableColumnDef<long> BlockNumberColumn;
        internal static readonly SqliteTableColumnDef<long> TimestampColumn;
        internal static readonly SqliteTableColumnDef<long> HeightColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<long> ValueColumn;
        internal static readonly SqliteTableColumnDef<bool> FlagColumn;
        internal static SqliteTableIndexDef Index;
        internal static readonly SqliteTableDef Table;

        static RecordTableColumns()
        {
            BlockNumberColumn = new SqliteTableColumnDef<long>("observationID", Integer, false);
            TimestampColumn = new SqliteTableColumnDef<long>("timestamp", Integer, false);
            HeightColumn = new SqliteTableColumnDef<long>("ruleID", Integer, false);
            HashColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            ValueColumn = new SqliteTableColumnDef<long>("value", Integer, false);
            FlagColumn = new SqliteTableColumnDef<bool>("matched", Integer, false);
            var table = new SqliteTableDef("ObservationMatch", "id");
            table.Add(BlockNumberColumn);
            table.Add(TimestampColumn);
            table.Add(HeightColumn);
            table.Add(HashColumn);
            table.Add(ValueColumn);
            table.Add(FlagColumn);
            Table = table.Configure(_ =>
            {
                Index = _.AddIndex(false, index => index.AddColumn(BlockNumberColumn, true));
            });
        }
    }

    /// <summary>
    /// Addresses held for a rule group: the group, address, size, probe description and when.
    /// </summary>
    private static class CacheTableColumns
    {
        internal static readonly SqliteTableColumnDef<long> Sequence;
        internal static readonly SqliteTableColumnDef<string> Name;
        internal static readonly SqliteTableColumnDef<long> Size;
        internal static readonly SqliteTableColumnDef<string> Description;
        internal static readonly SqliteTableColumnDef<long> Offset;
        internal static SqliteTableIndexDef Index;
        internal static readonly SqliteTableDef Schema;

        static CacheTableColumns()
        {
            Sequence = new SqliteTableColumnDef<long>("ruleGroupID", Integer, false);
            Name = new SqliteTableColumnDef<string>("ip", Text, false);
            Size = new SqliteTableColumnDef<long>("size", Integer, false);
            Description = new SqliteTableColumnDef<string>("probes", Text, true);
            Offset = new SqliteTableColumnDef<long>("timestamp", Integer, false);
            var table = new SqliteTableDef("RuleGroupAddress", "id");
            table.Add(Sequence);
            table.Add(Name);
            table.Add(Size);
            table.Add(Description);
            table.Add(Offset);
            Schema = table.Configure(_ =>
            {
                Index = _.AddIndex(false, index => index.AddColumn(Sequence, true));
            });
        }
    }

    /// <summary>
    /// The list buckets of the paired account: bucket id and server, account, licence group, when
    /// created, its cursor, and when it was replaced.
    /// </summary>
    private static partial class MessageTableSchema
    {
        static MessageTableSchema()
        {
            SubjectColumn = new SqliteTableColumnDef<string>("bucketServer", Text, false);
            SenderColumn = new SqliteTableColumnDef<long>("listBucketID", Integer, false);
            BodyColumn = new SqliteTableColumnDef<string>("accountID", Text, false);
            StatusColumn = new SqliteTableColumnDef<string>("licenseGroupID", Text, false);
            CreatedColumn = new SqliteTableColumnDef<long>("created", Integer, false);
            ReadAtColumn = new SqliteTableColumnDef<long?>("ended", Integer, true);
            DeletedAtColumn = new SqliteTableColumnDef<long?>("bucketCursor", Integer, true);
            var table = new SqliteTableDef("AccountListBucket", "id");
            table.Add(SubjectColumn);
            table.Add(SenderColumn);
            table.Add(BodyColumn);
            table.Add(StatusColumn);
            table.Add(CreatedColumn);
            table.Add(ReadAtColumn);
            table.Add(DeletedAtColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Observation kinds, by detector name and display name.
    /// </summary>
    private static partial class KeyValueTableDefinitions
    {
        static KeyValueTableDefinitions()
        {
            KeyColumn = new SqliteTableColumnDef<string>("name", Text, false);
            ValueColumn = new SqliteTableColumnDef<string>("displayName", Text, true);
            var table = new SqliteTableDef("ObservationType", "id");
            table.Add(KeyColumn);
            table.Add(ValueColumn);
            Table = table;
        }
    }

    /// <summary>
    /// The fields of each observation kind: identifier and observation type.
    /// </summary>
    private static class ReferenceTables
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static readonly SqliteTableDef Table;

        static ReferenceTables()
        {
            NameColumn = new SqliteTableColumnDef<string>("identifier", Text, false);
            CountColumn = new SqliteTableColumnDef<long>("observationTypeID", Integer, false);
            var table = new SqliteTableDef("ObservationField", "id");
            table.Add(NameColumn);
            table.Add(CountColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Entries of the account IP lists, as synchronized from the backend.
    /// </summary>
    private static class ObservationTables
    {
        internal static readonly SqliteTableColumnDef<long> SequenceColumn;
        internal static readonly SqliteTableColumnDef<long> VersionColumn;
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<string> TextColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<long> CountColumn;
        internal static readonly SqliteTableColumnDef<string> LabelColumn;
        internal static readonly SqliteTableColumnDef<string> CodeColumn;
        internal static readonly SqliteTableColumnDef<bool> FlagColumn;
        internal static readonly SqliteTableColumnDef<string> DetailColumn;
        internal static readonly SqliteTableColumnDef<long> TotalColumn;
        internal static readonly SqliteTableColumnDef<long?> OptionalColumn;
        internal static readonly SqliteTableDef Table;

        static ObservationTables()
        {
            SequenceColumn = new SqliteTableColumnDef<long>("accountID", Integer, false);
            VersionColumn = new SqliteTableColumnDef<long>("ipListRecordID", Integer, false);
            KeyColumn = new SqliteTableColumnDef<string>("listID", Text, false);
            TextColumn = new SqliteTableColumnDef<string>("ipListEntryID", Text, false);
            HashColumn = new SqliteTableColumnDef<string>("ipRange", Text, false);
            CountColumn = new SqliteTableColumnDef<long>("created", Integer, false);
            LabelColumn = new SqliteTableColumnDef<string>("localNetworkID", Text, true);
            CodeColumn = new SqliteTableColumnDef<string>("country", Text, true);
            FlagColumn = new SqliteTableColumnDef<bool>("anyLocalNetwork", Integer, false);
            DetailColumn = new SqliteTableColumnDef<string>("description", Text, true);
            TotalColumn = new SqliteTableColumnDef<long>("modified", Integer, false);
            OptionalColumn = new SqliteTableColumnDef<long?>("entryListCursor", Integer, true);
            var table = new SqliteTableDef("AccountIPListEntry", "id");
            table.Add(SequenceColumn);
            table.Add(VersionColumn);
            table.Add(KeyColumn);
            table.Add(TextColumn);
            table.Add(HashColumn);
            table.Add(CountColumn);
            table.Add(LabelColumn);
            table.Add(CodeColumn);
            table.Add(FlagColumn);
            table.Add(DetailColumn);
            table.Add(TotalColumn);
            table.Add(OptionalColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Pardons: the address, when and why.
    /// </summary>
    private static class PardonTableDefinitions
    {
        internal static readonly SqliteTableColumnDef<string> IpColumn;
        internal static readonly SqliteTableColumnDef<long> PardonTimestampColumn;
        internal static readonly SqliteTableColumnDef<string> ReasonColumn;
        internal static readonly SqliteTableDef Table;

        static PardonTableDefinitions()
        {
            IpColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            PardonTimestampColumn = new SqliteTableColumnDef<long>("pardonTimestamp", Integer, false);
            ReasonColumn = new SqliteTableColumnDef<string>("reason", Text, false);
            var table = new SqliteTableDef("Pardon", "id");
            table.Add(IpColumn);
            table.Add(PardonTimestampColumn);
            table.Add(ReasonColumn);
            Table = table;
        }
    }
}

internal sealed partial class BlockDatabase : LocalDatabase
{
    /// <summary>
    /// Recommended blocks: the range, the country and language they were recommended for, when
    /// they were created and close, the checksum of their data, the hostname, and the block that
    /// replaced them.
    /// </summary>
    private static class ProfileTable
    {
        internal static readonly SqliteTableColumnDef<string> KeyColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> HeightColumn;
        internal static readonly SqliteTableColumnDef<byte[]> DataColumn;
        internal static readonly SqliteTableColumnDef<long> TimestampColumn;
        internal static readonly SqliteTableColumnDef<long?> ParentIdColumn;
        internal static readonly SqliteTableColumnDef<string> LabelColumn;
        internal static readonly SqliteTableColumnDef<long?> SizeColumn;
        internal static readonly SqliteTableColumnDef<long?> WeightColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef SecondaryIndex;
        internal static readonly SqliteTableDef Table;

        static ProfileTable()
        {
            KeyColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            HashColumn = new SqliteTableColumnDef<string>("countryCode", Text, true);
            NameColumn = new SqliteTableColumnDef<string>("languageCode", Text, true);
            HeightColumn = new SqliteTableColumnDef<long>("ClosedAt", Integer, false);
            DataColumn = new SqliteTableColumnDef<byte[]>("DataChecksum", Blob, true);
            TimestampColumn = new SqliteTableColumnDef<long>("CreatedAt", Integer, false);
            ParentIdColumn = new SqliteTableColumnDef<long?>("replacedTimestamp", Integer, true);
            LabelColumn = new SqliteTableColumnDef<string>("HostnameOrAddress", Text, true);
            SizeColumn = new SqliteTableColumnDef<long?>("ruleID", Integer, true);
            WeightColumn = new SqliteTableColumnDef<long?>("ruleGroupID", Integer, true);
            var table = new SqliteTableDef("RecommendedBlock", "id");
            table.Add(KeyColumn);
            table.Add(HashColumn);
            table.Add(NameColumn);
            table.Add(HeightColumn);
            table.Add(DataColumn);
            table.Add(TimestampColumn);
            table.Add(ParentIdColumn);
            table.Add(LabelColumn);
            table.Add(SizeColumn);
            table.Add(WeightColumn);
            // The recommendation itself, as the block state writes it.
            table.Add(new SqliteTableColumnDef<string>("source", Text, true));
            table.Add(new SqliteTableColumnDef<string>("sourceID", Text, true));
            table.Add(new SqliteTableColumnDef<long?>("blockEndTimestamp", Integer, true));
            table.Add(new SqliteTableColumnDef<byte[]>("blockConditions", Blob, true));
            table.Add(new SqliteTableColumnDef<long?>("generatedTimestamp", Integer, true));
            table.Add(new SqliteTableColumnDef<long?>("sourcePriority", Integer, true));
            table.Add(new SqliteTableColumnDef<long?>("earliestImpulseTimestamp", Integer, true));
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(KeyColumn, true));
                SecondaryIndex = _.AddIndex(false, index => index.AddColumn(ParentIdColumn, true));
            });
        }
    }

    /// <summary>
    /// Culled blocks: the range, the range it was culled from, the effective block and the
    /// recommended blocks behind it, when it was generated and ends, and when it expired.
    /// </summary>
    private static class FileTable
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<string> PathColumn;
        internal static readonly SqliteTableColumnDef<long> SizeColumn;
        internal static readonly SqliteTableColumnDef<string> HashColumn;
        internal static readonly SqliteTableColumnDef<long> StartColumn;
        internal static readonly SqliteTableColumnDef<long> EndColumn;
        internal static readonly SqliteTableColumnDef<long?> ParentIdColumn;
        internal static SqliteTableIndexDef PrimaryIndex;
        internal static SqliteTableIndexDef LookupIndex;
        internal static SqliteTableIndexDef TimeIndex;
        internal static readonly SqliteTableDef Table;

        static FileTable()
        {
            NameColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            PathColumn = new SqliteTableColumnDef<string>("originalIP", Text, false);
            SizeColumn = new SqliteTableColumnDef<long>("effectiveBlockID", Integer, false);
            HashColumn = new SqliteTableColumnDef<string>("recommendedBlockIDs", Text, false);
            StartColumn = new SqliteTableColumnDef<long>("generatedTimestamp", Integer, false);
            EndColumn = new SqliteTableColumnDef<long>("blockEndTimestamp", Integer, false);
            ParentIdColumn = new SqliteTableColumnDef<long?>("expiredTimestamp", Integer, true);
            var table = new SqliteTableDef("CulledBlock", "id");
            table.Add(NameColumn);
            table.Add(PathColumn);
            table.Add(SizeColumn);
            table.Add(HashColumn);
            table.Add(StartColumn);
            table.Add(EndColumn);
            table.Add(ParentIdColumn);
            Table = table.Configure(_ =>
            {
                PrimaryIndex = _.AddIndex(false, index => index.AddColumn(NameColumn, true));
                LookupIndex = _.AddIndex(false, index => index.AddColumn(SizeColumn, true));
                TimeIndex = _.AddIndex(false, index => index.AddColumn(EndColumn, true));
            });
        }
    }

    /// <summary>
    /// Submitted distributed blocks: the submission id, address, account, operation, when it
    /// starts and ends, when it was deleted and the delivery it went out with.
    /// </summary>
    private static class EventTable
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<string> DescriptionColumn;
        internal static readonly SqliteTableColumnDef<long> StartColumn;
        internal static readonly SqliteTableColumnDef<long> EndColumn;
        internal static readonly SqliteTableColumnDef<long> CreatedColumn;
        internal static readonly SqliteTableColumnDef<long> UpdatedColumn;
        internal static readonly SqliteTableColumnDef<long?> DeletedColumn;
        internal static readonly SqliteTableColumnDef<string> StatusColumn;
        internal static readonly SqliteTableDef Table;

        static EventTable()
        {
            NameColumn = new SqliteTableColumnDef<string>("submitDistributedBlockID", Text, false);
            DescriptionColumn = new SqliteTableColumnDef<string>("ip", Text, false);
            StartColumn = new SqliteTableColumnDef<long>("created", Integer, false);
            EndColumn = new SqliteTableColumnDef<long>("expires", Integer, false);
            CreatedColumn = new SqliteTableColumnDef<long>("submitBlockOperationID", Integer, false);
            UpdatedColumn = new SqliteTableColumnDef<long>("accountID", Integer, false);
            DeletedColumn = new SqliteTableColumnDef<long?>("deletedTimestamp", Integer, true);
            StatusColumn = new SqliteTableColumnDef<string>("deliveryDistributionID", Text, true);
            var table = new SqliteTableDef("SubmittedDistributedBlock", "id");
            table.Add(NameColumn);
            table.Add(DescriptionColumn);
            table.Add(StartColumn);
            table.Add(EndColumn);
            table.Add(CreatedColumn);
            table.Add(UpdatedColumn);
            table.Add(DeletedColumn);
            table.Add(StatusColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Named counters with the time they were last updated.
    /// </summary>
    private static class TableSchema
    {
        internal static readonly SqliteTableColumnDef<string> NameColumn;
        internal static readonly SqliteTableColumnDef<long> SizeColumn;
        internal static readonly SqliteTableColumnDef<long> UpdatedColumn;
        internal static readonly SqliteTableDef Table;

        static TableSchema()
        {
            NameColumn = new SqliteTableColumnDef<string>("name", Text, false);
            SizeColumn = new SqliteTableColumnDef<long>("size", Integer, false);
            UpdatedColumn = new SqliteTableColumnDef<long>("updated", Integer, false);
            var table = new SqliteTableDef("Counter", "id");
            table.Add(NameColumn);
            table.Add(SizeColumn);
            table.Add(UpdatedColumn);
            Table = table;
        }
    }

    /// <summary>
    /// Per observation, its kind, address and time, for lookups that do not need the rest.
    /// </summary>
    private static partial class RecordTableAccessor
    {
        private static readonly SqliteTableColumnDef<string> keyColumn = new SqliteTableColumnDef<string>("ip", Text, false);
        private static readonly SqliteTableColumnDef<long> startColumn = new SqliteTableColumnDef<long>("observationTypeID", Integer, false);
        private static readonly SqliteTableColumnDef<long> endColumn = new SqliteTableColumnDef<long>("timestamp", Integer, false);
        private static readonly SqliteTableDef table = new SqliteTableDef("ObservationIndex", "id")
        {
            keyColumn, startColumn, endColumn,
        };

        public static SqliteTableDef GetTable() => table;
        public static SqliteTableColumnDef<string> GetKeyColumn() => keyColumn;
        public static SqliteTableColumnDef<long> GetStartColumn() => startColumn;
        public static SqliteTableColumnDef<long> GetEndColumn() => endColumn;
    }
}
