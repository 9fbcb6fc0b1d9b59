using System;
using System.Collections.Generic;
using Obvilin.Common;

/// <summary>
/// Two ranges are equal when they start and end at the same addresses, so a single address and a
/// span of that one address are equal.
/// </summary>
public sealed class RangeEquality : IEqualityComparer<IPRange>
{
    private static readonly RangeEquality instance = new RangeEquality();

    public static RangeEquality Create() => instance;

    public static RangeEquality GetInstance() => instance;

    public bool Equals(IPRange x, IPRange y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }
        if (x is null || y is null)
        {
            return false;
        }
        return AddressComparer.GetInstance().Equals(x.StartAddress(), y.StartAddress())
            && AddressComparer.GetInstance().Equals(x.EndAddress(), y.EndAddress());
    }

    public int GetHashCode(IPRange obj) => obj is null ? 0 : HashCode.Combine(obj.StartAddress(), obj.EndAddress());
}
