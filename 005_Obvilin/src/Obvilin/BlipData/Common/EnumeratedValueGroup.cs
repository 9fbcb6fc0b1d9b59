/*
 * Holds an immutable group of enumerated values, keyed by Identifier, with a
 * string-to-EnumeratedValue dictionary. Two groups are equal when they share the Identifier and
 * their dictionaries map the same keys to equal items. The typed Equals passes the dictionaries to
 * ValuesEqual, which checks items through EnumeratedValue's own value equality via the default
 * comparer. The constructor stores the dictionary as given, so nothing ties its keys to each
 * item's Value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common
{
    public class EnumeratedValueGroup : ShapeBase, IEquatable<EnumeratedValueGroup>, IShape<EnumeratedValueGroup, string>, IKeyed<string>, INamedShape
    {
        #region Init

        public EnumeratedValueGroup(string identifier, ImmutableDictionary<string, EnumeratedValue> values)
        {
            this.Identifier = identifier;
            this.Values = values;
        }

        #endregion

        #region Attributes

        public string Identifier { get; }
        public ImmutableDictionary<string, EnumeratedValue> Values { get; }

        #endregion

        public static Func<EnumeratedValueGroup, string> ShapeKeySelector { get; } = sh => sh.Identifier;

        #region Properties

        public string ShapeKey { get { return this.Identifier; } }

        #endregion

        internal static string ShapeName { get { return "enumeratedValues"; } }

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "enumerators";
            yield return "enumerators[]/value";
        }

        #region Methods

        public override bool Equals(object obj)
        {
            var item = obj as EnumeratedValueGroup;
            if (item == null) { return false; }
            else { return this.Equals(item); }
        }

        public static bool operator ==(EnumeratedValueGroup a, EnumeratedValueGroup b)
        {
            // The object casts stop the null tests from calling this operator recursively.
            return ((object)a == null && (object)b == null) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(EnumeratedValueGroup a, EnumeratedValueGroup b)
        {
            return !(a == b);
        }

        public bool Equals(EnumeratedValueGroup other)
        {
            return (this.Identifier == other.Identifier) && ValuesEqual(this.Values, other.Values);
        }

        /// <summary>
        /// Compares dictionary contents rather than references, and ignores enumeration order.
        /// </summary>
        private static bool ValuesEqual(ImmutableDictionary<string, EnumeratedValue> a, ImmutableDictionary<string, EnumeratedValue> b)
        {
            // The same instance, including two nulls, short-circuits to true.
            if (object.ReferenceEquals(a, b)) { return true; }
            // Once the counts match, finding every key of a in b proves both hold the same key
            // set; for example, {x, y} against {x, z} fails at y.
            if (a == null || b == null || a.Count != b.Count) { return false; }
            foreach (var pair in a)
            {
                EnumeratedValue value;
                // The default comparer uses EnumeratedValue's IEquatable Equals and treats two
                // null items as equal.
                if (!b.TryGetValue(pair.Key, out value) || !EqualityComparer<EnumeratedValue>.Default.Equals(pair.Value, value)) { return false; }
            }
            return true;
        }

        #endregion
    }
}
