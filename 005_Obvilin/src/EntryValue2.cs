/*
 * Represents an immutable name-and-version value that sorts by ordinal name first, then by
 * version, and counts as equal only when both match. Equality, hashing, the operators and the
 * nested comparer all read the fields through GetName and GetVersion, so they agree. Every
 * ordering operator goes through CompareTo. A default instance has a null name, which ordinal
 * comparison sorts before any non-null name.
 */
using System;
using System.Collections.Generic;

public struct EntryValue2 : IComparable<EntryValue2>, IComparable, IEquatable<EntryValue2>
{
    private readonly string name;
    private readonly int version;

    public EntryValue2(string name, int version)
    {
        this.name = name;
        this.version = version;
    }
    /// <summary>
    /// A single shared instance, returned by GetComparer, so callers need not allocate their own.
    /// </summary>
    private static readonly IEqualityComparer<EntryValue2> comparer = new NamedVersionComparer();

    /// <summary>
    /// For example, ("a", 3) sorts before ("b", 1) because the name decides first, and ("a", 1)
    /// sorts before ("a", 2) on version.
    /// </summary>
    public int CompareTo(EntryValue2 other)
    {
        // The ordinal comparison is culture-independent, so "B" sorts before "a" by character
        // code.
        var nameComparison = string.Compare(GetName(), other.GetName(), StringComparison.Ordinal);
        if (nameComparison != 0)
        {
            return nameComparison;
        }
        return GetVersion().CompareTo(other.GetVersion());
    }

    public bool Equals(EntryValue2 other)
    {
        // This must stay consistent with CompareTo and GetHashCode: values that are equal here
        // compare as zero and hash alike.
        return GetName() == other.GetName() && GetVersion() == other.GetVersion();
    }

    public override bool Equals(object obj)
    {
        if (obj is EntryValue2 typedInstance)
        {
            return Equals(typedInstance);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(GetName(), GetVersion());
    }

    public static bool operator ==(EntryValue2 left, EntryValue2 right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(EntryValue2 left, EntryValue2 right)
    {
        return !left.Equals(right);
    }

    public int CompareTo(object obj)
    {
        // Any instance sorts after null, as IComparable expects.
        if (obj == null)
            return 1;
        EntryValue2 entryObj;
        if (obj is EntryValue2)
        { entryObj = (EntryValue2)obj; }
        else { 
            throw new ArgumentException(StringTable.GetPropertyName(-1584608600)); 
        }
        return CompareTo(entryObj);
    }

    public static bool operator <(EntryValue2 left, EntryValue2 right)
    {
        return left.CompareTo(right) < 0;
    }

    public static bool operator >(EntryValue2 left, EntryValue2 right)
    {
        return left.CompareTo(right) > 0;
    }

    public static bool operator <=(EntryValue2 left, EntryValue2 right)
    {
        return left.CompareTo(right) <= 0;
    }

    public static bool operator >=(EntryValue2 left, EntryValue2 right)
    {
        return left.CompareTo(right) >= 0;
    }

    public static IEqualityComparer<EntryValue2> GetComparer()
    {
        return comparer;
    }

    public readonly string GetName() => name;

    public readonly int GetVersion() => version;

    /// <summary>
    /// GetLabel and GetValue return the same fields as GetVersion and GetName.
    /// </summary>
    public readonly int GetLabel() => version;

    public readonly string GetValue() => name;

    private sealed class NamedVersionComparer : IEqualityComparer<EntryValue2>
    {
        public NamedVersionComparer()
        {
        }

        /// <summary>
        /// Uses the same rule as the struct's own Equals and GetHashCode, for keyed collections.
        /// </summary>
        public bool Equals(EntryValue2 left, EntryValue2 right)
        {
            return left.GetName() == right.GetName() && left.GetVersion() == right.GetVersion();
        }

        public int GetHashCode(EntryValue2 obj)
        {
            return HashCode.Combine(obj.GetName(), obj.GetVersion());
        }
    }
}
