using System;

namespace Obvilin.Core.Common.LocalDatabase
{
    /// <summary>
    /// A field value for use in a condition value. Typically just <see cref="SqliteTableColumnFieldValue{T}"/>, but if 
    /// there are special signaling types (such as special DataTime) add them here.
    /// </summary>
    public abstract class SqliteTableFieldValue
    {
        /// <summary>
        /// ClrValue is the value that gets bound as a parameter; StoredValue is kept apart from it.
        /// </summary>
        public abstract Type ClrType { get; }
        public abstract object ClrValue { get; }
        public abstract object StoredValue { get; }
        public abstract SqliteTableColumnDef ColumnDef { get; }

        /// <summary>
        /// Used only where SQL cannot carry bound parameters, as in an index WHERE clause.
        /// </summary>
        public abstract string IncludeValueInQueryWhereParameterCannotBeUsed();

        public string IncludeParameterOrValue(SqliteTableFieldConditionContext context)
        {
            // CREATE INDEX is built without a command to hold parameters, so the value goes into
            // the SQL text itself.
            if (context.ForCreateIndex)
                return IncludeValueInQueryWhereParameterCannotBeUsed();
            return context.ClaimParameter(ClrValue, ColumnDef.IsGuidBlob);
        }
    }
}
