/*
 * Base class for one SQLite database file. The constructor builds a shared-cache connection
 * string, and the instance Initialize opens the long-lived connection, sets incremental
 * auto-vacuum and WAL journaling, then runs each operation from GetAllOperations whose name is not
 * yet stored in the DatabaseOperations table. An operation is recorded only when its Perform
 * returns true, so an unfinished one runs again on the next start. The static Initialize registers
 * Dapper handlers for Guid? and long? and stores the SQLite error callback. The first instance
 * Initialize hooks that callback into SQLite. Transactions come from a TransactionStack over the
 * single connection, and AfterInitialized runs once all operations are done.
 */
using System.Data;
using System.Runtime.CompilerServices;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Obvilin.Core.Common.LocalDatabase;

internal abstract class LocalDatabase
{
    /// <summary>
    /// Set by the static Initialize and invoked from ErrorLog; when it is null, SQLite log messages
    /// are dropped.
    /// </summary>
    private static Action<(int errorcode, string msg)>? _errorLogger = null;

    private string _databaseFileName;
    private DirectoryLocation _folderLocation;
    protected readonly ILogger _logger;
    private FileLocation _databaseFileLocation;

    /// <summary>
    /// Static and shared by every instance, so the SQLite log hook is registered by the first
    /// instance Initialize only.
    /// </summary>
    private static bool _hasInitedSQLiteErrorLogging = false;

    /// <summary>
    /// Non-nullable columns of the bookkeeping table that records which operations have completed,
    /// keyed by the "id" column.
    /// </summary>
    private static SqliteTableColumnDef<string> _databaseOperationsTable_name = new SqliteTableColumnDef<string>("name", "TEXT", false, null);
    private static SqliteTableColumnDef<DateTime> _databaseOperationsTable_timestampUTC = new SqliteTableColumnDef<DateTime>("timestampUTC", "TEXT", false, null);
    public static SqliteTableDef _databaseOperationsTable;

    static LocalDatabase()
    {
        var table = new SqliteTableDef("DatabaseOperations", "id");
        table.Add(_databaseOperationsTable_name);
        table.Add(_databaseOperationsTable_timestampUTC);
        _databaseOperationsTable = table;
    }

    /// <summary>
    /// Null until the instance Initialize opens it; PerformCheckpointSync and the transaction stack
    /// depend on it.
    /// </summary>
    protected SqliteConnection? _sqliteConnection;
    private string _connectionString;
    private TransactionStack _transactionStack;

    /// <summary>
    /// Operations run in list order, and every OperationName must be unique, otherwise Initialize
    /// throws.
    /// </summary>
    protected abstract IReadOnlyList<ILocalDatabaseOperation<LocalDatabase>> GetAllOperations();

    protected LocalDatabase(DirectoryLocation folderLocation, string databaseFileName, ILogger logger)
    {
        _folderLocation = folderLocation;
        _logger = logger;
        _databaseFileName = databaseFileName;
        _databaseFileLocation = folderLocation.GetFile(databaseFileName);

        var connectionStringBuilder = new SqliteConnectionStringBuilder
        {
            DataSource = _databaseFileLocation.FullFilePath,
            Cache = SqliteCacheMode.Shared,
        };

        _logger.LogInformation("Using database path: {_databaseFileLocation}", _databaseFileLocation.FullFilePath);

        _connectionString = connectionStringBuilder.ToString();
    }

    /// <summary>
    /// Monitor.IsEntered is true only when the current thread holds the lock, so a call from Foo
    /// without it throws "Foo must be called with the lock held".
    /// </summary>
    protected void AssertLockHeld(object @lock, [CallerMemberName] string? memberName = null)
    {
        if (!System.Threading.Monitor.IsEntered(@lock))
        {
            throw new InvalidOperationException(memberName + " must be called with the lock held");
        }
    }

    protected LockTimestamp GetPreLockTime()
    {
        return LockTimestamp.Now();
    }

    public static void Initialize(Action<(int errorcode, string msg)>? sqliteErrorLogger = null)
    {
        SqlMapper.AddTypeHandler(
            typeof(Guid?),
            new GuidAsByteArrayHandler());

        SqlMapper.AddTypeHandler(typeof(long?), new NullableLongHandler());

        _errorLogger = sqliteErrorLogger;
    }

    /// <summary>
    /// Matches SQLite's log callback shape; user_data is the null passed at registration.
    /// </summary>
    private static void ErrorLog(object user_data, int errorcode, string msg)
    {
        _errorLogger?.Invoke((errorcode, msg));
    }

    protected abstract void AfterInitialized();

    public async Task Initialize(ILoggerFactory loggerFactory)
    {
        _sqliteConnection = OpenConnection();

        if (!_hasInitedSQLiteErrorLogging)
        {
            _hasInitedSQLiteErrorLogging = true;

            SQLitePCL.raw.sqlite3_config_log(ErrorLog, null);
        }

        // Built on the connection just opened; GetOrStartTransaction needs this to have run.
        _transactionStack = new(_sqliteConnection, _logger);

        var updatePragmaCmd = _sqliteConnection.CreateCommand();
        // Mode 2 is SQLite's incremental auto-vacuum.
        updatePragmaCmd.CommandText = "PRAGMA main.auto_vacuum = 2;";
        updatePragmaCmd.ExecuteNonQuery();

        var updatePragmaCmd2 = _sqliteConnection.CreateCommand();
        updatePragmaCmd2.CommandText = "PRAGMA main.journal_mode = WAL;";
        updatePragmaCmd2.ExecuteNonQuery();

        await Initialize(_sqliteConnection, loggerFactory.CreateLogger(GetType()));
    }

