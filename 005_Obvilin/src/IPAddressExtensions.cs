using System;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using Obvilin.Common;

/// <summary>
/// IP addresses as numbers: conversions, the next and previous address, and the one-address
/// range.
/// </summary>
public static class IPAddressExtensions
{
    public static BigInteger AddressToBigInteger(IPAddress address) => new BigInteger(address.GetAddressBytes(), isUnsigned: true, isBigEndian: true);

    public static BigInteger GetBigIntegerValue(IPAddress address) => AddressToBigInteger(address);

    /// <summary>
    /// The IPv6 address with the given value.
    /// </summary>
    public static IPAddress FromBigInteger(BigInteger value) => FromBigInteger(value, 16);

    public static uint ToUInt32Value(IPAddress address)
    {
        var bytes = address.GetAddressBytes();
        return (uint)bytes[0] << 24 | (uint)bytes[1] << 16 | (uint)bytes[2] << 8 | bytes[3];
    }

    public static IPAddress FromUInt32(uint value) => new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });

    /// <summary>
    /// The address after this one; the highest address has none and stays as it is.
    /// </summary>
    public static IPAddress Next(IPAddress address) => Step(address, BigInteger.One);

    /// <summary>
    /// The address before this one; the lowest address has none and stays as it is.
    /// </summary>
    public static IPAddress Previous(IPAddress address) => Step(address, BigInteger.MinusOne);

    public static IPRange ToIPRange(IPAddress address) => new IPSingle(address);

    private static IPAddress Step(IPAddress address, BigInteger step)
    {
        int length = address.AddressFamily == AddressFamily.InterNetworkV6 ? 16 : 4;
        var value = AddressToBigInteger(address) + step;
        if (value.Sign < 0 || value >= BigInteger.One << (length * 8))
        {
            return address;
        }
        return FromBigInteger(value, length);
    }

    private static IPAddress FromBigInteger(BigInteger value, int length)
    {
        var bytes = value.ToByteArray(isUnsigned: true, isBigEndian: true);
        var padded = new byte[length];
        Array.Copy(bytes, Math.Max(0, bytes.Length - length), padded, Math.Max(0, length - bytes.Length), Math.Min(length, bytes.Length));
        return new IPAddress(padded);
    }
}
