/*
 * Holds up to three alternative status sources: a lamp key, a details tuple and a label. Equality
 * and hashing compare the key by its GetLampStatus() value. The description is built from the
 * first source that is set, in the order key, details, label.
 */
#nullable enable
using System;
using Obvilin.Console.Common.Connections;

public sealed record LicenseStatus(ILampStatus? Key, (string, double, bool)? Details, string? Label)
{
    public bool Equals(LicenseStatus? other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Keys match by their ToApi result, not by reference.
        return Nullable.Equals(Key?.GetLampStatus(), other.Key?.GetLampStatus())
            && Nullable.Equals(Details, other.Details)
            && Label == other.Label;
    }

    public override int GetHashCode()
    {
        // Hashes ToApi rather than Key, to stay consistent with Equals.
        return HashCode.Combine(Key?.GetLampStatus(), Details, Label);
    }

    public string BuildDescription()
    {
        ILampStatus? key = Key;
        if (key != null)
        {
            // The key wins even when Details or Label is also set.
            return string.Concat(StringTable.Lookup(-274425317), key.TextValue);
        }
        (string, double, bool)? details = Details;
        if (details.HasValue)
        {
            // Only the tuple's double (Item2) is printed. It uses current-culture formatting, so
            // 2.5 may appear as "2,5".
            return string.Concat(StringTable.Lookup(-274425342), details.GetValueOrDefault().Item2.ToString());
        }
        string? label = Label;
        if (label != null)
        {
            return string.Concat(StringTable.Lookup(-274425335), label);
        }
        // Reached only when all three properties are null.
        return StringTable.Lookup(-274425296);
    }
}
