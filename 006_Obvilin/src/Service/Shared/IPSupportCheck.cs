/*
 * Reports whether the OS supports IPv6 or IPv4 and at least one network interface supports that
 * same protocol, rechecking the interfaces on every call.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Obvilin.Service.Shared
{
    internal static class IPSupportCheck
    {
        public static bool IsIPv6SupportedAndHasNetworkInterface()
        {
            if (System.Net.Sockets.Socket.OSSupportsIPv6)
            {
                // With no interfaces listed, Any gives false, so OS support alone is not enough.
                return NetworkInterface.GetAllNetworkInterfaces().Any(ni => ni.Supports(NetworkInterfaceComponent.IPv6));
            }
            return false;
        }

        public static bool IsIPv4SupportedAndHasNetworkInterface()
        {
            if (System.Net.Sockets.Socket.OSSupportsIPv4)
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(ni => ni.Supports(NetworkInterfaceComponent.IPv4));
            }
            return false;
        }
    }
}
