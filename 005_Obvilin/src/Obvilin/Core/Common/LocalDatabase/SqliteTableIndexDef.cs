/*
 * Builds a CREATE INDEX statement for one table from an ordered list of columns, each with its own
 * direction, plus an optional single value condition that makes the index partial. The index name
 * and the SQL are both recomputed from the current column list on each read, so all columns must
 * be added through AddColumn before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Core.Common.LocalDatabase
{
    public class SqliteTableIndexDef
    {
        private SqliteTableDef _table;
        private readonly bool _unique;
        private SqliteTableFieldConditionValue _condition;
        private List<(SqliteTableColumnDef column, bool ascending)> _fields { get; } = new List<(SqliteTableColumnDef column, bool ascending)>();

        public SqliteTableIndexDef(SqliteTableDef table, bool unique)
        {
            _table = table;
            _unique = unique;
        }

        public void AddColumn(SqliteTableColumnDef column, bool ascending)
        {
            if (!_table.NonIDColumns.Contains(column) && _table.IDColumn != column)
                // for ID, allowed because we KNOW it's unique and it may appear to the user to be a normal (i.e., 'non-ID') column
                throw new ArgumentException("Column " + column.ColumnName + " is not part of the table or is the id.");

            // Each column may appear only once, and a repeat throws even if it has a different
            // direction.
            if (_fields.Any(f => f.column == column))
                throw new ArgumentException("Cannot add column " + column.ColumnName + " twice");

            _fields.Add((column, ascending));
        }

        public string OnConflictColumnNames => string.Join(", ", _fields.Select(f => f.column));

        /// <summary>
        /// Example: a unique index on table Items over Name ascending, then Date descending, gives
        /// Items_UNIQUE_Name_ASC_Date_DESC.
        /// </summary>
        public string CalculatedIndexName => _table.TableName + "_" + (_unique ? "UNIQUE_" : string.Empty) + string.Join("_", _fields.Select(f => f.column.ColumnName + (f.ascending ? "_ASC" : "_DESC")));

        public string ToCreateSQL(bool ifNotExists)
        {
            string indexName = CalculatedIndexName;

            // The WHERE clause is rendered with a throwaway context marked for index creation, so
            // values are written into the SQL text instead of being claimed as parameters that
            // would never be bound.
            return ("CREATE " + (_unique ? "UNIQUE " : string.Empty) + "INDEX " + (ifNotExists ? " IF NOT EXISTS " : string.Empty) + " " + indexName + " ON " + _table.TableName + "(" +
                string.Join(", ", _fields.Select(f => f.column.ColumnName + " " + (f.ascending ? "ASC" : "DESC"))) + ")" +
                (_condition == null ? string.Empty : " WHERE " + _condition.ProduceSQL(new SqliteTableFieldConditionContext(forCreateIndex: true))));
        }

        /// <summary>
        /// Replaces any earlier condition, and passing null removes the WHERE clause.
        /// </summary>
        public void SetCondition(SqliteTableFieldConditionValue condition)
        {
            _condition = condition;
        }
    }
}
