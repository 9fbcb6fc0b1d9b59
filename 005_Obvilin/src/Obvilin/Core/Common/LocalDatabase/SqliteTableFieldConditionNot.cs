/*
 * Negates a single child condition. Validity is simply the child's own result, and the child's SQL
 * is wrapped as NOT (...), with the child claiming any parameters from the caller's context.
 */
namespace Obvilin.Core.Common.LocalDatabase
{
    public sealed class SqliteTableFieldConditionNot : SqliteTableFieldCondition
    {
        public SqliteTableFieldConditionNot(SqliteTableFieldCondition condition)
        {
            Condition = condition;
        }

        public SqliteTableFieldCondition Condition { get; }

        public override bool Validate(SqliteTableDef table)
        {
            return Condition.Validate(table);
        }

        public override string ProduceSQL(SqliteTableFieldConditionContext context)
        {
            return "NOT (" + Condition.ProduceSQL(context) + ")";
        }
    }
}
