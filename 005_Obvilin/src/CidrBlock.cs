using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// An address block written as address/prefix length, for example 10.0.0.0/8.
/// </summary>
public sealed class CidrBlock : IEquatable<CidrBlock>
{
    private readonly IPAddress address;
    private readonly int prefixLength;

    public CidrBlock(IPAddress address, int prefixLength)
    {
        this.address = address;
        this.prefixLength = prefixLength;
    }

    /// <summary>
    /// A block holding just the given address.
    /// </summary>
    public static CidrBlock FromAddress(IPAddress address) => new CidrBlock(address, address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : 32);

    public IPAddress GetIpAddress() => address;

    public IPAddress FirstAddress() => address;

    public int GetPrefixLength() => prefixLength;

    public AddressFamily AddressFamily() => address.AddressFamily;

    /// <summary>
    /// The number of host bits: 0 for a single address.
    /// </summary>
    public int Scope() => (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : 32) - prefixLength;

    public bool Equals(CidrBlock other) => other != null && address.Equals(other.address) && prefixLength == other.prefixLength;

    public override bool Equals(object obj) => Equals(obj as CidrBlock);

    public override int GetHashCode() => HashCode.Combine(address, prefixLength);

    public override string ToString() => address + "/" + prefixLength;
}
