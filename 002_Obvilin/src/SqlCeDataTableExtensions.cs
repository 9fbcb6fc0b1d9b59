using System;
using System.Data;
using System.Data.SqlServerCe;

/// <summary>
/// Extension methods that extend SqlCeResultSet to create DataTable objects.
/// </summary>
public static class SqlCeDataTableExtensions
{
    /// <summary>
    /// Produces a new DataTable containing all of the rows in the result set.
    /// </summary>
    public static DataTable ToDataTable(this SqlCeResultSet set)
    {
        // Columns copy the result set's names and field types, so cell values need no conversion.
        if (set == null) throw new ArgumentNullException("set");
        DataTable ret = new DataTable();

        for (int i = 0; i < set.FieldCount; i++)
        {
            ret.Columns.Add(set.GetName(i), set.GetFieldType(i));
        }

        // Reads from the set's current position onward; rows already read are not included. An
        // empty set gives a table with columns but no rows.
        while (set.Read())
        {

            DataRow row = ret.NewRow();
            for (int i = 0; i < set.FieldCount; i++)
            {
                // Name-to-ordinal lookup gives back i unless column names repeat, in which case
                // the first matching column is read.
                int ordinal = set.GetOrdinal(set.GetName(i));
                row[i] = set.GetValue(ordinal);
            }
            ret.Rows.Add(row);
        }

        return ret;
    }

    /// <summary>
    /// Extension method that provides the ability to stream rows from a SqlCeResultSet
    /// into a caller-defined action.
    /// </summary>
    /// <param name="set">The result set to stream</param>
    /// <param name="rowAction">The action to invoke for each row.</param>
    public static void StreamRows(this SqlCeResultSet set, Action<DataRow> rowAction)
    {
        if (set == null) throw new ArgumentNullException("set");

        // The table only gives the row its schema and is disposed when streaming ends.
        using (DataTable tableStructure = new DataTable())
        {
            for (int i = 0; i < set.FieldCount; i++)
            {
                tableStructure.Columns.Add(set.GetName(i), set.GetFieldType(i));
            }

            // One DataRow is reused for every record; rowAction must copy any values it keeps,
            // because the next read overwrites them.
            DataRow row = tableStructure.NewRow();
            while (set.Read())
            {
                for (int i = 0; i < set.FieldCount; i++)
                {
                    int ordinal = set.GetOrdinal(set.GetName(i));
                    row[i] = set.GetValue(ordinal);
                }

                // The row is never added to the table, so its values live only in this shared
                // instance.
                rowAction(row);
            }
        }
    }
}
