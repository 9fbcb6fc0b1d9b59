/*
 * A leaf condition that compares one column with a value, or tests one column against a list of
 * values with IN. The constructor used fixes the shape: the list form sets InClauseColumnDef and
 * InClauseFieldValues and leaves FieldValue null, while the other form does the reverse.
 * ProduceSQL emits one parenthesized fragment and claims its parameters through the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Core.Common.LocalDatabase
{
    public sealed class SqliteTableFieldConditionValue : SqliteTableFieldCondition
    {
        public SqliteTableFieldConditionValue(SqliteTableFieldValue fieldValue,
                             ConditionValueOperator valueOperator = ConditionValueOperator.Equals)
        {
            // InClause is reserved for the list constructor, because this form has only a single
            // FieldValue to compare.
            if (valueOperator == ConditionValueOperator.InClause)
                throw new ArgumentException($"Unable to create a condition value with an IN clause, but not by way of an IN clause.");
            FieldValue = fieldValue;
            ValueOperator = valueOperator;
        }

        public SqliteTableFieldConditionValue(IEnumerable<SqliteTableFieldValue> inClauseParameters, SqliteTableColumnDef column)
        {
            InClauseFieldValues = inClauseParameters;
            InClauseColumnDef = column;
            ValueOperator = ConditionValueOperator.InClause;
        }

        public IEnumerable<SqliteTableFieldValue> InClauseFieldValues { get; }
        public SqliteTableColumnDef InClauseColumnDef { get; }

        public SqliteTableFieldValue FieldValue { get; }
        public ConditionValueOperator ValueOperator { get; }

        public override bool Validate(SqliteTableDef table)
        {
            // The IN form carries no FieldValue, so its column is the one checked.
            return table.IsColumnAssociated(InClauseColumnDef ?? FieldValue.ColumnDef);
        }

        public override string ProduceSQL(SqliteTableFieldConditionContext context)
        {
            // Each list value claims its own parameter. For example, values 1 and 2 on column Id
            // in a fresh context give (Id IN (@param0, @param1)).
            if (ValueOperator == ConditionValueOperator.InClause)
                return "(" + InClauseColumnDef.ColumnName + " IN (" + string.Join(", ", InClauseFieldValues.Select(v => v.IncludeParameterOrValue(context))) + "))";

            // A null value is written as IS NULL or IS NOT NULL, since comparing with NULL through
            // = or <> never yields true in SQL.
            if (ValueOperator == ConditionValueOperator.Equals && FieldValue?.ClrValue == null)
                return "(" + FieldValue.ColumnDef.ColumnName + " IS NULL)";

            if (ValueOperator == ConditionValueOperator.NotEquals && FieldValue?.ClrValue == null)
                return "(" + FieldValue.ColumnDef.ColumnName + " IS NOT NULL)";

            // The general case. For example, GreaterThan with 5 on column Age in a fresh context
            // gives (Age > @param0).
            return "(" + FieldValue.ColumnDef.ColumnName + " " + ConditionOperatorText(ValueOperator) + " " + FieldValue.IncludeParameterOrValue(context) + ")";
        }

        internal static string ConditionOperatorText(ConditionValueOperator op)
        {
            switch (op)
            {
                case ConditionValueOperator.Equals: return "=";
                case ConditionValueOperator.NotEquals: return "<>";
                case ConditionValueOperator.LessThan: return "<";
                case ConditionValueOperator.LessThanOrEquals: return "<=";
                case ConditionValueOperator.GreaterThan: return ">";
                case ConditionValueOperator.GreaterThanOrEquals: return ">=";
            }

            // InClause and any operator not listed above fall through to this throw.
            throw new ArgumentOutOfRangeException(nameof(op));
        }
    }
}
