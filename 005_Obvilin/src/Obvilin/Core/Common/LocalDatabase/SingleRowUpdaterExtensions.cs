/*
 * Treats a table as holding at most one row. UpdateOnlyRow reads the ID column, inserts the given
 * values when no row comes back, and otherwise updates the row with that ID.
 */
using Dapper;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SingleRowUpdaterExtensions
    {
        // Updates the only row in this table, using it's only index.
        public static void UpdateOnlyRow(this SqliteTableDef table, SqliteConnection connection, params SqliteTableFieldValue[] setValues)
        {
            var getRowid = $"select {table.IDColumn} from {table};";
            // The ID lookup runs inside the transaction the connection reports as current, so it
            // sees rows written earlier in that transaction.
            var transaction = SqliteConnectionSideLogging.GetCurrentTransaction(connection);
            // If several rows exist, ExecuteScalar returns the first row's ID, and only that row
            // is updated.
            var rowid = connection.ExecuteScalar<long?>(getRowid, null, transaction);

            if (!rowid.HasValue)
            {
                // no row exists, insert
                using (var inserter = table.GetInserter(connection))
                {
                    inserter.Set(setValues);
                    inserter.Insert();
                }
            }
            else
            {
                // row already exists, update
                using (var updater = table.GetUpdater(connection))
                {
                    updater.SetCondition(table.IDColumn.Value(rowid.Value));
                    updater.SetUpdateValues(setValues);
                    updater.Update();
                }
            }
        }
    }
}
