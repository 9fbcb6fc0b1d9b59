/*
 * Extension methods that combine conditions into And, Or and Not nodes, with the receiver as the
 * first operand.
 */
namespace Obvilin.Core.Common.LocalDatabase;

public static class SqliteConditionBuilder
{
    /// <summary>
    /// With no further conditions, this yields an And node holding only the receiver.
    /// </summary>
    public static SqliteTableFieldCondition And(this SqliteTableFieldCondition one, params SqliteTableFieldCondition[] more)
    {
        return new SqliteTableFieldConditionAnd(more.Prepend(one).ToArray());
    }

    public static SqliteTableFieldCondition Or(this SqliteTableFieldCondition one, params SqliteTableFieldCondition[] more)
    {
        return new SqliteTableFieldConditionOr(more.Prepend(one).ToArray());
    }

    /// <summary>
    /// An Equals or NotEquals value condition is flipped instead of wrapped, so Not(x = 1) gives x
    /// != 1. Any other condition is wrapped in a Not node.
    /// </summary>
    public static SqliteTableFieldCondition Not(this SqliteTableFieldCondition v)
    {
        if (v is SqliteTableFieldConditionValue valueCondition)
        {
            if (valueCondition.ValueOperator is ConditionValueOperator.Equals)
            {
                return new SqliteTableFieldConditionValue(valueCondition.FieldValue, ConditionValueOperator.NotEquals);
            }
            else if (valueCondition.ValueOperator is ConditionValueOperator.NotEquals)
            {
                return new SqliteTableFieldConditionValue(valueCondition.FieldValue, ConditionValueOperator.Equals);
            }
        }

        return new SqliteTableFieldConditionNot(v);
    }
}
