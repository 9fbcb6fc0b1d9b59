#nullable enable
using System;
using System.Collections.Generic;

/// <summary>
/// Associates an integer value to a label.
/// </summary>
public struct ComboItem : IComparable<ComboItem>, IComparable, IEquatable<ComboItem> {

    private readonly string _text;
    private readonly int _number;

    public ComboItem(string text, int number) {
        _text = text;
        _number = number;
    }

    private static readonly IEqualityComparer<ComboItem> _comparer = new ComboItem.TextKeyComparer();

    /// <summary>
    /// Compares two items by the ordinal order of their text, then by their number.
    /// </summary>
    /// <param name="other">The other item to compare against.</param>
    /// <returns>A signed integer indicating the comparison result.</returns>
    public int CompareTo(ComboItem other) {
        // Ordinal comparison sorts by code unit, so "Z" comes before "a". A default item has null
        // Text, which sorts before any string.
        int textComparison = string.Compare(Text, other.Text, StringComparison.Ordinal);
        if (textComparison != 0) {
            return textComparison;
        }

        // Ties on text fall back to the number, keeping the order consistent with Equals.
        return GetNumber().CompareTo(other.GetNumber());
    }

    public bool Equals(ComboItem other) {
        return Text == other.Text && GetNumber() == other.GetNumber();
    }

    public override bool Equals(object? obj) {
        if (obj is ComboItem other) {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode() {
        // HashCode.Combine is seeded per process, so these hashes must not be stored or compared
        // across runs.
        return HashCode.Combine<string, int>(Text, GetNumber());
    }

    public static bool operator ==(ComboItem left, ComboItem right) {
        return left.Equals(right);
    }

    public static bool operator !=(ComboItem left, ComboItem right) {
        return !left.Equals(right);
    }

    public int CompareTo(object? obj) {
        // Any instance sorts after null, following the IComparable convention. An argument that is
        // not a ComboItem throws.
        if (obj == null) {
            return 1;
        }

        if (obj is not ComboItem other) {
            throw new ArgumentException(StringTable.Lookup(-274449655));
        }

        return CompareTo(other);
    }

    /// <summary>
    /// Checks whether one item is less than another.
    /// </summary>
    public static bool operator <(ComboItem left, ComboItem right) {
        return left.CompareTo(right) < 0;
    }

    /// <summary>
    /// Checks whether one item is greater than another.
    /// </summary>
    public static bool operator >(ComboItem left, ComboItem right) {
        return left.CompareTo(right) > 0;
    }

    /// <summary>
    /// Checks whether one item is less than or equal to another.
    /// </summary>
    public static bool operator <=(ComboItem left, ComboItem right) {
        return left.CompareTo(right) <= 0;
    }

    /// <summary>
    /// Checks whether one item is greater than or equal to another.
    /// </summary>
    public static bool operator >=(ComboItem left, ComboItem right) {
        return left.CompareTo(right) >= 0;
    }

    public static IEqualityComparer<ComboItem> GetComparer() {
        return _comparer;
    }

    public readonly string Text {
        get {
            return _text;
        }
    }

    public readonly int GetNumber() {
        return _number;
    }

    /// <summary>
    /// Matches on the same text and number that Equals uses, so it behaves like the default
    /// comparer for this type.
    /// </summary>
    private sealed class TextKeyComparer : IEqualityComparer<ComboItem> {
        public TextKeyComparer() {
        }

        public bool Equals(ComboItem left, ComboItem right) {
            return left.Text == right.Text && left.GetNumber() == right.GetNumber();
        }

        public int GetHashCode(ComboItem item) {
            return HashCode.Combine<string, int>(item.Text, item.GetNumber());
        }
    }
}
