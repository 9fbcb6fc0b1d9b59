/*
 * Represents an IPv4 or IPv6 network as an address plus a prefix length, which the constructor
 * checks against the family's bit width. Range queries go through IPRange.FromPrefix.
 * GetStartAddress, GetEndAddress and GetRange share one lazily built, cached range, while ToRange
 * builds a new one on each call. Static helpers test a CIDR string against an address and build a
 * single-host network.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obvilin.Common;

public sealed class IPNetwork
{
    private readonly IPAddress _address;
    private readonly byte _prefixLength;
    private IPRange? _cachedIPRange;

    public IPNetwork(IPAddress address, byte prefixLength)
    {
        if (address == null) throw new ArgumentNullException(nameof(address));
        IPAddressValidation.EnsureIpv4OrIpv6(address, "Invalid address endpoint.");
        // A byte cannot be negative, so only the upper bound is checked. For example, an IPv4
        // address with prefix 33 throws, while an IPv6 address with prefix 33 is accepted.
        if (address.AddressFamily == AddressFamily.InterNetworkV6 && prefixLength > 128)
            throw new ArgumentOutOfRangeException(nameof(prefixLength), prefixLength,
                "Prefix length of IPv6 family should be a value between 0 and 128 inclusive");
        if (address.AddressFamily == AddressFamily.InterNetwork && prefixLength > 32)
            throw new ArgumentOutOfRangeException(nameof(prefixLength), prefixLength,
                "Prefix length of IPv4 family should be a value between 0 and 32 inclusive");
        _address = address;
        _prefixLength = prefixLength;
    }

    public bool IsIPv4() => _address.AddressFamily == AddressFamily.InterNetwork;
    public bool IsIPv6() => _address.AddressFamily == AddressFamily.InterNetworkV6;

    public AddressFamily GetAddressFamily() => _address.AddressFamily;

    public IPAddress GetStartAddress() => GetCachedRange().StartAddress();
    public IPAddress GetEndAddress() => GetCachedRange().EndAddress();

    /// <summary>
    /// Retrieve the boundaries of the CIDR as IP range
    /// </summary>
    public IPRange GetRange() => GetCachedRange();

    /// <summary>
    /// LazyInitializer keeps the first range it stores; concurrent first calls may each run
    /// CreateIPRange, but all of them get the stored instance.
    /// </summary>
    private IPRange GetCachedRange() =>
        LazyInitializer.EnsureInitialized(ref _cachedIPRange, CreateIPRange);

    private IPRange CreateIPRange() => IPRange.FromPrefix(_address, _prefixLength);

    public static bool IsInRange(string cidr, IPAddress address)
    {
        var range = IPRange.ParseOrNull(cidr);
        // CIDR text that cannot be parsed becomes an ArgumentException instead of a null range.
        if (range == null) throw new ArgumentException(nameof(cidr), "Invalid CIDR notation.");
        return range.ContainsAddress(address);
    }

    public override string ToString() => IPAddressParser.FormatIPAddress(_address) + "/" + _prefixLength;

    public IPAddress GetAddress() => _address;
    public byte GetPrefixLength() => _prefixLength;
    public IPRange ToRange() => IPRange.FromPrefix(_address, _prefixLength);

    public static IPNetwork FromAddress(IPAddress hostAddress)
    {
        // Builds a host network with prefix 32 for IPv4 and 128 for IPv6.
        if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
            return new IPNetwork(hostAddress, 32);
        else if (hostAddress.AddressFamily == AddressFamily.InterNetworkV6)
            return new IPNetwork(hostAddress, 128);
        else
            IPAddressValidation.ThrowInvalidFamily("Invalid address endpoint.");

        // Reached only if the helper returns; the compiler requires every path to return or throw,
        // and a method call does not count as ending the path.
        throw new InvalidOperationException();
    }
}
