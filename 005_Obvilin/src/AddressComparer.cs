using System;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// Compares IP addresses by value: IPv4 before IPv6, then byte by byte, then by IPv6 scope.
/// </summary>
public sealed class AddressComparer : IComparer<IPAddress>, IEqualityComparer<IPAddress>
{
    private static readonly AddressComparer instance = new AddressComparer();

    public static AddressComparer GetInstance() => instance;

    public static AddressComparer Sorted() => instance;

    public int Compare(IPAddress x, IPAddress y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }
        if (x == null)
        {
            return -1;
        }
        if (y == null)
        {
            return 1;
        }
        var result = x.AddressFamily.CompareTo(y.AddressFamily);
        if (result != 0)
        {
            return result;
        }
        var xBytes = x.GetAddressBytes();
        var yBytes = y.GetAddressBytes();
        for (int i = 0; i < xBytes.Length; i++)
        {
            result = xBytes[i].CompareTo(yBytes[i]);
            if (result != 0)
            {
                return result;
            }
        }
        return x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? x.ScopeId.CompareTo(y.ScopeId) : 0;
    }

    public bool Equals(IPAddress x, IPAddress y) => Compare(x, y) == 0;

    public int GetHashCode(IPAddress obj) => obj == null ? 0 : obj.GetHashCode();
}
