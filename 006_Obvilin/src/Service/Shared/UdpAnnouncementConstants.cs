using System.Linq;
using System.Net;
using System.Text;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Constants for client code that listens for UDP announcements.
    /// </summary>
    public static class UdpAnnouncementConstants
    {
        public const int UdpBroadcastPort = 8778;

        public const int UdpLoopbackPort = 8779;

        /// <summary>
        /// The ping request starts with these same bytes, so a plain magic-bytes prefix check also
        /// matches pings. Test for the ping form first.
        /// </summary>
        public static byte[] UdpAnnouncementMagicBytes { get; } = new UTF8Encoding(false).GetBytes("$SPUA");

        /// <summary>
        /// If this is included at the beginning of a datagram received at a service's  UdpLoopbackPort, it is a "pinger" with a different purpose than other announcement data.
        /// </summary>
        public static byte[] UdpAnnouncementPingRequestIncludingMagicBytes { get; } = UdpAnnouncementMagicBytes.Concat(new UTF8Encoding(false).GetBytes("PING")).ToArray();

        /// <summary>
        /// ff12 is an IPv6 multicast address with the transient flag and link-local scope, so it
        /// stays on the local link.
        /// </summary>
        private static readonly IPAddress _ipv6MulticastAddress = IPAddress.Parse("ff12:7379:7370:6561:6365:7564:7061:6e6e"); // "obvilin"
        public static IPAddress IPv6MulticastAddress => _ipv6MulticastAddress;

        private static readonly IPAddress _ipv4MulticastAddress = IPAddress.Parse("239.115.117.97"); // "sua"
        public static IPAddress IPv4MulticastAddress => _ipv4MulticastAddress;
    }
}
