using System;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;

#nullable enable

/// <summary>
///   Contains helper methods for <see cref="T:System.Data.SqlServerCe.SqlCeResultSet"/>.
/// </summary>
public static class SqlCeResultSetExtensions
{
    /// <summary>
    ///    Creates a table with the schema of the specified result set and all
    ///    the data from the result set.
    /// </summary>
    /// <param name="resultSet">The result set.</param>
    /// <returns>A table with the same schema and data as the result set.</returns>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="resultSet"/> is <see langword="null"/>.
    /// </exception>

    public static DataTable ToDataTable(this SqlCeResultSet resultSet)
    {
        if (resultSet is null)
            throw new ArgumentNullException(nameof(resultSet));

        var table = new DataTable();

        for (var columnNumber = 0; columnNumber < resultSet.FieldCount; columnNumber++)
        {
            // DataTable rejects duplicate column names, so a result set that repeats a name throws
            // here.
            table.Columns.Add(resultSet.GetName(columnNumber),
                resultSet.GetFieldType(columnNumber));
        }

        // Reads from the result set's current position to the end. An empty set yields a table
        // with columns but no rows.
        while (resultSet.Read())
        {
            var row = table.NewRow();

            for (var columnNumber = 0; columnNumber < resultSet.FieldCount; columnNumber++)
            {
                var ordinal = resultSet.GetOrdinal(resultSet.GetName(columnNumber));
                row[columnNumber] = resultSet.GetValue(ordinal);
            }
            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    ///   Creates a table with the schema of the specified result set, and enumerates its records.
    /// </summary>
    /// <param name="resultSet">The result set.</param>
    /// <param name="callback">Called with a row holding the values of each record.</param>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="resultSet"/> is <see langword="null"/>.
    /// </exception>

    public static void ForEachRow(this SqlCeResultSet resultSet, Action<DataRow> callback)
    {
        if (resultSet is null)
            throw new ArgumentNullException(nameof(resultSet));

        // The table exists only to give the row its schema and is disposed on return. No callback
        // runs when the set is empty.
        using var table = new DataTable();

        for (var columnNumber = 0; columnNumber < resultSet.FieldCount; columnNumber++)
        {
            table.Columns.Add(resultSet.GetName(columnNumber),
                resultSet.GetFieldType(columnNumber));
        }

        var row = table.NewRow();
        while (resultSet.Read())
        {
            for (var columnNumber = 0; columnNumber < resultSet.FieldCount; columnNumber++)
            {
                var ordinal = resultSet.GetOrdinal(resultSet.GetName(columnNumber));
                row[columnNumber] = resultSet.GetValue(ordinal);
            }
            callback(row);
        }
    }
}
