namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reactive.Linq;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// This machine's own addresses: the unicast addresses of its network interfaces. They are
    /// read once and kept (the first call may be slow, so Program makes it early on a background
    /// thread).
    /// </summary>
    public static class LocalIPs
    {
        private static readonly object _lock = new object();
        private static IPAddress[] _localIPs;

        public static IPAddress[] GetLocalIPs()
        {
            lock (_lock)
            {
                if (_localIPs == null)
                {
                    _localIPs = NetworkInterface.GetAllNetworkInterfaces()
                        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                        .Select(u => IPInterning.TryParse(u.Address.ToString()))
                        .Where(a => a != null)
                        .Distinct()
                        .ToArray();
                }
                return _localIPs;
            }
        }

        /// <summary>
        /// Each interface address with its interface.
        /// </summary>
        public static Tuple<IPAddress, NetworkInterface>[] GetLocalIPsAndNetworkInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => Tuple.Create(u.Address, n)))
                .ToArray();
        }

        /// <summary>
        /// The IPv4 subnet of each interface address (address and mask).
        /// </summary>
        public static IPRange[] GetRangesOfLocalInterfacesSubnet()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork && u.IPv4Mask != null)
                .Select(u => IPRange.FromMask(u.Address, u.IPv4Mask))
                .ToArray();
        }

        public static bool IsLoopbackAddress(IPAddress address)
        {
            return IPAddress.IsLoopback(address);
        }

        public interface ICurrentLocalIPs
        {
            IPAddress[] AddressesToLocalInterfacesIncludingIPv6 { get; }
        }

        private sealed class CurrentLocalIPs : ICurrentLocalIPs
        {
            public IPAddress[] AddressesToLocalInterfacesIncludingIPv6 { get; set; }
        }

        /// <summary>
        /// The current addresses (read once, like GetLocalIPs), given to each subscriber.
        /// </summary>
        public static IObservable<ICurrentLocalIPs> CurrentValues
        {
            get { return Observable.Defer(() => Observable.Return<ICurrentLocalIPs>(new CurrentLocalIPs { AddressesToLocalInterfacesIncludingIPv6 = GetLocalIPs() })); }
        }
    }
}
