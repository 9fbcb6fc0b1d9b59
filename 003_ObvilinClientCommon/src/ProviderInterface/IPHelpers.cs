using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Obvilin.ProviderInterface
{
    internal static class Const
    {
        public const string InterNetworkExceptionString = "Only IPv4 addresses are supported";
    }

    /// <summary>
    /// Orders addresses by their bytes, IPv4 before IPv6; null sorts first.
    /// </summary>
    public sealed class IPAddressComparer : IComparer<IPAddress>, IEqualityComparer<IPAddress>
    {
        public static readonly IPAddressComparer Instance = new IPAddressComparer();

        private IPAddressComparer()
        {
        }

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
            var xBytes = x.GetAddressBytes();
            var yBytes = y.GetAddressBytes();
            if (xBytes.Length != yBytes.Length)
            {
                return xBytes.Length.CompareTo(yBytes.Length);
            }
            for (var i = 0; i < xBytes.Length; i++)
            {
                if (xBytes[i] != yBytes[i])
                {
                    return xBytes[i].CompareTo(yBytes[i]);
                }
            }
            return 0;
        }

        public bool Equals(IPAddress x, IPAddress y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IPAddress obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }

    /// <summary>
    /// Orders ranges by first address, then by last address.
    /// </summary>
    public sealed class IPRangeComparer : IComparer<IIPRange>
    {
        public static readonly IPRangeComparer Instance = new IPRangeComparer();

        private IPRangeComparer()
        {
        }

        public int Compare(IIPRange x, IIPRange y)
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
            var first = IPAddressComparer.Instance.Compare(x.FirstAddress, y.FirstAddress);
            return first != 0 ? first : IPAddressComparer.Instance.Compare(x.LastAddress, y.LastAddress);
        }
    }

    public static class IPAddressComparisonExtensions
    {
        public static bool IsLargerThan(this IPAddress address, IPAddress other)
        {
            return IPAddressComparer.Instance.Compare(address, other) > 0;
        }

        public static bool IsLargerThanOrEqualTo(this IPAddress address, IPAddress other)
        {
            return IPAddressComparer.Instance.Compare(address, other) >= 0;
        }

        public static bool IsSmallerThan(this IPAddress address, IPAddress other)
        {
            return IPAddressComparer.Instance.Compare(address, other) < 0;
        }
    }

    public static class IPMath
    {
        /// <summary>
        /// Null after 255.255.255.255.
        /// </summary>
        public static IPAddress NextIPAddress(IPAddress address)
        {
            var value = ToUInt32(address);
            return value == uint.MaxValue ? null : FromUInt32(value + 1);
        }

        /// <summary>
        /// Null before 0.0.0.0.
        /// </summary>
        public static IPAddress PreviousIPAddress(IPAddress address)
        {
            var value = ToUInt32(address);
            return value == 0 ? null : FromUInt32(value - 1);
        }

        internal static uint ToUInt32(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException(Const.InterNetworkExceptionString, "address");
            }
            var b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        private static IPAddress FromUInt32(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }

    /// <summary>
    /// One CIDR block, written "address/length".
    /// </summary>
    [Serializable]
    public sealed class IPCIDRMask
    {
        public IPCIDRMask(IPAddress address, byte cidrLength)
        {
            Address = address;
            CidrLength = cidrLength;
        }

        public IPAddress Address { get; private set; }
        public byte CidrLength { get; private set; }

        public override string ToString()
        {
            return Address + "/" + CidrLength;
        }
    }

    /// <summary>
    /// Lets plug-ins parse and print addresses through the host's interning, once the host has
    /// plugged its functions in; until then the plain IPAddress ones are used.
    /// </summary>
    public static class PluggableIPInterning
    {
        private static Func<string, IPAddress> _tryParse = PlainTryParse;
        private static Func<IPAddress, string> _toString = address => address == null ? null : address.ToString();

        public static void InitializeInterning(Func<string, IPAddress> tryParse, Func<IPAddress, string> toString)
        {
            _tryParse = tryParse;
            _toString = toString;
        }

        public static IPAddress TryParse(string address)
        {
            return _tryParse(address);
        }

        public static string ToString(IPAddress address)
        {
            return _toString(address);
        }

        private static IPAddress PlainTryParse(string address)
        {
            IPAddress parsed;
            return IPAddress.TryParse(address, out parsed) ? parsed : null;
        }
    }
}

namespace Obvilin.ProviderInterface
{
    /// <summary>
    /// Ranges with the same first and last address are equal.
    /// </summary>
    public sealed class IPRangeEqualityComparer : System.Collections.Generic.IEqualityComparer<IPRange>
    {
        public static readonly IPRangeEqualityComparer Instance = new IPRangeEqualityComparer();

        public bool Equals(IPRange x, IPRange y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.FirstAddress.Equals(y.FirstAddress) && x.LastAddress.Equals(y.LastAddress);
        }

        public int GetHashCode(IPRange obj)
        {
            return obj.FirstAddress.GetHashCode() ^ obj.LastAddress.GetHashCode();
        }
    }
}
