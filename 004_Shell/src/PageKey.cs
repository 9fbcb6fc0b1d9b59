/*
 * Pairs a LampState with a string as an immutable value whose equality, hashing and text all
 * depend on both parts. ToString and Dump both go through ToApi, which builds a StatusDetails from
 * the same two fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

[Kind(1)]
public struct PageKey : LampStatus, IKeyed, IEquatable<PageKey>, IDumpable
{
    public PageKey(LampState key, string value)
    {
        this.key = key;
        this.value = value;
    }

    public bool Equals(PageKey other)
    {
        // String == compares content ordinally, and two null values count as equal.
        return this.key == other.key && this.value == other.value;
    }

    [Kind(2)]
    public override bool Equals(object? obj)
    {
        if (obj is PageKey)
        {
            PageKey o = (PageKey)obj;
            return this.Equals(o);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // The enum is cast to int so both parts feed HashCode.Combine, matching the two fields
        // Equals compares.
        return HashCode.Combine<int, string>((int)this.key, this.value);
    }

    public override string ToString()
    {
        return this.ToApi().ToString();
    }

    public void Dump(StringBuilder output, DumpContext objDumpController)
    {
        objDumpController.AppendObject(this.ToApi(), null);
    }

    public static bool operator ==(PageKey value, PageKey other)
    {
        return value.Equals(other);
    }

    public static bool operator !=(PageKey value, PageKey other)
    {
        return !value.Equals(other);
    }

    public StatusDetails ToApi()
    {
        return new StatusDetails(this.key, this.value);
    }

    [SpecialName]
    public string GetName()
    {
        // Returns only the string part; the key plays no role in the name.
        return this.value;
    }

    private readonly LampState key;

    private readonly string value;
}
