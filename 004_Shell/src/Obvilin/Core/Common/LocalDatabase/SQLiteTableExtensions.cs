/*
 * Dapper helpers on a SqliteConnection that create tables, add columns and read schema details.
 * Most of them build SQL by concatenating the given names, while the two existence checks pass
 * names as parameters against sqlite_master.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

namespace Obvilin.Core.Common.LocalDatabase;

public static class SQLiteTableExtensions
{
    /// <summary>
    /// Matches only a whole string of one or more word characters: "t_1" matches, while "a b" and
    /// "t;" do not.
    /// </summary>
    private static readonly Regex _tableName = new Regex(@"^[\w]+$");

    /// <summary>
    /// Returns true only when it created the table; an existing table is left as it is.
    /// </summary>
    public static bool CreateTableIfNotExists(this SqliteConnection sqliteConnection, string tableName, string definition)
    {
        if (!TableExists(sqliteConnection, tableName))
        {
            sqliteConnection.Execute("CREATE TABLE " + tableName + " " + definition);

            return true;
        }

        return false;
    }

    /// <summary>
    /// With ("T", "c", "INTEGER", false, 0) this runs "ALTER TABLE T ADD c INTEGER NOT NULL DEFAULT
    /// 0"; it always returns true.
    /// </summary>
    public static bool AddColumn(this SqliteConnection sqliteConnection, string tableName, string columnName, string type, bool isNullable, long? defaultValue = null)
    {
        sqliteConnection.Execute($"ALTER TABLE {tableName} ADD {columnName} {type} " + (isNullable ? "NULL" : "NOT NULL") + (defaultValue is not null ? ($" DEFAULT {defaultValue.Value.ToString(CultureInfo.InvariantCulture)}") : ""));

        return true;
    }

    /// <summary>
    /// Single quotes in the default are doubled, so O'Neil becomes DEFAULT 'O''Neil'.
    /// </summary>
    public static bool AddColumn(this SqliteConnection sqliteConnection, string tableName, string columnName, string type, bool isNullable, string? defaultValue = null)
    {
        sqliteConnection.Execute($"ALTER TABLE {tableName} ADD {columnName} {type} " + (isNullable ? "NULL" : "NOT NULL") + (defaultValue is not null ? ($" DEFAULT '" + defaultValue.Replace("'", "''") + "'") : ""));

        return true;
    }

    /// <summary>
    /// A name failing the regex gives null rather than a list; table_xinfo also lists hidden
    /// columns, and isNullable is true when notnull is 0.
    /// </summary>
    public static IReadOnlyList<(string columnName, string type, bool isNullable)> GetColumns(this SqliteConnection sqliteConnection, string tableName)
    {
        if (!_tableName.IsMatch(tableName))
        {
            return null!;
        }

        using var reader = sqliteConnection.ExecuteReader($"PRAGMA table_xinfo({tableName});");

        var list = new List<(string columnName, string type, bool isNullable)>();

        while (reader.Read())
        {
            list.Add((reader.GetString(reader.GetOrdinal("name")), reader.GetString(reader.GetOrdinal("type")), reader.GetInt32(reader.GetOrdinal("notnull")) == 0));
        }

        return list;
    }

    public static bool TableExists(this SqliteConnection sqliteConnection, string tableName)
    {
        // ExecuteScalar yields null when no row matches, so the comparison is false.
        return sqliteConnection.ExecuteScalar<string>("select name from sqlite_master where type='table' and name=@name", new { name = tableName }) == tableName;
    }

    public static bool TableIndexExists(this SqliteConnection sqliteConnection, string tableName, string indexName)
    {
        // Checks whether indexName appears anywhere in the table's CREATE statement; LIKE ignores
        // ASCII case, and any % or _ in indexName acts as a wildcard.
        return sqliteConnection.ExecuteScalar<string>("select name from sqlite_master where type='table' and name=@name and sql like '%' || @indexName || '%'", new { name = tableName, indexName }) == tableName;
    }
}
