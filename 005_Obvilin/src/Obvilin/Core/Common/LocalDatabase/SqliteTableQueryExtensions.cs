/*
 * Extension methods that build queries on a table definition and run row-level writes over a
 * SqliteConnection. The two upsert overloads first check that every condition column and value
 * column belongs to the table. They then run a select filtered by the condition and choose the
 * updater or the inserter by whether it reports any row. DeleteWhere builds and executes its SQL
 * directly: it validates the condition, renders it against a fresh context and binds each claimed
 * parameter on the command. The other helpers only construct SqliteTableSelectQuery objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SqliteTableQueryExtensions
    {
        public static SqliteTableSelectQuery Select(this SqliteTableDef table, params SqliteTableColumnDef[] columns)
        {
            return new SqliteTableSelectQuery(table, columns);
        }

        /// <summary>
        /// An upsert keyed on a single value condition. The condition's field serves as the update
        /// filter and, on insert, is also set as an extra value alongside values.
        /// </summary>
        public static long InsertOrUpdateIfAlreadyExists(this SqliteTableDef table, SqliteConnection conn, SqliteTableFieldConditionValue conditionValue, params SqliteTableFieldValue[] values)
        {
            // A condition with no FieldValue, such as one built by the IN constructor, is refused
            // here.
            if (conditionValue.FieldValue == null)
                throw new ArgumentException("Passed field value was not itself a field value.", nameof(conditionValue));


            var field = conditionValue.FieldValue;
            if (!table.IsColumnAssociated(field.ColumnDef))
                throw new ArgumentException($"Passed field {field.ColumnDef} was not associated with the table {table}");

            // An empty values array is refused before any query runs.
            if (values.Length == 0)
                throw new ArgumentException("Must pass at least one value to be inserted");

            foreach (var value in values)
            {
                if (!table.IsColumnAssociated(value.ColumnDef))
                    throw new ArgumentException($"Passed field {value.ColumnDef} was not associated with the table {table}");
            }

            // Only the condition column is selected, and the result is used just to test for a
            // matching row.
            if (table.Select(field.ColumnDef).Where(conditionValue).Any(conn))
            {
                using (var u = table.GetUpdater(conn))
                {
                    // Only the field value is handed to the updater; the operator held by
                    // conditionValue is not passed along.
                    u.SetCondition(conditionValue.FieldValue);
                    u.SetUpdateValues(values);
                    return u.Update();
                }
            }
            else
            {
                using (var i = table.GetInserter(conn))
                {
                    // The key field is set first so that a new row carries it along with values.
                    i.Set(conditionValue.FieldValue);
                    i.Set(values);
                    return i.Insert();
                }
            }
        }

        /// <summary>
        /// Walks an And/Or/Not tree down to its value leaves, throwing for any IN leaf or any
        /// column outside the table. It gathers each leaf's column into columnsToUse, where
        /// duplicates collapse in the HashSet.
        /// </summary>
        private static void VisitAllConditionsMustBeInTableAndNotIN(SqliteTableDef table, SqliteTableFieldCondition condition, HashSet<SqliteTableColumnDef> columnsToUse)
        {
            switch (condition)
            {
                case SqliteTableFieldConditionAnd and:
                    foreach (var condition2 in and.Conditions)
                        VisitAllConditionsMustBeInTableAndNotIN(table, condition2, columnsToUse);
                    break;

                case SqliteTableFieldConditionNot not:
                    VisitAllConditionsMustBeInTableAndNotIN(table, not.Condition, columnsToUse);
                    break;

                case SqliteTableFieldConditionOr or:
                    foreach (var condition2 in or.Conditions)
                        VisitAllConditionsMustBeInTableAndNotIN(table, condition2, columnsToUse);
                    break;

                case SqliteTableFieldConditionValue value:
                    var inColumn = value.InClauseColumnDef;
                    // An IN leaf anywhere in the tree aborts the whole upsert before a query runs.
                    if (inColumn != null)
                        throw new ArgumentException($"Condition value has an IN clause, that clause uses column {inColumn.AssociatedTable}.{inColumn.ColumnName}, but IN clause conditions cannot be used with value updaters.");

                    var field = value.FieldValue;
                    if (field != null)
                    {
                        // don't use 'in' clauses

                        if (!table.IsColumnAssociated(field.ColumnDef))
                            throw new ArgumentException($"Passed field {field.ColumnDef} was not associated with the table {table}");

                        columnsToUse.Add(field.ColumnDef);
                    }
                    break;

                // Any condition subclass other than the four handled above is refused.
                default:
                    throw new ArgumentOutOfRangeException(nameof(condition));
            }
        }

        /// <summary>
        /// An upsert for a condition tree. Unlike the single-value overload, it does not add
        /// condition values on insert, so a caller who wants the new row to match the condition
        /// must include those values in the array.
        /// </summary>
        public static long InsertOrUpdateIfAlreadyExists(this SqliteTableDef table, SqliteConnection conn, SqliteTableFieldCondition condition, params SqliteTableFieldValue[] valuesIncludingConditionValuesWhenInserted)
        {
            var conditionColumns = new HashSet<SqliteTableColumnDef>();
            VisitAllConditionsMustBeInTableAndNotIN(table, condition, conditionColumns);

            if (valuesIncludingConditionValuesWhenInserted.Length == 0)
                throw new ArgumentException("Must pass at least one value (plus condition column values if inserting)");

            foreach (var value in valuesIncludingConditionValuesWhenInserted)
            {
                if (!table.IsColumnAssociated(value.ColumnDef))
                    throw new ArgumentException($"Passed field {value.ColumnDef} was not associated with the table {table}");
            }

            // Selects the gathered condition columns only to test whether any row matches.
            if (table.Select(conditionColumns.ToArray()).Where(condition).Any(conn))
            {
                // The whole condition is passed as is, so And/Or/Not trees reach the updater
                // unchanged.
                var u = table.GetUpdater(conn);
                u.SetCondition(condition);
                u.SetUpdateValues(valuesIncludingConditionValuesWhenInserted);
                return u.Update();
            }
            else
            {
                var i = table.GetInserter(conn);
                i.Set(valuesIncludingConditionValuesWhenInserted);
                return i.Insert();
            }
        }

        public static SqliteTableSelectQuery SelectAllFields(this SqliteTableDef table)
        {
            return new SqliteTableSelectQuery(table, table.AllIDAndNonIDColumns);
        }

        public class AdHocNamedSubQuery
        {
            public AdHocNamedSubQuery(string asName, string subQuery)
            {
                AsName = asName;
                SubQuery = subQuery;
            }

            public string AsName { get; }
            public string SubQuery { get; }
        }

        /// <summary>
        /// Returns a new query built from the existing one plus a named sub-query; the original
        /// query object is passed in, not modified here.
        /// </summary>
        public static SqliteTableSelectQuery AddAdHocField(this SqliteTableSelectQuery query, string asName, string subQuery)
        {
            return new SqliteTableSelectQuery(query, new AdHocNamedSubQuery(asName, subQuery));
        }

        /// <summary>
        /// If the specific query matches a row
        /// </summary>
        /// <param name="conn">The conn</param>
        /// <returns></returns>
        public static bool Any(this SqliteTableDef table, SqliteConnection conn, SqliteTableFieldCondition condition)
        {
            return table.SelectAllFields().Where(condition).Any(conn);
        }

        /// <summary>
        /// Delete absolutely all rows in this table.
        /// </summary>
        /// <param name="conn"></param>
        /// <returns>The number of deleted rows.</returns>
        public static int DeleteAbsolutelyAllRows(this SqliteTableDef table, SqliteConnection conn)
        {
            // This may be inefficient in SQLite. When deleting all rows, using a DELETE FROM clause with no condition is optimized in SQLite.
            return table.DeleteWhere(conn, table.IDColumn.Gt(0));
        }

        /// <summary>
        /// The condition is validated before anything else. Its SQL, rendered against a throwaway
        /// context, is used only for the error message.
        /// </summary>
        public static int DeleteWhere(this SqliteTableDef table, SqliteConnection conn, SqliteTableFieldCondition condition)
        {
            if (!condition.Validate(table))
                throw new ArgumentException($"Condition {condition.ProduceSQL(new SqliteTableFieldConditionContext())} is not valid for table {table}", nameof(condition));

            using (SqliteCommand command = conn.CreateCommand())
            {
                var sql = "DELETE FROM " + table.TableName + " ";
                if (condition == null)
                    return 0;
                // A fresh context for each command makes parameter names start at @param0 and ties
                // every claimed value to this command alone.
                var context = new SqliteTableFieldConditionContext();
                var whereClause = condition.ProduceSQL(context);
                sql += "WHERE " + whereClause;
                command.CommandText = sql;
                if (context != null)
                {
                    foreach (var (name, parameterWithoutTypeIndicator) in context.Parameters)
                    {
                        // Null values are bound as DBNull.Value, since ADO.NET parameters express
                        // SQL NULL that way.
                        var named = command.Parameters.AddWithValue(name, parameterWithoutTypeIndicator ?? DBNull.Value);
                        // Columns flagged as GUID blobs are forced to the Blob type, while null
                        // values keep the default type.
                        if (parameterWithoutTypeIndicator != null && context.IsParameterGuidBlob(name))
                            named.SqliteType = SqliteType.Blob;
                    }
                }
                // Returns the number of rows the DELETE affected.
                return command.ExecuteNonQuery();
            }
        }
    }
}
