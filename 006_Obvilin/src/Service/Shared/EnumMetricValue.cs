/*
 * Holds a text label paired with an integer and gives that pair value semantics. Ordering compares
 * Text ordinally first and uses IntValue only to break ties. Equality, hashing, the operators and
 * the exposed comparer all use the same two fields, so sorting, equality checks and hash lookups
 * agree on which values are the same.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.Service.Shared
{
    public struct EnumMetricValue : IComparable<EnumMetricValue>, IComparable, IEquatable<EnumMetricValue>
    {
        public static IEqualityComparer<EnumMetricValue> TextIntValueComparer { get; } = new TextIntValueEqualityComparer();

        public EnumMetricValue(string text, int intValue)
        {
            Text = text;
            IntValue = intValue;
        }

        public string Text { get; }

        public int IntValue { get; }

        public int CompareTo(EnumMetricValue other)
        {
            // Ordinal comparison treats a null Text as smaller than any string, so a default
            // instance sorts first. For example, ("A",5) < ("B",1) because the text decides, while
            // ("A",1) < ("A",5).
            int textComparison = String.Compare(Text, other.Text, StringComparison.Ordinal);
            if (textComparison != 0) return textComparison;
            return IntValue.CompareTo(other.IntValue);
        }

        /// <summary>
        /// String == is ordinal value equality, so this is true exactly when CompareTo returns 0.
        /// </summary>
        public bool Equals(EnumMetricValue other) => Text == other.Text && IntValue == other.IntValue;

        public override bool Equals(object obj) => obj is EnumMetricValue other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Text, IntValue);

        public static bool operator ==(EnumMetricValue left, EnumMetricValue right) => left.Equals(right);

        public static bool operator !=(EnumMetricValue left, EnumMetricValue right) => !left.Equals(right);

        public int CompareTo(object obj)
        {
            // Any instance sorts after null.
            if (obj == null) return 1;
            if (!(obj is EnumMetricValue other)) throw new ArgumentException($"Object must be of type {nameof(EnumMetricValue)}");
            return CompareTo(other);
        }

        public static bool operator <(EnumMetricValue left, EnumMetricValue right) => left.CompareTo(right) < 0;

        public static bool operator >(EnumMetricValue left, EnumMetricValue right) => left.CompareTo(right) > 0;

        public static bool operator <=(EnumMetricValue left, EnumMetricValue right) => left.CompareTo(right) <= 0;

        public static bool operator >=(EnumMetricValue left, EnumMetricValue right) => left.CompareTo(right) >= 0;

        private sealed class TextIntValueEqualityComparer : IEqualityComparer<EnumMetricValue>
        {
            /// <summary>
            /// This repeats Equals for callers that need a separate IEqualityComparer object.
            /// </summary>
            public bool Equals(EnumMetricValue x, EnumMetricValue y) => x.Text == y.Text && x.IntValue == y.IntValue;

            public int GetHashCode(EnumMetricValue obj) => HashCode.Combine(obj.Text, obj.IntValue);
        }
    }
}
