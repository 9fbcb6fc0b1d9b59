/*
 * Helper for a table expected to hold one row: it reads the first id it finds, inserts the given
 * values when there is none, and otherwise updates the row with that id.
 */
using System.Runtime.CompilerServices;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SingleRowUpdaterExtensions
    {
        public static void UpdateOnlyRow(this SqliteTableDef table, SqliteConnection connection, params SqliteTableFieldValue[] setValues)
        {
            var idQuery = $"SELECT {table.IDColumn} FROM {table}";

            var transaction = connection.GetCurrentTransaction();

            // Runs inside the transaction returned by GetCurrentTransaction; with no ORDER BY and
            // several rows, whichever id SQLite returns first is the one updated.
            var id = connection.ExecuteScalar<long?>(idQuery, null, transaction);
            if (!id.HasValue)
            {
                using (var inserter = table.GetInserter(connection))
                {
                    inserter.Set(setValues);
                    inserter.Insert();
                }
            }
            else
            {
                using var updateQueryBuilder = table.GetUpdater(connection);

                updateQueryBuilder.SetCondition(table.IDColumn.Value(id.Value));
                updateQueryBuilder.SetUpdateValues(setValues);

                updateQueryBuilder.Update();
            }
        }

    }
}
