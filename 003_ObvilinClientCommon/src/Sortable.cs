using System;

namespace Obvilin.ClientCommon
{
    // Binding value for ComboBox elements that sort by Value, but display Text.
    // Note that Text does not have to be unique, but IComparable<T> doesn't like Value=null ... maybe avoid duplicate Text or null Value for now.
    public class Sortable<T> : IComparable<Sortable<T>>, IComparable
    {
        private readonly string _text;
        private readonly T _value;

        public Sortable(string text, T value)
        {
            _text = text;
            _value = value;
        }

        /// <summary>
        /// Uses the default comparer for T, so T must be comparable or comparisons throw at
        /// runtime.
        /// </summary>
        private static readonly System.Collections.Generic.Comparer<T> _comparer = System.Collections.Generic.Comparer<T>.Default;

        public string Text { get { return _text; } }

        public T Value { get { return _value; } }

        /// <summary>
        /// Ordering ignores Text; two items with equal Value sort as equal even when their text
        /// differs.
        /// </summary>
        public int CompareTo(Sortable<T> other)
        {
            return _comparer.Compare(Value, other.Value);
        }

        public override string ToString()
        {
            return _text;
        }

        /// <summary>
        /// Anything that is not a Sortable&lt;T&gt;, including null, compares as equal rather than
        /// throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Sortable<T>)
                return CompareTo((Sortable<T>)obj);

            return 0;
        }
    }
}