    /// <summary>
    /// A FULL checkpoint copies the WAL contents back into the database file; it uses the
    /// connection opened by Initialize.
    /// </summary>
    public void PerformCheckpointSync()
    {
        _sqliteConnection.Execute("PRAGMA wal_checkpoint(FULL)");
    }

    private async Task Initialize(
        SqliteConnection connection,
        ILogger underlyingLogger)
    {
        underlyingLogger.LogInformation("{t}: ", Environment.CurrentManagedThreadId);
        underlyingLogger.LogInformation("------------------------------------------------------------");
        underlyingLogger.LogInformation("------------------------------------------------------------");

        Action<string> logNote;

        logNote = delegate (string s)
        {
            underlyingLogger.LogInformation("{t}: {s}", Environment.CurrentManagedThreadId, s);
        };

        _databaseOperationsTable.CreateTableIfNotExists(connection);

        // The SQL text is built from the string forms of the column and table definitions, and the
        // names go into a HashSet for lookups in the loop below.
        var completedOperationNames = connection.Query<DatabaseOpsResult>($"SELECT {_databaseOperationsTable_name} FROM {_databaseOperationsTable}").Select(o => o.name).ToHashSet();

        var allOperations = GetAllOperations();

        var allOpNames = allOperations.Select(o => o.OperationName).ToArray();
        var allOpNamesDistinct = allOpNames.Distinct().ToArray();
        // For names [A, B, A], the lengths are 3 and 2, so this throws and lists "A" as the
        // duplicate.
        if (allOpNames.Length != allOpNamesDistinct.Length)
        {
            throw new InvalidOperationException("THIS IS A BUG: all operation names must be unique. Duplicates: " + string.Join(", ", allOpNames.GroupBy(n => n).Where(gr => gr.Count() > 1).Select(gr => gr.Key)) + ".");
        }

        // One inserter is reused for every completed operation in the loop.
        var inserter = _databaseOperationsTable.GetInserter(connection);

        foreach (var op in allOperations)
        {
            var name = op.OperationName;

            logNote("Initializing local database operation: " + name + "...");

            if (completedOperationNames.Contains(name))
            {
                logNote("Local database: operation already perfomed.");
                continue;
            }

            logNote("Local database: performing operation...");

            // Operations are awaited one at a time, so each one sees the changes of those before
            // it.
            var isCompleted = await op.Perform(this, connection, logNote);

            logNote("Finished performing local database operation: " + name);

            // When Perform returns false, nothing is recorded, so the operation is tried again on
            // the next Initialize.
            if (isCompleted)
            {
                inserter.Set(
                    [
                    _databaseOperationsTable_name.Value(name),
                    _databaseOperationsTable_timestampUTC.Value(DateTime.UtcNow),
                    ]);

                inserter.Insert();
            }

        }

        logNote("Local database: initialization complete.");

        AfterInitialized();
    }

    /// <summary>
    /// Each call opens a new connection that the caller owns; the instance Initialize keeps one as
    /// _sqliteConnection.
    /// </summary>
    public SqliteConnection OpenConnection()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();

        _logger.LogInformation("Connection {connectionString} is {state}", _connectionString, connection.State);

        return connection;
    }

    /// <summary>
    /// The caller-info attributes pass the calling member, line and file to the transaction stack.
    /// </summary>
    protected TransactionStackTransaction GetOrStartTransaction([CallerMemberName] string? callerMemberName = null, [CallerLineNumber] int lineNumber = -1, [CallerFilePath] string? filePath = null)
    {
        return _transactionStack.BeginTransaction(callerMemberName, lineNumber, filePath);
    }

    /// <summary>
    /// Disposing the result commits and then disposes the transaction obtained here.
    /// </summary>
    internal AutocommitingTransaction BeginAutocommitingTransaction()
    {
        return new AutocommitingTransaction(GetOrStartTransaction());
    }

    /// <summary>
    /// Dapper fills the name property from the selected name column.
    /// </summary>
    class DatabaseOpsResult
    {
        public string? name { get; set; }
    }

    /// <summary>
    /// Writes values unchanged; on reads, only a byte[] headed for Guid or Guid? becomes a Guid,
    /// and new Guid(byte[]) throws unless the array holds exactly 16 bytes.
    /// </summary>
    private class GuidAsByteArrayHandler : SqlMapper.ITypeHandler
    {
        public void SetValue(IDbDataParameter parameter, object value)
        {
            parameter.Value = value;
        }

        public object? Parse(Type destinationType, object? value)
        {
            if (value is byte[] bytes)
            {
                if (destinationType == typeof(Guid?) ||
                    destinationType == typeof(Guid))
                {
                    return new Guid(bytes);
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Writes null as DBNull; on reads, null or DBNull gives null and anything else goes through
    /// Convert.ToInt64, so the text "42" gives 42.
    /// </summary>
    private class NullableLongHandler : SqlMapper.TypeHandler<long?>
    {
        public override void SetValue(IDbDataParameter parameter, long? value)
        {
            if (value is long valueNN)
            {
                parameter.Value = valueNN;
            }
            else
            {
                parameter.Value = DBNull.Value;
            }
        }

        public override long? Parse(object value)
        {
            if (value is null or DBNull)
            {
                return null;
            }

            return Convert.ToInt64(value);
        }
    }
}
