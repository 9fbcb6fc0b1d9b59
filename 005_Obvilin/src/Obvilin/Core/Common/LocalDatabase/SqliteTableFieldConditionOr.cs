/*
 * Combines child conditions with SQL OR. Every child must still validate against the table, and
 * each child's fragment, built against the shared context, is joined by OR inside one pair of
 * parentheses.
 */
using System.Linq;

namespace Obvilin.Core.Common.LocalDatabase
{
    public sealed class SqliteTableFieldConditionOr : SqliteTableFieldCondition
    {
        public SqliteTableFieldConditionOr(params SqliteTableFieldCondition[] conditions)
        {
            Conditions = conditions;
        }

        public SqliteTableFieldCondition[] Conditions { get; }

        public override bool Validate(SqliteTableDef table)
        {
            return Conditions.All(f => f.Validate(table));
        }

        public override string ProduceSQL(SqliteTableFieldConditionContext context)
        {
            return "(" + string.Join(" OR ", Conditions.Select(c => c.ProduceSQL(context))) + ")";
        }
    }
}
