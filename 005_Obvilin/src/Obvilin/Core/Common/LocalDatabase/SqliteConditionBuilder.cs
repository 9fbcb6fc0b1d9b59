/*
 * Composes field conditions. And and Or put the receiver first and wrap all operands in one
 * combined node. Not flips a plain equality or inequality and wraps anything else.
 */
using System;
using System.Linq;

namespace Obvilin.Core.Common.LocalDatabase
{
    public static class SqliteConditionBuilder
    {
        // And / Or
        public static SqliteTableFieldCondition And(this SqliteTableFieldCondition one, params SqliteTableFieldCondition[] more)
        {
            // Example: a.And(b, c) gives one And node over [a, b, c] rather than nested pairs.
            return new SqliteTableFieldConditionAnd(more.Prepend(one).ToArray());
        }

        public static SqliteTableFieldCondition Or(this SqliteTableFieldCondition one, params SqliteTableFieldCondition[] more)
        {
            return new SqliteTableFieldConditionOr(more.Prepend(one).ToArray());
        }

        public static SqliteTableFieldCondition Not(this SqliteTableFieldCondition v)
        {
            // Not on Equals yields NotEquals on the same field value, and the reverse. Other
            // operators, and And, Or and Not nodes, get a Not wrapper, so applying Not twice to
            // them nests two wrappers.
            if (v is SqliteTableFieldConditionValue sv)
            {
                if (sv.ValueOperator == ConditionValueOperator.Equals)
                {
                    return new SqliteTableFieldConditionValue(sv.FieldValue, ConditionValueOperator.NotEquals);
                }
                else if (sv.ValueOperator == ConditionValueOperator.NotEquals)
                {
                    return new SqliteTableFieldConditionValue(sv.FieldValue, ConditionValueOperator.Equals);
                }
            }

            return new SqliteTableFieldConditionNot(v);
        }
    }
}
