/*
 * Connection extension helpers that query sqlite_master and table_info and issue CREATE TABLE and
 * ALTER TABLE ADD statements. The existence checks bind their names as parameters. Table, column,
 * type and definition text are concatenated into the SQL exactly as given. CreateTableIfNotExists
 * checks TableExists first and reports whether it created the table.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SQLiteTableExtensions
    {
        /// <summary>
        /// Accepts a name that starts with a letter or underscore and continues with letters,
        /// digits or underscores, e.g. order_items but not 2items or my-table.
        /// </summary>
        static readonly Regex _tableName = new Regex(@"^[A-Za-z_][0-9A-Za-z_]*$");

        public static bool CreateTableIfNotExists(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName, string definition)
        {
            if (!TableExists(sqliteConnection, tableName))
            {
                // definition is appended verbatim, so it must carry the parenthesised column list.
                sqliteConnection.Execute("CREATE TABLE " + tableName + " " + definition);
                return true;
            }
            return false;
        }

        public static bool AddColumn(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName, string columnName, string type, bool isNullable, long? defaultValue = null)
        {
            // Example: ("t", "n", "integer", false, 5) runs ALTER TABLE t ADD n integer NOT NULL
            // DEFAULT 5, with the number formatted in the invariant culture. SQLite requires a
            // non-null default for a NOT NULL added column. Returns true whenever Execute does not
            // throw.
            sqliteConnection.Execute("ALTER TABLE " + tableName + " ADD " + columnName + " " + type + " " + (isNullable ? "NULL" : "NOT NULL") + (defaultValue.HasValue ? " DEFAULT " + defaultValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty));
            return true;
        }

        public static bool AddColumn(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName, string columnName, string type, bool isNullable, string? defaultValue = null)
        {
            // The default is wrapped in double quotes with any embedded double quote doubled, so
            // a"b becomes DEFAULT "a""b".
            sqliteConnection.Execute("ALTER TABLE " + tableName + " ADD " + columnName + " " + type + " " + (isNullable ? "NULL" : "NOT NULL") + (defaultValue != null ? " DEFAULT \"" + defaultValue.Replace("\"", "\"\"") + "\"" : string.Empty));
            return true;
        }

        public static IReadOnlyList<(string name, string type, bool notNull)>? GetColumns(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName)
        {
            if (!_tableName.IsMatch(tableName))
            {
                return null;
            }

            var columns = new List<(string name, string type, bool notNull)>();

            using (var reader = sqliteConnection.ExecuteReader("pragma table_info(" + tableName + ");"))
            {
                while (reader.Read())
                {
                    columns.Add((
                        reader.GetString(reader.GetOrdinal("name")),
                        reader.GetString(reader.GetOrdinal("type")),
                        reader.GetInt32(reader.GetOrdinal("notnull")) == 1));
                }
                return columns;
            }
        }

        public static bool TableExists(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName)
        {
            const string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name;";

            var result = sqliteConnection.ExecuteScalar<string>(sql, new
            {
                name = tableName,
            });
            // ExecuteScalar yields null when no table matches, so a missing table compares unequal
            // and gives false.
            return (result == tableName);
        }

        public static bool TableIndexExists(this Microsoft.Data.Sqlite.SqliteConnection sqliteConnection, string tableName, string indexName)
        {
            const string sql = "SELECT name FROM sqlite_master WHERE type='index' AND name=@name AND tbl_name=@tableName;";

            var result = sqliteConnection.ExecuteScalar<string>(sql, new
            {
                name = indexName,
                tableName = tableName,
            });
            // Matches only an index of that name on tableName; an index with the same name on
            // another table gives false.
            return (result == indexName);
        }
    }
}
