/*
 * Reports whether IPv4 or IPv6 can be used: the operating system must support the protocol and at
 * least one network interface must list it.
 */
using System.Linq;

using System.Net.NetworkInformation;

using System.Net.Sockets;

internal static class IpVersionSupport
{
    public static bool HasIPv6()
    {
        // Interfaces are enumerated again on every call; nothing is cached.
        if (Socket.OSSupportsIPv6)
            return NetworkInterface.GetAllNetworkInterfaces()
                .Any((nic) => nic.Supports(NetworkInterfaceComponent.IPv6));

        return false;
    }

    public static bool HasIPv4()
    {
        if (Socket.OSSupportsIPv4)
            return NetworkInterface.GetAllNetworkInterfaces()
                .Any((nic) => nic.Supports(NetworkInterfaceComponent.IPv4));

        return false;
    }
}
