/*
 * Base for WHERE conditions used by the Updater. Subclasses check that a table has the columns
 * they need and write SQL into a context that collects the parameters. The &, | and ! operators
 * combine conditions through SqliteConditionBuilder.
 */
using Obvilin.Core.Helpers;

namespace Obvilin.Core.Common.LocalDatabase
{
    public abstract class SqliteTableFieldCondition
    {
        // Checks a table to contain all required columns
        public abstract bool Validate(SqliteTableDef table);
        /// <summary>
        /// The Updater reads the context's parameter names and values after this call and binds
        /// them to its command.
        /// </summary>
        public abstract string ProduceSQL(SqliteTableFieldConditionContext context);

        public static SqliteTableFieldCondition operator &(SqliteTableFieldCondition a, SqliteTableFieldCondition b)
        {
            return SqliteConditionBuilder.And(a, b);
        }
        public static SqliteTableFieldCondition operator |(SqliteTableFieldCondition a, SqliteTableFieldCondition b)
        {
            return SqliteConditionBuilder.Or(a, b);
        }
        public static SqliteTableFieldCondition operator !(SqliteTableFieldCondition a)
        {
            return SqliteConditionBuilder.Not(a);
        }
    }
}
