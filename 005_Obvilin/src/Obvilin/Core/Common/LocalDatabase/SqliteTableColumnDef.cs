/*
 * Describes one table column: its name, its SQL type text with an optional NULL or NOT NULL
 * suffix, its CLR type, an optional referenced key column and, once set, the table it belongs to.
 * The generic subclasses turn CLR values into stored values and back through
 * SqliteTableTypeConversions. They wrap those values into typed field values, which the ordering
 * and condition helpers build on. SqliteTableColumnDef<T> serves plain types.
 * SqliteTableColumnDef<TBase, TNullable> serves nullable value types and checks at construction
 * that TNullable is Nullable<TBase>.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using NodaTime;

namespace Obvilin.Core.Common.LocalDatabase
{
    public abstract class SqliteTableColumnDef
    {
        public abstract object ToStoredValue(object value);
        public abstract object FromStoredValue(object value);
        public abstract SqliteTableFieldValue UntypedValue(object value);

        public SqliteTableColumnDef(string columnName, string type, Type clrType = null, bool? allowNull = null, SqliteTableColumnDef foreignKeyOfKey = null)
        {
            ForeignKeyOfKey = foreignKeyOfKey;
            ClrType = clrType;
            _columnName = columnName;
            _rawType = type;
            // For example, "INTEGER" with allowNull false gives "INTEGER NOT NULL", with true
            // gives "INTEGER NULL", and with null stays "INTEGER".
            _cookedType = type + (!allowNull.HasValue ? string.Empty : (allowNull.Value ? " NULL" : " NOT NULL"));
            if (clrType == typeof(Guid) || clrType == typeof(Guid?))
            {
                // Set only for Guid or Guid? columns whose type text contains BLOB in any letter
                // case, so "blob" counts as well. Every other column keeps false.
                IsGuidBlob = type.Contains("BLOB", StringComparison.OrdinalIgnoreCase);
            }
            _allowNull = allowNull;
        }
        
        public SqliteTableColumnDef ForeignKeyOfKey { get; }
        
        public string ColumnName => _columnName; readonly string _columnName;
        
        public override string ToString() => _columnName;

        /// <summary>
        /// Only an explicit false forbids nulls; an unspecified (null) setting counts as allowing
        /// them.
        /// </summary>
        public bool AllowsNull => _allowNull != false; readonly bool? _allowNull;

        public string Type => _cookedType; readonly string _cookedType, _rawType;

        public bool IsGuidBlob { get; } = false;

        public Type ClrType { get; set; }

        public SqliteTableDef AssociatedTable { get; private set; }

        /// <summary>
        /// A column can belong to one table only. A second call throws, even when it passes the
        /// same table.
        /// </summary>
        internal void AssociateWithTable(SqliteTableDef table)
        {
            if (AssociatedTable == null)
            {
                AssociatedTable = table;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
    }

    public class SqliteTableColumnDef<T> : SqliteTableColumnDef
    {
        public SqliteTableColumnDef(string columnName, string type, bool? allowNull = null, SqliteTableColumnDef foreignKeyOfKey = null)
            : base(columnName, type, typeof(T), allowNull, foreignKeyOfKey)
        {
        }

        /// <summary>
        /// Null passes through as null. A value of type T is converted by
        /// SqliteTableTypeConversions. An int column also accepts a long, for example 5L becomes
        /// int 5 before conversion, and anything else throws.
        /// </summary>
        public override object ToStoredValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is T val)
            {
                return SqliteTableTypeConversions.ToStoredValue(val);
            }
            if (typeof(T) == typeof(int) && value is long lVal)
            {
                // The (T)(object) double cast is needed because the compiler won't cast an int
                // straight to an open generic T.
                return SqliteTableTypeConversions.ToStoredValue((T)(object)(int)lVal);
            }
            throw new ArgumentException("Value does not have type " + value.GetType() + ", expected " + typeof(T));
        }

        /// <summary>
        /// Null comes back as null without conversion; every other value is converted to T by
        /// SqliteTableTypeConversions.
        /// </summary>
        public override object FromStoredValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            return SqliteTableTypeConversions.FromStoredValue<T>(value);
        }

        /// <summary>
        /// Builds a typed field value from an object of unknown type, with the same int-from-long
        /// widening as ToStoredValue. A null value matches neither pattern and ends in the
        /// ArgumentException.
        /// </summary>
        public override SqliteTableFieldValue UntypedValue(object value)
        {
            if (value is T tVal)
            {
                return Value(tVal);
            }
            if (typeof(T) == typeof(int) && value is long lVal)
            {
                return Value((T)(object)(int)lVal);
            }
            throw new ArgumentException($"Can't recognize the type of the provided value");
        }

        /// <summary>
        /// Keeps the original CLR value next to its stored form and this column, so later code can
        /// use whichever it needs.
        /// </summary>
        public SqliteTableFieldValueTyped Value(T value)
        {
            var storedValue = ToStoredValue(value);
            return new SqliteTableFieldValueTyped(value, storedValue, this);
        }
        
        public SqliteTableFieldOrder Ascending() => new SqliteTableFieldOrder(this, SqliteOrderDirection.Ascending);
        
        public SqliteTableFieldOrder Descending() => new SqliteTableFieldOrder(this, SqliteOrderDirection.Descending);

        public SqliteTableFieldConditionValue Eq(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.Equals);
        
        /// <summary>
        /// Each element is wrapped through Value, so each goes through the same type check and
        /// conversion as a single-value condition.
        /// </summary>
        public SqliteTableFieldConditionValue In(IEnumerable<T> values) => new SqliteTableFieldConditionValue(values.Select(v => Value(v)), this);
        
        public SqliteTableFieldConditionValue Gt(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.GreaterThan);
        
        public SqliteTableFieldConditionValue GtEq(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.GreaterThanOrEquals);
        
        public SqliteTableFieldConditionValue Lt(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.LessThan);
        
        public SqliteTableFieldConditionValue LtEq(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.LessThanOrEquals);
        
        public SqliteTableFieldConditionValue NotEq(T value) => new SqliteTableFieldConditionValue(Value(value), ConditionValueOperator.NotEquals);

        /// <summary>
        /// Field value whose ClrType is always T, whatever the runtime type of the value held.
        /// </summary>
        public class SqliteTableFieldValueTyped : SqliteTableFieldValue
        {
            public SqliteTableFieldValueTyped(object clrValue, object storedValue, SqliteTableColumnDef columnDef)
            {
                ClrType = typeof(T);
                ClrValue = clrValue;
                StoredValue = storedValue;
                ColumnDef = columnDef;
            }

            public override Type ClrType { get; }
            public override object ClrValue { get; }
            public override object StoredValue { get; }
            public override SqliteTableColumnDef ColumnDef { get; }
            /// <summary>
            /// Renders ClrValue as SQL literal text for places where a parameter can't be used.
            /// Numbers use the invariant culture, so 1234 stays "1234" on any locale. A bool
            /// becomes "(1)" or "(0)", and null becomes "NULL". Any other type, such as string or
            /// Guid, throws NotImplementedException.
            /// </summary>
            public override string IncludeValueInQueryWhereParameterCannotBeUsed()
            {
                string str;
                switch (ClrValue)
                {
                    case long lVal: str = lVal.ToString(CultureInfo.InvariantCulture); break;
                    case int iVal: str = iVal.ToString(CultureInfo.InvariantCulture); break;
                    case short sVal: str = sVal.ToString(CultureInfo.InvariantCulture); break;
                    case byte bVal: str = bVal.ToString(CultureInfo.InvariantCulture); break;
                    case bool bVal: str = bVal ? "(1)" : "(0)"; break;
                    case null: str = "NULL"; break;
                    default: throw new NotImplementedException($"No rule for converting storage value of type {ClrValue.GetType()} to string.");
                }
                return str;
            }
        }
    }

    public class SqliteTableColumnDef<TBase, TNullable> : SqliteTableColumnDef
    {
        public SqliteTableColumnDef(string columnName, string type, bool? allowNull = null, SqliteTableColumnDef foreignKeyOfKey = null)
            : base(columnName, type, typeof(TNullable), allowNull, foreignKeyOfKey)
        {
            Type clrType = typeof(TNullable);
            Type coreClrType = typeof(TBase);
            Type nullableClrType = typeof(Nullable<>);
            // For example, <int, int?> passes and <int, long?> throws ArgumentException. A
            // non-generic TNullable such as string makes GetGenericTypeDefinition itself throw
            // InvalidOperationException.
            if (clrType.GetGenericTypeDefinition() != nullableClrType || clrType.GetGenericArguments()[0] != coreClrType)
            {
                throw new ArgumentException();
            }
        }

        public override object ToStoredValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            // A TNullable passed as object boxes either to null or to a boxed TBase, so this
            // pattern matches every non-null nullable value.
            if (value is TBase val)
            {
                return SqliteTableTypeConversions.ToStoredValue(val);
            }
            throw new ArgumentException("Value does not have type " + value.GetType() + ", expected " + typeof(TBase));
        }

        public override object FromStoredValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            // Converts to TBase rather than TNullable, because a boxed TBase already stands for a
            // non-null nullable value.
            return SqliteTableTypeConversions.FromStoredValue<TBase>(value);
        }

        public override SqliteTableFieldValue UntypedValue(object value)
        {
            // A null value skips Value and gets a field value with null for both the CLR and the
            // stored value.
            if (value == null)
            {
                return new SqliteTableFieldValueTyped(null, null, this);
            }
            if (value is TBase tVal)
            {
                // Unboxing a boxed TBase into Nullable<TBase> is allowed, which is why the cast
                // goes through object.
                return Value((TNullable)(object)tVal);
            }
            throw new ArgumentException($"Can't recognize the type of the provided value");
        }

        public SqliteTableFieldValueTyped Value(TNullable value)
        {
            var storedValue = ToStoredValue(value);
            return new SqliteTableFieldValueTyped(value, storedValue, this);
        }

        public class SqliteTableFieldValueTyped : SqliteTableFieldValue
        {
            public SqliteTableFieldValueTyped(object clrValue, object storedValue, SqliteTableColumnDef columnDef)
            {
                // ClrType here is TBase, not TNullable, so it differs from the column's own
                // ClrType, which is the nullable type.
                ClrType = typeof(TBase);
                ClrValue = clrValue;
                StoredValue = storedValue;
                ColumnDef = columnDef;
            }
            
            public override Type ClrType { get; }
            public override object ClrValue { get; }
            public override object StoredValue { get; }
            public override SqliteTableColumnDef ColumnDef { get; }

            /// <summary>
            /// Same literal rules as the single-type field value. A null nullable value is boxed to
            /// null and so renders as "NULL".
            /// </summary>
            public override string IncludeValueInQueryWhereParameterCannotBeUsed()
            {
                string str;
                switch (ClrValue)
                {
                    case long lVal: str = lVal.ToString(CultureInfo.InvariantCulture); break;
                    case int iVal: str = iVal.ToString(CultureInfo.InvariantCulture); break;
                    case short sVal: str = sVal.ToString(CultureInfo.InvariantCulture); break;
                    case byte bVal: str = bVal.ToString(CultureInfo.InvariantCulture); break;
                    case bool bVal: str = bVal ? "(1)" : "(0)"; break;
                    case null: str = "NULL"; break;
                    default: throw new NotImplementedException($"No rule for converting storage value of type {ClrValue.GetType()} to string.");
                }
                return str;
            }
        }
    }
}
