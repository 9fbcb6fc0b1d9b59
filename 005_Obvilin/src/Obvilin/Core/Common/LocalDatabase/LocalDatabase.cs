using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Obvilin.Core.Common.LocalDatabase
{
    abstract class LocalDatabase
    {
        /// <summary>
        /// Process-wide sink for SQLite log messages, set by the static Initialize. ErrorLog reads
        /// it each time SQLite reports, so setting it after the callback is registered still takes
        /// effect.
        /// </summary>
        private static Action<(int errorcode, string msg)>? _errorLogger = null;

        private string _databaseFileName;
        private FolderPath _folderLocation;
        protected readonly Microsoft.Extensions.Logging.ILogger _logger;

        private AppConfig _databaseFileLocation;

        protected LocalDatabase(FolderPath folderLocation, string databaseFileName, Microsoft.Extensions.Logging.ILogger logger)
        {
            _folderLocation = folderLocation;
            _logger = logger;
            _databaseFileName = databaseFileName;
            _databaseFileLocation = folderLocation.GetFile(databaseFileName);

            // No connection is opened here, only the connection string is prepared; the first
            // connection comes from the instance Initialize.
            var builder = new SqliteConnectionStringBuilder();
            builder.DataSource = _databaseFileLocation.GetFullPath();
            // Shared cache lets the connections this instance opens to the same file share one
            // page cache within the process.
            builder.Cache = SqliteCacheMode.Shared; // See https://www.sqlite.org/sharedcache.html and https://www.sqlite.org/isolation.html
            _logger.LogInformation("Initializing database '{0}'...", _databaseFileLocation.GetFullPath());

            _connectionString = builder.ToString();
        }

        protected void AssertLockHeld(object @lock, [CallerMemberName] string? memberName = null)
        {
            if (!System.Threading.Monitor.IsEntered(@lock))
            {
                throw new InvalidOperationException($"{memberName} should be called when the lock is held");
            }
        }

        /// <summary>
        /// Returns a newly started timer and records nothing else.
        /// </summary>
        protected ElapsedTimer GetPreLockTime()
        {
            return ElapsedTimer.StartNew();
        }

        /// <summary>
        /// Dapper fills name from the selected column of the same name.
        /// </summary>
        private class DatabaseOpsResult
        {
            public string name { get; set; }
        }

        /// <summary>
        /// Guards the process-wide sqlite3_config_log registration, so only the first instance to
        /// initialize installs ErrorLog.
        /// </summary>
        private static bool _hasInitedSQLiteErrorLogging = false;

        static SqliteTableColumnDef<string> _databaseOperationsTable_name = new SqliteTableColumnDef<string>("name", "varchar", allowNull: false);
        static SqliteTableColumnDef<DateTime> _databaseOperationsTable_timestampUTC = new SqliteTableColumnDef<DateTime>("timestamp_UTC", "integer", allowNull: false);
        /// <summary>
        /// Ledger of applied operations: one row per operation name with the UTC time it was
        /// recorded, plus an index on the name column.
        /// </summary>
        public static SqliteTableDef _databaseOperationsTable = new SqliteTableDef("database_operations", "id")
        {
            _databaseOperationsTable_name,
            _databaseOperationsTable_timestampUTC,
        }.Configure(table => table.AddIndex(true, index => index.AddColumn(_databaseOperationsTable_name, true)));

        /// <summary>
        /// Call at start-up before any query that reads or writes Guid? or long? values, since
        /// Dapper consults these handlers when mapping. A null logger means SQLite messages are
        /// dropped by ErrorLog.
        /// </summary>
        public static void Initialize(Action<(int errorcode, string msg)>? sqliteErrorLogger = null)
        {
            SqlMapper.AddTypeHandler(typeof(Guid?), new GuidAsByteArrayHandler());
            SqlMapper.AddTypeHandler(typeof(long?), new NullableLongHandler());

            _errorLogger = sqliteErrorLogger;
        }

        private static void ErrorLog(object user_data, int errorcode, string msg)
        {
            _errorLogger?.Invoke((errorcode, msg));
        }

        protected abstract IReadOnlyList<ILocalDatabaseOperation<LocalDatabase>> GetAllOperations();

        private string _connectionString;
        protected SqliteConnection _sqliteConnection;

        /// <summary>
        /// Must run before PerformCheckpointSync or any transaction method, because both use the
        /// connection and stack created here.
        /// </summary>
        public async Task Initialize(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            _sqliteConnection = OpenConnection();
            if (!_hasInitedSQLiteErrorLogging)
            {
                _hasInitedSQLiteErrorLogging = true;
                raw.sqlite3_config_log(ErrorLog, null);
            }
            _transactionStack = new TransactionStack(_sqliteConnection, _logger);

            {
                // Foreign key enforcement is a per-connection setting in SQLite, so it is switched
                // on for this connection right after it is opened.
                var enableForeignKeys = _sqliteConnection.CreateCommand();
                enableForeignKeys.CommandText = "pragma foreign_keys = ON;";
                enableForeignKeys.ExecuteNonQuery();
            }
            {
                // This sets only the checkpoint threshold; it does not itself change the journal
                // mode.
                var enableWal = _sqliteConnection.CreateCommand();
                // See https://www.sqlite.org/compile.html#default_wal_autocheckpoint
                // this is the default value: it makes SQLite automatically checkpoint after 1000 pages have been written.
                enableWal.CommandText = "PRAGMA wal_autocheckpoint = 1000;";
                enableWal.ExecuteNonQuery();
            }

            // The logger used for the operation log is named after the concrete subclass type.
            await Initialize(_sqliteConnection, loggerFactory.CreateLogger(GetType()));
        }

        /// <summary>
        /// TRUNCATE copies the write-ahead log into the database file and then truncates the log
        /// file to zero bytes; it runs synchronously on the long-lived connection.
        /// </summary>
        public void PerformCheckpointSync()
        {
            // https://www.sqlite.org/pragma.html
            _sqliteConnection.Execute("pragma wal_checkpoint(TRUNCATE);");
        }

        protected abstract void AfterInitialized();

        private async Task Initialize(SqliteConnection connection, Microsoft.Extensions.Logging.ILogger underlyingLogger)
        {
            underlyingLogger.LogInformation("", GitContext.GetVersion());
            underlyingLogger.LogInformation("===============");
            underlyingLogger.LogInformation("===============");

            void Log(string s) => underlyingLogger.LogInformation("[{0}.Initialize] {1}", GitContext.GetVersion(), s);

            _databaseOperationsTable.CreateTableIfNotExists(connection);

            var existingOps = connection.Query<DatabaseOpsResult>($"select {_databaseOperationsTable_name} from {_databaseOperationsTable};");
            // Names already recorded; an operation is skipped only if its exact name is in this
            // set.
            var performedOperations = new HashSet<string>(existingOps.Select(o => o.name).ToHashSet());

            var operations = GetAllOperations();

            var operationNames = operations.Select(o => o.OperationName).ToArray();

            var operationNamesDedup = operationNames.Distinct().ToArray();
            // Example: names a, b, a give 3 entries against 2 distinct ones, so this throws naming
            // a before any operation runs or is recorded.
            if (operationNames.Length != operationNamesDedup.Length)
            {
                throw new InvalidOperationException("Operation names must be unique, sorry! Duplicates are: " + string.Join(", ", operationNames.GroupBy(n => n).Where(gr => gr.Count() > 1).Select(gr => gr.Key)) + ". Please make them unique.");
            }

            var inserter = _databaseOperationsTable.GetInserter(connection);
            // Operations run in the order GetAllOperations returns them, each awaited before the
            // next starts.
            foreach (var op in operations)
            {
                var operationName = op.OperationName;
                Log("WAITING ON INITIALIZING " + operationName + ".");
                if (performedOperations.Contains(operationName))
                {
                    Log("This operation has already been performed.");
                    continue;
                }

                Log("This operation has not been performed before.");
                var changed = await op.Perform(this, connection, Log);
                Log("DONE INITIALIZING " + operationName);

                // Only an operation that reports a change is recorded. One returning false is not
                // stored and will be attempted again on the next start.
                if (changed)
                {
                    inserter.Set(
                        _databaseOperationsTable_name.Value(operationName),
                        _databaseOperationsTable_timestampUTC.Value(DateTime.UtcNow)
                    );
                    inserter.Insert();
                }
            }

            Log("FINISHED INITIALIZING.");

            // Reached only after every pending operation has completed without throwing.
            AfterInitialized();
        }

        /// <summary>
        /// Each call opens a new connection that the caller owns and must dispose. The logged text
        /// is the full connection string, including the file path.
        /// </summary>
        public SqliteConnection OpenConnection()
        {
            var connection = new Microsoft.Data.Sqlite.SqliteConnection(_connectionString);
            connection.Open();
            _logger.LogInformation("Connection to '{0}' opened; connection's state is now '{1}'", _connectionString, connection.State);
            return connection;
        }

        /// <summary>
        /// On read, a byte[] bound for Guid or Guid? becomes a Guid; the Guid constructor needs
        /// exactly 16 bytes. Any other value is returned unchanged. On write, the value is passed
        /// straight to the parameter.
        /// </summary>
        private class GuidAsByteArrayHandler : SqlMapper.ITypeHandler
        {
#pragma warning disable RS0030 // Do not used banned APIs
            public void SetValue(IDbDataParameter parameter, object value)
            {
                parameter.Value = value;
            }

            public object Parse(Type destinationType, object value)
            {
                if (value is byte[] bytes)
                {
                    if (destinationType == typeof(Guid?) || destinationType == typeof(Guid))
                    {
                        return new Guid(bytes);
                    }
                }

                return value;
            }
#pragma warning restore RS0030
        }

        /// <summary>
        /// On write, a missing value becomes DBNull. On read, DBNull or null becomes null and
        /// anything else goes through Convert.ToInt64: an int 42 becomes 42L, and a value outside
        /// the long range throws OverflowException.
        /// </summary>
        private class NullableLongHandler : SqlMapper.TypeHandler<long?>
        {
            public override void SetValue(IDbDataParameter parameter, long? value)
            {
                if (value.HasValue)
                {
                    parameter.Value = value.Value;
                }
                else
                {
                    parameter.Value = DBNull.Value;
                }
            }

            public override long? Parse(object value)
            {
                if (value == null || value is DBNull)
                {
                    return null;
                }

                return Convert.ToInt64(value);
            }
        }

        private TransactionStack _transactionStack;

        /// <summary>
        /// The compiler fills in caller member, line and file, which are passed to the stack. The
        /// stack is null until the instance Initialize has run.
        /// </summary>
        protected TransactionStackTransaction GetOrStartTransaction([CallerMemberName] string callerMemberName = null, [CallerLineNumber] int lineNumber = -1, [CallerFilePath] string filePath = null)
        {
            return _transactionStack.BeginTransaction(callerMemberName, lineNumber, filePath);
        }

        internal AutocommitingTransaction BeginAutocommitingTransaction()
        {
            // This call supplies no caller arguments, so the recorded details are this method and
            // this file, not the code that asked for the autocommitting transaction.
            return new AutocommitingTransaction(GetOrStartTransaction());
        }

    }
}
