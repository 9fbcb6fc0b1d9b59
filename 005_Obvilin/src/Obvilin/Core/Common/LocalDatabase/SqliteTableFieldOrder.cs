/*
 * Describes one ORDER BY term as a column plus a direction. ProduceSQL writes the column name
 * followed by ASC for Ascending and DESC for any other direction, e.g. Name DESC, and claims
 * nothing from the context. Validate only checks that the column belongs to the table, the same
 * test the value condition uses.
 */
namespace Obvilin.Core.Common.LocalDatabase
{
    /// <summary>
    /// The order direction.
    /// </summary>
    /// <seealso cref="Obvilin.Core.Common.LocalDatabase.SqliteTableFieldCondition" />
    public class SqliteTableFieldOrder
    {
        private readonly SqliteTableColumnDef _column;
        private readonly SqliteOrderDirection _direction;

        public SqliteTableFieldOrder(SqliteTableColumnDef column, SqliteOrderDirection direction)
        {
            _column = column;
            _direction = direction;
        }

        public SqliteTableColumnDef Column => _column;
        public SqliteOrderDirection Direction => _direction;

        public string ProduceSQL(SqliteTableFieldConditionContext context)
        {
            // don't need context, just here for pattern matching

            return Column.ColumnName + " " + (_direction == SqliteOrderDirection.Ascending ? "ASC" : "DESC");
        }

        public bool Validate(SqliteTableDef table)
        {
            return table.IsColumnAssociated(Column);
        }
    }
}
