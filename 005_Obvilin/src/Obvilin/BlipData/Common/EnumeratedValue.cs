/*
 * Pairs a value string with an order string as an immutable item that is keyed by Value and
 * compared on both strings. ShapeKey and ShapeKeySelector both return Value. Two instances with
 * the same Value but a different Order therefore share a key but are not equal.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class EnumeratedValue : ShapeBase, IEquatable<EnumeratedValue>, IShape<EnumeratedValue, string>, IKeyed<string>, INamedShape
    {
        #region Init

        public EnumeratedValue(string value, string order)
        {
            this.Value = value;
            this._order = order;
        }

        #endregion

        #region Attributes

        public string Value { get; }
        /// <summary>
        /// This is the backing field for Order and is set once in the constructor.
        /// </summary>
        private readonly string _order;

        #endregion

        public static Func<EnumeratedValue, string> ShapeKeySelector { get; } = sh => sh.Value;

        #region Properties

        public string Order { get { return _order; } }
        public string ShapeKey { get { return this.Value; } }

        #endregion

        internal static string ShapeName { get { return "value"; } }

        /// <summary>
        /// Yields one name per string, in constructor order.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "value";
            yield return "order";
        }

        #region Methods

        public override bool Equals(object obj)
        {
            var item = obj as EnumeratedValue;
            if (item == null) { return false; }
            else { return this.Equals(item); }
        }

        public static bool operator ==(EnumeratedValue a, EnumeratedValue b)
        {
            // The object casts stop the null tests from calling this operator recursively.
            return ((object)a == null && (object)b == null) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(EnumeratedValue a, EnumeratedValue b)
        {
            return !(a == b);
        }

        public bool Equals(EnumeratedValue other)
        {
            // This is an ordinal string comparison where null matches only null, so Value "a" with
            // Order null differs from Value "a" with Order "1".
            return (this.Value == other.Value) && (this.Order == other.Order);
        }

        #endregion
    }
}
