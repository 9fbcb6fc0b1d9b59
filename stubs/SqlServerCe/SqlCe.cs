// Stand-in for SQL Server Compact (not served on NuGet): the members the project calls, working on SQLite files
// named by the connection string's "Data Source". Written from the project's callers.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            SQLiteConnection.CreateFile(new SQLiteConnectionStringBuilder(_connectionString).DataSource);
        }

        public void Shrink()
        {
            using (var connection = new SQLiteConnection(_connectionString))
            using (var command = new SQLiteCommand("VACUUM", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        public SqlCeParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override object Value { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override int Size { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }

    public abstract class SqlCeResultSet : DbDataReader
    {
    }
}
