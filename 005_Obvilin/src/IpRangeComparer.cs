/*
 * Orders IPRange values by start address and, when the starts tie, by end address; a null range
 * sorts before any non-null one. Address order comes from the shared AddressComparer, and
 * GetInstance returns one shared comparer.
 */
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Obvilin.Common;

public sealed class IpRangeComparer : Comparer<IPRange>
{
    private static readonly AddressComparer ipAddressComparer = AddressComparer.GetInstance();
    private static readonly IpRangeComparer ipRangeComparer = new IpRangeComparer();

    public override int Compare(IPRange a, IPRange b)
    {
        if (a == null && b == null)
        {
            return 0;
        }

        if (a == null)
        {
            return -1;
        }

        if (b == null)
        {
            return 1;
        }

        var result = ipAddressComparer.Compare(a.StartAddress(), b.StartAddress());

        // Example: two ranges with the same start tie here, so their end addresses decide; equal
        // starts and ends give 0.
        if (result == 0)
        {
            result = ipAddressComparer.Compare(a.EndAddress(), b.EndAddress());
        }

        return result;
    }

    public static IpRangeComparer GetInstance() => ipRangeComparer;
}
