/*
 * Abstract base for relay IP addresses. MessagePack stores these polymorphically, tagging the IPv4
 * subclass "4" and the IPv6 subclass "6". Make picks the subclass from the address family and sets
 * its IPAddress; readers get the address back through GetIPAddress.
 */
using MsgPack.Serialization;
using System;
using System.Net;
using System.Net.Sockets;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    [MessagePackKnownType("4", typeof(RemoteStatusRelayIPv4Address))]
    [MessagePackKnownType("6", typeof(RemoteStatusRelayIPv6Address))]
    public abstract class RemoteStatusRelayIPAddress
    {
        #region Constructor

        protected RemoteStatusRelayIPAddress()
        {
        }

        #endregion

        #region Methods

        public static RemoteStatusRelayIPAddress Make(IPAddress address)
        {
            // A null input yields null instead of an exception.
            if (address == null)
            {
                return null;
            }

            switch (address.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    RemoteStatusRelayIPv4Address ipv4address = new RemoteStatusRelayIPv4Address();
                    ipv4address.IPAddress = address;
                    return ipv4address;

                case AddressFamily.InterNetworkV6:
                    RemoteStatusRelayIPv6Address ipv6address = new RemoteStatusRelayIPv6Address();
                    ipv6address.IPAddress = address;
                    return ipv6address;

                // Any family other than IPv4 or IPv6 raises ArgumentOutOfRangeException naming the
                // address parameter.
                default:
                    throw new ArgumentOutOfRangeException("address", "Address family is not IPv4 or IPv6.");
            }
        }

        /// <summary>
        /// Both subclasses return null when they hold no address.
        /// </summary>
        public abstract IPAddress GetIPAddress();

        #endregion
    }
}
