/*
 * Keeps an in-memory definition of one SQLite table: an auto-increment integer ID column, the
 * non-ID columns and indexes added to it, and the SQL needed to create or extend that table. The
 * table and its columns are linked both ways, since Add associates each column with its table.
 * Updater and Inserter turn the fields set on them into a parameterized UPDATE or INSERT command,
 * built on the first run and then reused with new parameter values. Each run attaches the
 * connection's current transaction. SqliteTableDefine builds a table from a tuple of typed column
 * definitions by reflection. Columns and indexes must be added before CreateTableIfNotExists runs,
 * and fields must be set before the first Update or Insert.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Obvilin.Core.Common.LocalDatabase
{
    /// <summary>
    /// Enumerating a table yields only the non-ID columns; AllIDAndNonIDColumns includes the ID
    /// column as well.
    /// </summary>
    public class SqliteTableDef : IEnumerable<SqliteTableColumnDef>
    {
        private readonly string _tableName;
        /// <summary>
        /// The ID column is kept apart from the others so that it can be written first in the
        /// CREATE TABLE text and be left out of enumeration and of the Updater and Inserter field
        /// sets.
        /// </summary>
        private readonly SqliteTableColumnDef<long> _idColumn;
        private List<SqliteTableColumnDef> _nonIDColumns = new List<SqliteTableColumnDef>();
        /// <summary>
        /// Cached array behind AllIDAndNonIDColumns; it is null until first read and is set back to
        /// null by Add.
        /// </summary>
        private SqliteTableColumnDef[] _allIDAndNonIDColumns;
        private List<SqliteTableIndexDef> _indexes = new List<SqliteTableIndexDef>();

        public SqliteTableDef(string tableName, string idColumnName)
        {
            _tableName = tableName;
            _idColumn = new SqliteTableColumnDef<long>(idColumnName, "INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL");
            // The ID column is associated with this table the same way added columns are, so
            // IsColumnAssociated and AssociatedTable work for it too.
            _idColumn.AssociateWithTable(this);
        }

        public SqliteTableColumnDef<T> Add<T>(SqliteTableColumnDef<T> column)
        {
            // Clears the cache first, so the next read of AllIDAndNonIDColumns rebuilds it and
            // includes this column.
            _allIDAndNonIDColumns = null;
            _nonIDColumns.Add(column);
            column.AssociateWithTable(this);
            return column;
        }

        /// <summary>
        /// The configure callback fills in the new index before it is stored; indexes are later
        /// created in the order they were added.
        /// </summary>
        public SqliteTableIndexDef AddIndex(bool unique, Action<SqliteTableIndexDef> configure)
        {
            var newIndex = new SqliteTableIndexDef(this, unique);
            configure(newIndex);
            _indexes.Add(newIndex);
            return newIndex;
        }

        /// <summary>
        /// Checks that T has a property matching every non-ID column and then the ID column, by
        /// exact name, and throws on the first mismatch. The property type must equal the column's
        /// CLR type exactly, except that a nullable value-type column also accepts Nullable of that
        /// type. For example, a nullable long column accepts long or long?, a non-null long column
        /// accepts only long, and an int property never matches a long column.
        /// </summary>
        public void HasModelClass<T>()
        {
            var clrType = typeof(T);
            var nullableOpenGenericType = typeof(Nullable<>);
            foreach (var column in NonIDColumns.Concat(new[] { IDColumn }).ToArray())
            {
                string colName = column.ColumnName;
                var prop = clrType.GetProperty(colName);
                if (prop == null)
                {
                    throw new Exception($"The model class does not have a property '{colName}' corresponding to column '{colName}', required type {clrType}.");
                }

                // Reference types get only their own type as a candidate, because Nullable can
                // only wrap value types.
                var usableTypes = (column.AllowsNull && column.ClrType.IsValueType) ?
                    new[] { column.ClrType, nullableOpenGenericType.MakeGenericType(column.ClrType) } :
                    new[] { column.ClrType };
                bool matched = false;
                foreach (var usableType in usableTypes)
                {
                    if (prop.PropertyType == usableType)
                    {
                        matched = true;
                        break;
                    }
                }

                if (!matched)
                {
                    throw new Exception($"The model class property '{colName}' required for column '{colName}', required type {clrType} corresponding to column '{colName}', is not suitable. The property is of type {column.ClrType}, but expected any of [{string.Join(", ", (IEnumerable<Type>)usableTypes)}]");
                }
            }
        }

        /// <summary>
        /// Looks up the ID column first, then the non-ID columns, by case-sensitive name; First
        /// throws InvalidOperationException when no column has that name.
        /// </summary>
        public SqliteTableColumnDef this[string name]
        {
            get
            {
                if (_idColumn.ColumnName == name)
                {
                    return _idColumn;
                }
                return _nonIDColumns.First((c) => c.ColumnName == name);
            }
        }

        /// <summary>
        /// Matches by object identity, not by name, so a separate column object with the same name
        /// counts as not associated.
        /// </summary>
        public bool IsColumnAssociated(SqliteTableColumnDef column)
        {
            if (ReferenceEquals(column, _idColumn))
            {
                return true;
            }
            foreach (var nonIDColumn in _nonIDColumns)
            {
                if (ReferenceEquals(nonIDColumn, column))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<SqliteTableColumnDef> GetEnumerator()
        {
            return _nonIDColumns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nonIDColumns.GetEnumerator();
        }

        /// <summary>
        /// Passes this table's name to the connection extension, which returns the live table's
        /// columns as name, type and not-null flag.
        /// </summary>
        public IReadOnlyList<(string Name, string Type, bool NotNull)> GetColumns(SqliteConnection conn)
        {
            return conn.GetColumns(_tableName);
        }

        public bool TableExists(SqliteConnection conn)
        {
            return conn.TableExists(_tableName);
        }

        /// <summary>
        /// Returns true only when the table was created by this call. The index SQL runs on every
        /// call whatever the result, with fullCreate passed as true only when the table already
        /// existed. So the statements ToCreateSQL returns must be safe to run against an existing
        /// table.
        /// </summary>
        public bool CreateTableIfNotExists(SqliteConnection conn)
        {
            bool created = conn.CreateTableIfNotExists(_tableName, GetCreateTableDefinitionPartScript());

            bool fullCreate = !created;

            foreach (var index in _indexes)
            {
                string indexCreateSQL = index.ToCreateSQL(fullCreate);

                conn.Execute(indexCreateSQL);
            }
            return created;
        }

        /// <summary>
        /// The cast picks the long? overload with a null default, so this two-argument form throws
        /// for any foreign-key column.
        /// </summary>
        public bool AlterTableAddTableColumn(SqliteConnection conn, SqliteTableColumnDef column)
        {
            return AlterTableAddTableColumn(conn, column, (long?)null);
        }

        /// <summary>
        /// A foreign-key column must be given a non-null default, because the new column is added
        /// to rows that already exist. The column goes into its own AssociatedTable, which is not
        /// necessarily this table.
        /// </summary>
        public bool AlterTableAddTableColumn(SqliteConnection conn, SqliteTableColumnDef column, long? defaultValue = 0L)
        {
            if (column.ForeignKeyOfKey != null && defaultValue == null)
            {
                throw new Exception($"Column '{column.ColumnName}' in table '{column.AssociatedTable.TableName}' must specify a default value because it is a foreign key of table '{column.ForeignKeyOfKey.AssociatedTable.TableName}' col '{column.ForeignKeyOfKey.ColumnName}'");
            }
            return conn.AddColumn(column.AssociatedTable.TableName, column.ColumnName, column.Type, column.AllowsNull, defaultValue);
        }

        /// <summary>
        /// This string-default overload adds the column without the foreign-key default check.
        /// </summary>
        public bool AlterTableAddTableColumn(SqliteConnection conn, SqliteTableColumnDef column, string defaultValue = null)
        {
            return conn.AddColumn(column.AssociatedTable.TableName, column.ColumnName, column.Type, column.AllowsNull, defaultValue);
        }

        /// <summary>
        /// Builds the parenthesized body of CREATE TABLE: the ID column, then each non-ID column,
        /// then one FOREIGN KEY clause per foreign-key column, one item per line with a leading
        /// comma. SQLite requires table constraints to come after all column definitions. For
        /// example, ID column Id and one column Name TEXT produce "(", "Id INTEGER PRIMARY KEY
        /// AUTOINCREMENT NOT NULL", ", Name TEXT", ")".
        /// </summary>
        public string GetCreateTableDefinitionPartScript()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("(");
            sb.AppendLine(_idColumn.ColumnName + " " + _idColumn.Type);

            foreach (var column in _nonIDColumns)
            {
                sb.AppendLine(", " + column.ColumnName + " " + column.Type);
            }

            foreach (var column in _nonIDColumns)
            {
                var key = column.ForeignKeyOfKey;
                if (key != null)
                {
                    sb.AppendLine(", FOREIGN KEY(" + column.ColumnName + ") REFERENCES " + key.AssociatedTable.TableName + "(" + key.ColumnName + ")");
                }
            }

            sb.AppendLine(")");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it skip Add's table
        /// association and its cache reset.
        /// </summary>
        public List<SqliteTableColumnDef> NonIDColumns => _nonIDColumns;

        public SqliteTableColumnDef<long> IDColumn => _idColumn;

        public IUpdater GetUpdater(SqliteConnection connection)
        {
            return new Updater(this, connection);
        }

        public IInserter GetInserter(SqliteConnection connection)
        {
            return new Inserter(this, connection);
        }

        public override string ToString()
        {
            return _tableName;
        }

        public string TableName => _tableName;

        public SqliteTableColumnDef[] AllIDAndNonIDColumns
        {
            get
            {
                // EnsureInitialized builds the array only while the field is null: the ID column
                // first, then the non-ID columns in the order they were added.
                return LazyInitializer.EnsureInitialized(ref _allIDAndNonIDColumns, () => NonIDColumns.Prepend(IDColumn).ToArray());
            }
        }

        /// <summary>
        /// Used as: set the condition and values, call Update as many times as needed and rebind
        /// values between calls, then Dispose to free the cached command.
        /// </summary>
        public interface IUpdater : IDisposable
        {
            SqliteTableDef Table { get; }

            void NoteTransaction(SqliteTransaction transaction);
            /// <summary>
            /// True only when the same transaction object was passed to NoteTransaction before;
            /// Update and Insert do not consult this themselves.
            /// </summary>
            bool IsSafeToReuseWithTransaction(SqliteTransaction transaction);

            void SetCondition(SqliteTableFieldValue values);
            void SetCondition(SqliteTableFieldCondition condition);

            void SetUpdateValues(params SqliteTableFieldValue[] values);

            int Update(bool suppressLog = false);
        }

        public interface IInserter : IDisposable
        {
            SqliteTableDef Table { get; }

            void NoteTransaction(SqliteTransaction transaction);
            bool IsSafeToReuseWithTransaction(SqliteTransaction transaction);

            void Set(params SqliteTableFieldValue[] values);

            /// <summary>
            /// Returns the ID of the inserted or upserted row, read from the statement's RETURNING
            /// clause.
            /// </summary>
            long Insert(SqliteTableIndexDef onConflictUpdateIndex = null, bool suppressLog = false, bool onConflictWithIDColumnUpdate = false);
        }

        /// <summary>
        /// Builds one UPDATE command on the first Update and reuses it. The SET list and the WHERE
        /// column set are fixed at that point, and only parameter values change afterwards.
        /// </summary>
        class Updater : IUpdater
        {
            private readonly SqliteConnection _connection;

            private SqliteTransaction _prevTransaction;

            private readonly HashSet<string> _unassignedFields;
            private readonly HashSet<string> _assignedConditionFields;
            private readonly HashSet<string> _assignedValueFields;

            /// <summary>
            /// Keyed by the parameter name including "@"; value parameters carry a "new_" prefix,
            /// so a column can appear in both SET and WHERE without a name clash.
            /// </summary>
            private Dictionary<string, SqliteParameter> _parametersCondition = new Dictionary<string, SqliteParameter>();
            private Dictionary<string, SqliteParameter> _parametersValue = new Dictionary<string, SqliteParameter>();
            private SqliteTableFieldCondition _condition;

            /// <summary>
            /// Null until the first Update; SetCondition(condition) sets it back to null so the
            /// next Update rebuilds the SQL.
            /// </summary>
            private SqliteCommand _sqliteCommandNotReturning;

            public Updater(SqliteTableDef table, SqliteConnection connection)
            {
                _connection = connection;
                Table = table;
                _unassignedFields = new HashSet<string>(
                     table.NonIDColumns.Select((c) => c.ColumnName)
                );
                _assignedConditionFields = new HashSet<string>();
                _assignedValueFields = new HashSet<string>();
            }

            public SqliteTableDef Table { get; }

            public void NoteTransaction(SqliteTransaction transaction)
            {
                _prevTransaction = transaction;
            }

            public bool IsSafeToReuseWithTransaction(SqliteTransaction transaction)
            {
                return ReferenceEquals(_prevTransaction, transaction);
            }

            /// <summary>
            /// Reuses an existing parameter object and changes only its Value, so a command that
            /// already holds it sees the new value without being rebuilt. Null is stored as DBNull.
            /// The Blob type is applied only when the parameter is first created with a non-null
            /// value.
            /// </summary>
            private void SetParameter(string name, object storedValue, bool isCondition, bool isGuidBlob)
            {
                var parms = isCondition ? _parametersCondition : _parametersValue;
                string name2 = "@" + name;
                if (parms.TryGetValue(name2, out var parm))
                {
                    parm.Value = storedValue ?? DBNull.Value;
                }
                else
                {
                    parm = new SqliteParameter(name2, storedValue ?? DBNull.Value);
                    if (storedValue != null && isGuidBlob)
                    {
                        parm.SqliteType = SqliteType.Blob;
                    }
                    parms[name2] = parm;
                }
            }

            /// <summary>
            /// Adds one equality test on a column to the WHERE clause; value conditions and a
            /// condition object cannot be mixed in either order.
            /// </summary>
            public void SetCondition(SqliteTableFieldValue value)
            {
                if (_condition != null)
                {
                    throw new InvalidOperationException("Need only SetCondition(condition) or SetCondition(value), not both.");
                }
                // Once the command exists, a repeat call for a new column is rejected,
                // because the WHERE text is fixed after the first Update.
                if (_sqliteCommandNotReturning != null && _assignedConditionFields.Count != 0 && !_assignedConditionFields.Contains(value.ColumnDef.ColumnName))
                {
                    throw new InvalidOperationException("When calling SetCondition repeatedly, all value conditions must be in the same set of fields");
                }
                // Columns are recorded only before the command exists; after that, only the bound
                // value changes.
                bool sqlCommandAlreadyExists = _sqliteCommandNotReturning != null;
                string columnName = value.ColumnDef.ColumnName;
                if (!sqlCommandAlreadyExists)
                {
                    _unassignedFields.Remove(columnName);
                    _assignedConditionFields.Add(columnName);
                }
                SetParameter(columnName, value.StoredValue, isCondition: true, value.ColumnDef.IsGuidBlob);
            }

            /// <summary>
            /// Replaces the WHERE clause with a condition object, and drops the cached command so
            /// that the next Update regenerates SQL and parameters from it.
            /// </summary>
            public void SetCondition(SqliteTableFieldCondition condition)
            {
                if (_assignedConditionFields.Count != 0)
                {
                    throw new InvalidOperationException("Need only SetCondition(condition) or SetCondition(value), not both.");
                }
                _condition = condition;
                _sqliteCommandNotReturning = null;
            }

            /// <summary>
            /// Before the first Update, each column joins the SET list. After that, only values for
            /// columns already in the list reach the command, because the others are never added to
            /// its parameters.
            /// </summary>
            public void SetUpdateValues(params SqliteTableFieldValue[] values)
            {
                bool sqlCommandAlreadyExists = _sqliteCommandNotReturning != null;
                foreach (var value in values)
                {
                    string columnName = value.ColumnDef.ColumnName;
                    if (!sqlCommandAlreadyExists)
                    {
                        _unassignedFields.Remove(columnName);
                        _assignedValueFields.Add(columnName);
                    }
                    SetParameter("new_" + columnName, value.StoredValue, isCondition: false, value.ColumnDef.IsGuidBlob);
                }
            }

            public string GetUpdateSQL()
            {
                string assignedUpdateFields = string.Join(
                    ", ",
                    _assignedValueFields.Select((f) => f + "=@new_" + f)
                );

                string whereClause;
                if (_condition == null)
                {
                    whereClause = string.Join(
                        " AND ",
                        _assignedConditionFields.Select((f) => f + "=@" + f)
                    );
                }
                else
                {
                    var context = new SqliteTableFieldConditionContext(sqlDialect: false);
                    // Cleared so that parameters from an earlier condition object are not bound to
                    // the new command.
                    _parametersCondition.Clear();
                    whereClause = _condition.ProduceSQL(context);
                    foreach (var (key, value) in context.Parameters)
                    {
                        string name = key;
                        object storedValue = value;

                        var sqliteParameter = new SqliteParameter(name, storedValue);
                        if (storedValue != null && context.IsParameterGuidBlob(name))
                        {
                            sqliteParameter.SqliteType = SqliteType.Blob;
                        }
                        _parametersCondition[name] = sqliteParameter;
                    }
                }
                return $"UPDATE {Table.TableName} SET {assignedUpdateFields} WHERE {whereClause}";
            }

            // Designed to be reused for multiple rows, returns count of rows affected
            public int Update(bool suppressLog = false)
            {
                var startTime = ElapsedTimer.StartNew();

                // First call only: the SQL is fixed from the fields set so far, and the parameter
                // objects are attached once. Later calls see new values because SetParameter
                // changes these same objects.
                if (_sqliteCommandNotReturning == null)
                {
                    var sqlCommand = _connection.CreateCommand();
                    sqlCommand.CommandText = GetUpdateSQL();
                    _sqliteCommandNotReturning = sqlCommand;

                    foreach (var parm in _parametersValue.Values)
                    {
                        sqlCommand.Parameters.Add(parm);
                    }
                    foreach (var parm in _parametersCondition.Values)
                    {
                        sqlCommand.Parameters.Add(parm);
                    }
                }

                // Set on every run, so a reused command joins whatever transaction is open on the
                // connection now, or none.
                var currentTransaction = SqliteConnectionSideLogging.GetCurrentTransaction(_connection);
                if (currentTransaction != null)
                {
                    _sqliteCommandNotReturning.Transaction = currentTransaction;
                }
                else
                {
                    _sqliteCommandNotReturning.Transaction = null;
                }

                var execStartTime = ElapsedTimer.StartNew();
                int rowsAffected = _sqliteCommandNotReturning.ExecuteNonQuery();
                // Logs the command text with its timings and then each parameter, showing DBNull
                // or null as "(NULL)".
                if (!suppressLog)
                {
                    var elapsedPrepareTime = startTime.Elapsed();
                    var elapsedExecTime = execStartTime.Elapsed();

                    var startLogTime = ElapsedTimer.StartNew();

                    SqliteConnectionSideLogging.SideLog(_connection, $"Executed prepared statement " + _sqliteCommandNotReturning.CommandText + $" prepTime={elapsedExecTime.TotalMilliseconds}ms totalMs={elapsedPrepareTime.TotalMilliseconds}ms");
                    foreach (SqliteParameter parm in _sqliteCommandNotReturning.Parameters)
                    {
                        SqliteConnectionSideLogging.SideLog(_connection, "    - " + parm.ParameterName + ": " + ((parm.Value == DBNull.Value) ? "(NULL)" : ((parm.Value == null) ? "(NULL)" : ObjectDumper.DumpObjectToString(parm.Value))));
                    }

                    var logTime = startLogTime.Elapsed();
                    SqliteConnectionSideLogging.SideLog(_connection, $"(InsertObject method took {logTime.TotalMilliseconds}ms)");
                }
                return rowsAffected;
            }

            /// <summary>
            /// Only a command built by Update exists to dispose; parameters not yet attached are
            /// left alone.
            /// </summary>
            public void Dispose()
            {
                _sqliteCommandNotReturning?.Dispose();
            }
        }

        /// <summary>
        /// Builds one INSERT ... RETURNING command on the first Insert and reuses it for later
        /// rows, which must all set the same columns.
        /// </summary>
        class Inserter : IInserter
        {
            private readonly SqliteConnection _connection;
            private SqliteTransaction _prevTransaction;

            private readonly HashSet<string> _unassignedFields;
            private readonly HashSet<string> _assignedFields;

            private Dictionary<string, SqliteParameter> _parameters = new Dictionary<string, SqliteParameter>();
            private SqliteCommand _sqliteCommand;

            public Inserter(SqliteTableDef table, SqliteConnection connection)
            {
                _connection = connection;
                Table = table;
                _unassignedFields = new HashSet<string>(
                     table.NonIDColumns.Select((c) => c.ColumnName)
                );
                _assignedFields = new HashSet<string>();
            }

            public SqliteTableDef Table { get; }

            private void SetParameter(string name, object storedValue, bool isGuidBlob)
            {
                string name2 = "@" + name;
                if (_parameters.TryGetValue(name2, out var parm))
                {
                    parm.Value = storedValue ?? DBNull.Value;
                }
                else
                {
                    parm = new SqliteParameter(name2, storedValue ?? DBNull.Value);
                    if (storedValue != null && isGuidBlob)
                    {
                        parm.SqliteType = SqliteType.Blob;
                    }
                    _parameters[name2] = parm;
                }
            }

            public void NoteTransaction(SqliteTransaction transaction)
            {
                _prevTransaction = transaction;
            }
            public bool IsSafeToReuseWithTransaction(SqliteTransaction transaction)
            {
                return ReferenceEquals(_prevTransaction, transaction);
            }

            /// <summary>
            /// As in the Updater, columns are recorded only before the command exists, so later
            /// rows can only rebind values for columns from the first row.
            /// </summary>
            public void Set(params SqliteTableFieldValue[] values)
            {
                bool sqlCommandAlreadyExists = _sqliteCommand != null;
                foreach (var value in values)
                {
                    string columnName = value.ColumnDef.ColumnName;
                    if (!sqlCommandAlreadyExists)
                    {
                        _unassignedFields.Remove(columnName);
                        _assignedFields.Add(columnName);
                    }
                    SetParameter(columnName, value.StoredValue, value.ColumnDef.IsGuidBlob);
                }
            }

            public string GetInsertSQL(SqliteTableIndexDef onConflictUpdateIndex = null, bool onConflictWithIDColumnUpdate = false)
            {
                string assignedFieldNames = string.Join(", ", _assignedFields);
                string assignedFieldParameterNames = string.Join(", ", _assignedFields.Select((f) => "@" + f));
                string onConflict = string.Empty;
                if (onConflictWithIDColumnUpdate)
                {
                    onConflict = $"ON CONFLICT({Table.IDColumn}) DO UPDATE SET " + string.Join(", ", _assignedFields.Select((f) => f + "=@" + f));
                }
                else if (onConflictUpdateIndex != null)
                {
                    var index = onConflictUpdateIndex;
                    onConflict = $"ON CONFLICT(" + index.OnConflictColumnNames + ") DO UPDATE SET " + string.Join(", ", _assignedFields.Select((f) => f + "=@" + f));
                }
                string sql = $@"INSERT INTO {Table.TableName} ({assignedFieldNames}) VALUES ({assignedFieldParameterNames}) {onConflict} RETURNING {Table.IDColumn}";
                return sql;
            }

            // Designed to be reused for multiple rows (all with the same fields), returns new ID
            public long Insert(SqliteTableIndexDef onConflictUpdateIndex = null, bool suppressLog = false, bool onConflictWithIDColumnUpdate = false)
            {
                var startTime = ElapsedTimer.StartNew();

                // The conflict options shape the SQL only here, on the first call; values passed
                // to later calls are ignored.
                if (_sqliteCommand == null)
                {
                    var sqlCommand = _connection.CreateCommand();
                    sqlCommand.CommandText = GetInsertSQL(onConflictUpdateIndex, onConflictWithIDColumnUpdate);
                    _sqliteCommand = sqlCommand;

                    foreach (var parm in _parameters.Values)
                    {
                        sqlCommand.Parameters.Add(parm);
                    }
                }

                var currentTransaction = SqliteConnectionSideLogging.GetCurrentTransaction(_connection);
                if (currentTransaction != null)
                {
                    _sqliteCommand.Transaction = currentTransaction;
                }
                else
                {
                    _sqliteCommand.Transaction = null;
                }

                var execStartTime = ElapsedTimer.StartNew();
                // RETURNING yields the row's ID as the scalar result, which the cast turns into a
                // long.
                long newID = (long)_sqliteCommand.ExecuteScalar();
                if (!suppressLog)
                {
                    var elapsedPrepareTime = startTime.Elapsed();
                    var elapsedExecTime = execStartTime.Elapsed();

                    SqliteConnectionSideLogging.SideLog(_connection, $"Executed prepared statement " + _sqliteCommand.CommandText + $" prepTime={elapsedExecTime.TotalMilliseconds}ms totalMs={elapsedPrepareTime.TotalMilliseconds}ms");
                    foreach (SqliteParameter parm in _sqliteCommand.Parameters)
                    {
                        SqliteConnectionSideLogging.SideLog(_connection, "    - " + parm.ParameterName + ": " + ((parm.Value == DBNull.Value) ? "(NULL)" : ((parm.Value == null) ? "(NULL)" : ObjectDumper.DumpObjectToString(parm.Value))));
                    }
                }
                return newID;
            }

            public void Dispose()
            {
                _sqliteCommand?.Dispose();
            }
        }

        /// <summary>
        /// Runs the action on this table and returns it, so configuration can be chained onto
        /// construction.
        /// </summary>
        public SqliteTableDef Configure(Action<SqliteTableDef> action)
        {
            action.Invoke(this);
            return this;
        }
    }
    
    /// <summary>
    /// Builds a table from a tuple of column definitions and keeps the tuple, so callers reach each
    /// typed column through Columns.
    /// </summary>
    public class SqliteTableDefine<TTuple>
        where TTuple : IStructuralEquatable, IStructuralComparable, System.Runtime.CompilerServices.ITuple
    {
        private readonly TTuple _columns;
        private readonly SqliteTableDef _def;
        public SqliteTableDefine(string tableName, string idColumnName, TTuple columns)
        {
            _columns = columns;
            _def = new SqliteTableDef(tableName, idColumnName);
            // SqliteTableDef has one Add method, so looking it up by name alone is unambiguous; it
            // is closed over each column's value type below.
            var method = _def.GetType().GetMethod(nameof(_def.Add));
            // Items are read by position, so columns are added in tuple order; null items are
            // skipped.
            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i];
                if (column == null)
                {
                    continue;
                }
                var columnType = column.GetType();
                // Only objects whose runtime type is exactly a constructed SqliteTableColumnDef<T>
                // are added; any other item is silently passed over.
                if (columnType.IsConstructedGenericType && columnType.GetGenericTypeDefinition() == typeof(SqliteTableColumnDef<>))
                {
                    var valueType = columnType.GetGenericArguments().First();
                    var target = method.MakeGenericMethod(valueType);
                    target.Invoke(_def, new[] { column } );
                }
            }
        }

        public static SqliteTableDefine<TTuple> Create(string tableName, string idColumnName, TTuple columns)
        {
            return new SqliteTableDefine<TTuple>(tableName, idColumnName, columns);
        }

        public SqliteTableDef Table => _def;
        public SqliteTableColumnDef IDColumn => _def.IDColumn;
        public TTuple Columns => _columns;
    }
}
