/*
 * Combines child conditions with SQL AND. Validate requires every child to pass. ProduceSQL joins
 * each child's fragment, all built against the one shared context, so parameters are numbered in
 * order, e.g. ((A = @param0) AND (B = @param1)).
 */
using System.Linq;

namespace Obvilin.Core.Common.LocalDatabase
{
    public sealed class SqliteTableFieldConditionAnd : SqliteTableFieldCondition
    {
        public SqliteTableFieldConditionAnd(params SqliteTableFieldCondition[] conditions)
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
            return "(" + string.Join(" AND ", Conditions.Select(c => c.ProduceSQL(context))) + ")";
        }
    }
}
