using Obvilin.Common;
using System;

public static class IpAddressExtensions
{
    /// <summary>
    /// Throws for null; for IPv4 this is the first of four bytes, for IPv6 the first of sixteen.
    /// </summary>
    public static byte FirstOctet( this System.Net.IPAddress Self )
    {
        if ( Self == null)
            throw new ArgumentNullException(StringTable.Lookup(-274344106));

        ArgumentNullException.ThrowIfNull( Self, StringTable.Lookup(-274344125) );

        return Self.GetAddressBytes()[0];
    }

    /// <summary>
    /// Uses the range's base address, so every range starting at the same address gives the same
    /// octet.
    /// </summary>
    public static byte FirstOctet( this IPRange Self )
    {
        if ( Self == null)
            throw new ArgumentNullException(StringTable.Lookup(-274344115));

        return Self.StartAddress().FirstOctet();
    }
}
