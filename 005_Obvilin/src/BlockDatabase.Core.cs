using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

// The fields, constructor and plumbing of BlockDatabase that its other pieces use: the lock
// every access takes, the scopes that time and anchor each piece of work, the migration list,
// and the conversions between times and stored ticks.
internal sealed partial class BlockDatabase : LocalDatabase
{
    private const string DbTransactionLocationHint = nameof(BlockDatabase);

    private static readonly Guid DatabaseId = Guid.NewGuid();

    private readonly object syncLock = new object();

    // Scopes nest, so the pool admits many at once; it bounds only runaway concurrency.
    private readonly SemaphoreSlim scopeLockPool = new SemaphoreSlim(64);

    private readonly Dictionary<long, ObservationSnapshot> entriesById = new Dictionary<long, ObservationSnapshot>();

    private readonly Dictionary<long, CacheEntry> cacheEntries = new Dictionary<long, CacheEntry>();

    private readonly HashSet<long> insertedIds = new HashSet<long>();

    private long lastInsertId = -1L;

    private bool isClearingEnabled;

    public BlockDatabase(FolderPath folderLocation, string databaseFileName, ILogger logger)
        : base(folderLocation, databaseFileName, logger)
    {
    }

    protected override IReadOnlyList<ILocalDatabaseOperation<LocalDatabase>> GetAllOperations()
    {
        return new ILocalDatabaseOperation<LocalDatabase>[]
        {
            new CreateBaseTablesOperation(),
            new CreateExtendedTablesOperation(),
            new CreateSupportTablesOperation(),
            new CreateTablesOperation2(),
            new CreateTablesOperation(),
            new CreateTablesOperation3(),
            new CreateAllTablesOperation(),
            new CreateCacheTableOperation(),
            new CreateSessionTableOperation(),
            new CreateTableMigration(),
            new EnsureTableOperation(),
            new CreateRemainingTablesOperation(),
            new AddLongColumnMigration(),
            new AddDefaultColumnMigration(),
            new AddMissingColumnOperation(),
            new AddNullableColumnOperation(),
            new AddMissingColumnOperation2(),
            new AddMissingColumnOperation3(),
            new ColumnAndIndexMigration(),
            new AddLongColumnMigration2(),
            new ColumnUpgradeOperation(),
            new AddColumnOperation2(),
            new AddColumnOperation(),
            new AddNullableColumnOperation2(),
            new CreateIndexMigration(),
            new CreateImpulseIndexOperation(),
            new CreateRecordIndexOperation(),
            new PardonDeduplicationOperation(),
            new ReloadOperation(),
            new CopyObservationsOperation(),
        };
    }

    /// <summary>
    /// Creates the tables whose definitions stand in BlockDatabase and that no other step creates.
    /// </summary>
    private sealed class CreateRemainingTablesOperation : DatabaseOperation
    {
        public override string OperationName => "Create remaining tables";

        public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
        {
            foreach (SqliteTableDef table in new[] { AccountTableDefs.GetTable(), AccountTableOperations.GetTable(), BlobRecordTableSchema.table, BlockListTableSchema.Table, CombinedCulledBlockTable.GetTable(), ContentTableSchema.GetTable(), ContinuousBlockTable.GetTable(), CulledBlockTable.GetTable(), EntryTable.Table, EntryTableSchema.Table, KeyValueTableSchema.Table, PardonTableDefinitions.Table, RecommendedBlockTable.GetTable(), RecordTableAccessors.GetTable(), RecordTableSchema.Schema, SchemaAccessor.GetTable(), SnapshotTableSchema.GetTable(), TableDefinitions.GetTable() })
            {
                table.CreateTableIfNotExists(connection);
            }
            return true;
        }
    }

    protected override void AfterInitialized()
    {
        foreach (var (id, name, displayName) in _sqliteConnection.Query<(long, string, string)>("SELECT " + BlockImpulseTableDefinitions.GetIdColumn().ColumnName + ", " + BlockImpulseTableDefinitions.GetTextColumn().ColumnName + ", " + BlockImpulseTableDefinitions.GetOtherTextColumn().ColumnName + " FROM " + BlockImpulseTableDefinitions.GetTable()))
        {
            CacheObservationType(id, new NamePair(name, displayName));
        }
    }

    private DatabaseScope OpenScope(string name, bool readOnly, bool quiet) => CreateScope(name, readOnly, quiet);

    private DatabaseScope EnterDatabaseScope(string name, bool readOnly, bool quiet) => CreateScope(name, readOnly, quiet);

    private DatabaseScope BeginScope(string name, bool readOnly, bool quiet) => CreateScope(name, readOnly, quiet);

    private DatabaseScope BeginTrace(string name, bool readOnly, bool quiet) => CreateScope(name, readOnly, quiet);

    private DatabaseScope StartDataAccess(string name) => CreateScope(name, false, false);

    private DatabaseScope ProfiledMethod(string details, bool logToConsoleOverride = false, [CallerMemberName] string memberName = null)
    {
        return CreateScope(memberName + " " + details, false, !logToConsoleOverride);
    }

    /// <summary>
    /// The transaction already open on the connection, or null; a command run inside one must
    /// join it.
    /// </summary>
    private SqliteTransaction GetOrBeginTransaction(string memberName, string filePath, int lineNumber)
    {
        return _sqliteConnection.GetCurrentTransaction();
    }

    // Times are stored as UTC ticks.
    internal static long ToDbTime(DateTime time) => time.ToUniversalTime().Ticks;

    internal static long ToTimestamp(DateTime time) => ToDbTime(time);

    internal static long ToDatabaseTime(DateTime time) => ToDbTime(time);

    internal static long ToTimestampFormat(DateTime time) => ToDbTime(time);

    internal static long DateTimeToUtcTick(DateTime time) => ToDbTime(time);

    internal static DateTime FromDbTime(long ticks) => new DateTime(ticks, DateTimeKind.Utc);

    internal static DateTime FromTimestamp(long ticks) => FromDbTime(ticks);

    internal static DateTime FromDatabaseTime(long ticks) => FromDbTime(ticks);

    internal static DateTime FromTimestampFormat(long ticks) => FromDbTime(ticks);

    internal static DateTime ToDateTime(long ticks) => FromDbTime(ticks);
}
