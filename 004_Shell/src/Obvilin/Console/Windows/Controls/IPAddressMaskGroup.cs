using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Obvilin.Common;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The subnet an address belongs to, as the access report groups addresses when it groups by
    /// subnet: a /24 for IPv4, a /64 for IPv6. One instance per subnet.
    /// </summary>
    public sealed class IPAddressMaskGroup
    {
        private static readonly ConcurrentDictionary<IPRange, IPAddressMaskGroup> groups = new ConcurrentDictionary<IPRange, IPAddressMaskGroup>();

        private IPAddressMaskGroup(IPRange range)
        {
            Range = range;
        }

        public IPRange Range { get; }

        public static IPAddressMaskGroup GetOrCreateBipGroup(IPAddress address)
        {
            var range = IPRange.FromPrefix(address, address.AddressFamily == AddressFamily.InterNetworkV6 ? (byte)64 : (byte)24);
            return groups.GetOrAdd(range, r => new IPAddressMaskGroup(r));
        }

        public override string ToString() => Range.ToString();
    }
}
