/*
 * Finds peers over UDP using up to four sockets: an IPv4 broadcast listener, an IPv4 multicast
 * listener, an IPv4 loopback listener and an IPv6 multicast socket. Start binds each enabled
 * socket, arms an asynchronous receive on it, and then sends one fixed announce payload to each
 * destination on a background task. Every receive callback passes the datagram, its sender and
 * transport flags to HandleIncomingBlipPacket, then re-arms the same socket. Setup failures on the
 * multicast, loopback or IPv6 sockets set a disabled flag, which later checks use to skip that
 * socket. PeerTable and PeerEntry keep one record per node and endpoint. GetPeerStream exposes
 * peerFoundSubject as a read-only stream.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Net.NetworkInformation;
using System.Reactive.Linq;

internal sealed partial class UdpDiscoveryService
{
    /// <summary>
    /// The broadcast, IPv4 multicast and IPv6 sockets all bind this port. They can share it because
    /// each sets ReuseAddress and ExclusiveAddressUse = false before binding.
    /// </summary>
    private const int BroadcastPort = 8778;
    private const int LoopbackPort = 8779;

    private readonly IIdResolver idResolver;
    private readonly Subject<IPeer> peerFoundSubject;
    private readonly bool enableIPv4;
    private readonly bool enableIPv6;
    private readonly byte[] announceBytes;
    private readonly IObservable<IPeer> peerFound;
    private readonly ReportSink reporter;
    private readonly Dictionary<Guid, PeerTable> foundServersByGuid = new();
    private readonly object dictionaryLock = new();

    private UdpClient? broadcastListenerIPv4;
    private UdpClient? loopbackListenerIPv4;
    private UdpClient? multicastListenerIPv4;

    /// <summary>
    /// Each flag is set to true when the matching socket setup throws. Later checks in
    /// StartUdpListen and SendAllAsync then skip that socket instead of using a half-configured
    /// one.
    /// </summary>
    private bool ipv6Disabled;
    private bool ipv4MulticastDisabled;
    private bool loopbackListenerDisabled;
    /// <summary>
    /// This socket both receives (MulticastReceiveCompletedIPv6) and sends the IPv6 announce
    /// (SendIpv6Async).
    /// </summary>
    private UdpClient? multicastSenderIPv6;

    public UdpDiscoveryService(IIdResolver idResolver)
    {
        this.idResolver = idResolver;
        peerFoundSubject = new Subject<IPeer>();
        // AsObservable hides the Subject, so subscribers cannot push values into the stream.
        peerFound = peerFoundSubject.AsObservable();
        announceBytes = MulticastAddresses.jaj();
        reporter = LoggerFactory.qlp(StringTable.Lookup(-274378684));
        // IPv4 and IPv6 support are each decided once, here. When IPv4 support is false,
        // StartUdpListen creates no IPv4 sockets and sends no IPv4 announce.
        enableIPv4 = NetworkSupport.HasIPv4Support();
        enableIPv6 = NetworkSupport.HasIPv6Support();
    }

    public IObservable<IPeer> GetPeerStream()
    {
        return peerFound;
    }

    /// <summary>
    /// Starts UDP-based discovery.
    /// </summary>
    public void Start()
    {
        StartUdpListen();
    }

    /// <summary>
    /// Sockets are bound and receiving before the announce tasks start, because the send methods
    /// read these socket fields and need them assigned.
    /// </summary>
    private void StartUdpListen()
    {
        const int broadcastPort = BroadcastPort;
        const int loopbackPort = LoopbackPort;

        if (enableIPv4)
        {
            // EnableBroadcast lets this socket send the announce to the broadcast address in
            // SendAllAsync as well as receive broadcasts. ReuseAddress is set before Bind because
            // the option only affects later binds.
            broadcastListenerIPv4 = new UdpClient(AddressFamily.InterNetwork)
            {
                EnableBroadcast = true,
                ExclusiveAddressUse = false
            };
            broadcastListenerIPv4.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            broadcastListenerIPv4.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
            broadcastListenerIPv4.BeginReceive(BroadcastReceiveCompletedIPv4, state: null);

            if (!ipv4MulticastDisabled)
            {
                multicastListenerIPv4 = new UdpClient(AddressFamily.InterNetwork)
                {
                    ExclusiveAddressUse = false
                };
                try
                {
                    // The group is joined after Bind; any exception in this block sets
                    // ipv4MulticastDisabled and the listener is then left unused.
                    multicastListenerIPv4.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    multicastListenerIPv4.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
                    multicastListenerIPv4.JoinMulticastGroup(MulticastAddresses.jah());
                    multicastListenerIPv4.BeginReceive(MulticastReceiveCompletedIPv4, state: null);
                }
                catch
                {
                    ipv4MulticastDisabled = true;
                }
            }

            if (!loopbackListenerDisabled)
            {
                // The endpoint is created outside the try so that the catch can include it in its
                // report.
                IPEndPoint loopbackIPEndPoint = new(IPAddress.Loopback, loopbackPort);
                try
                {
                    loopbackListenerIPv4 = new UdpClient(AddressFamily.InterNetwork)
                    {
                        ExclusiveAddressUse = false,
                    };
                    loopbackListenerIPv4.Client.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.ReuseAddress, true);
                    // Binding to the loopback address means this socket only receives datagrams
                    // sent from the same machine to LoopbackPort.
                    loopbackListenerIPv4.Client.Bind(loopbackIPEndPoint);
                    loopbackListenerIPv4.BeginReceive(LoopbackReceiveCompletedIPv4, state: null);
                    reporter.Report($"{StringTable.Lookup(-274378650)}{loopbackIPEndPoint}{StringTable.Lookup(-274378624)}");
                }
                catch (Exception ex)
                {
                    reporter.Report($"{StringTable.Lookup(-274378610)}{loopbackIPEndPoint}{StringTable.Lookup(-274357994)}{ex}");
                    loopbackListenerDisabled = true;
                }
            }
            else
            {
                // Reached only when loopbackListenerDisabled was already true before this call.
                reporter.Report(StringTable.Lookup(-274378534));
            }
        }

        if (enableIPv6 && !ipv6Disabled)
        {
            // If any setup step below throws, ipv6Disabled stops both the IPv6 receive loop and
            // the IPv6 announce started at the end of StartUdpListen.
            multicastSenderIPv6 = new UdpClient(AddressFamily.InterNetworkV6) { ExclusiveAddressUse = false };
            try
            {
                multicastSenderIPv6.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                multicastSenderIPv6.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, broadcastPort));
                multicastSenderIPv6.JoinMulticastGroup(MulticastAddresses.jag());
                multicastSenderIPv6.BeginReceive(MulticastReceiveCompletedIPv6, state: null);
            }
            catch
            {
                ipv6Disabled = true;
            }
        }

        if (enableIPv4)
        {
            // The task runs on the thread pool and is not awaited, so Start returns without
            // waiting for the announce to go out.
            _ = Task.Run(SendAllAsync);
        }

        if (enableIPv6 && !ipv6Disabled)
        {
            _ = Task.Run(SendIpv6Async);
        }
    }

    /// <summary>
    /// Sends the announce once to the IPv6 group on BroadcastPort, using the same socket that
    /// listens there.
    /// </summary>
    private async Task SendIpv6Async()
    {
        // IPV6
        await multicastSenderIPv6.SendAsync(announceBytes, announceBytes.Length,
            new IPEndPoint(MulticastAddresses.jag(), BroadcastPort));
    }

    /// <summary>
    /// Sends in sequence: first to the broadcast address, then to the multicast group, then to the
    /// loopback port. Each send awaits the previous one, so an exception from an earlier send stops
    /// the later ones.
    /// </summary>
    private async Task SendAllAsync()
    {
        // IPv4
        await broadcastListenerIPv4.SendAsync(announceBytes, announceBytes.Length,
            new IPEndPoint(IPAddress.Broadcast, BroadcastPort));

        if (!ipv4MulticastDisabled)
        {
            await multicastListenerIPv4.SendAsync(announceBytes, announceBytes.Length,
                new IPEndPoint(MulticastAddresses.jah(), BroadcastPort));
        }

        if (!loopbackListenerDisabled)
        {
            await loopbackListenerIPv4.SendAsync(announceBytes, announceBytes.Length,
                new IPEndPoint(IPAddress.Loopback, LoopbackPort));
        }
    }

    /// <summary>
    /// EndReceive fills remoteEp with the sender's address. The next BeginReceive is issued only
    /// after HandleIncomingBlipPacket returns, so datagrams on this socket are handled one at a
    /// time.
    /// </summary>
    private void MulticastReceiveCompletedIPv6(IAsyncResult ar)
    {
        IPEndPoint? remoteEp = null;
        byte[] recvBuffer = multicastSenderIPv6.EndReceive(ar, ref remoteEp);

        HandleIncomingBlipPacket(remoteEp, recvBuffer, isIPv6: true, isLoopback: false);

        multicastSenderIPv6.BeginReceive(MulticastReceiveCompletedIPv6, state: null);
    }

    /// <summary>
    /// Follows the same receive-handle-rearm pattern as the IPv6 callback, and also reports the
    /// sender before handling the datagram.
    /// </summary>
    private void MulticastReceiveCompletedIPv4(IAsyncResult ar)
    {
        IPEndPoint? remoteEp = null;
        byte[] recvBuffer = multicastListenerIPv4.EndReceive(ar, ref remoteEp);

        reporter.Report($"{StringTable.Lookup(-274377961)}{remoteEp}");

        HandleIncomingBlipPacket(remoteEp, recvBuffer, isIPv6: false, isLoopback: false);

        multicastListenerIPv4.BeginReceive(MulticastReceiveCompletedIPv4, state: null);
    }

    private void BroadcastReceiveCompletedIPv4(IAsyncResult ar)
    {
        IPEndPoint? remoteEp = null;
        byte[] recvBuffer = broadcastListenerIPv4.EndReceive(ar, ref remoteEp);

        reporter.Report($"{StringTable.Lookup(-274378507)}{remoteEp}");

        HandleIncomingBlipPacket(remoteEp, recvBuffer, isIPv6: false, isLoopback: false);

        broadcastListenerIPv4.BeginReceive(BroadcastReceiveCompletedIPv4, state: null);
    }

    /// <summary>
    /// This is the only callback that passes isLoopback: true. That lets packets arriving on the
    /// loopback listener be told apart from the same sender heard on other sockets.
    /// </summary>
    private void LoopbackReceiveCompletedIPv4(IAsyncResult ar)
    {
        IPEndPoint? remoteEp = null;
        byte[] recvBuffer = loopbackListenerIPv4.EndReceive(ar, ref remoteEp);

        reporter.Report($"{StringTable.Lookup(-274377935)}{remoteEp}");

        HandleIncomingBlipPacket(remoteEp, recvBuffer, isIPv6: false, isLoopback: true);

        loopbackListenerIPv4.BeginReceive(LoopbackReceiveCompletedIPv4, state: null);
    }

    /// <summary>
    /// Holds every endpoint through which one node ID has been heard. The same node seen from two
    /// addresses, or at one address both with and without the loopback flag, gets two separate
    /// PeerEntry objects.
    /// </summary>
    private sealed class PeerTable
    {
        private readonly Guid nodeID;
        private readonly Dictionary<EndpointKey, PeerEntry> foundServersByIp = new();

        public PeerTable(Guid nodeID)
        {
            this.nodeID = nodeID;
        }

        public Guid NodeID => nodeID;

        /// <summary>
        /// Updates data for the supplied <paramref name="announce"/> and returns the generated <see cref="PeerEntry"/> and
        /// <see langword="true"/> if a new server instance was created or <see langword="false"/> otherwise.
        /// </summary>
        public (IPeer server, bool isNew) RegisterEndpoint(IPeer2 announce,
            IPEndPoint receivedEndPoint, bool isLoopback, DateTime receivedDt)
        {
            // The table's node ID is fixed at construction, so an announce for another node is
            // rejected instead of being filed here.
            if (announce.NodeID != NodeID)
            {
                throw new ArgumentException(StringTable.Lookup(-274378738),
                    StringTable.Lookup(-274378657));
            }

            // EndpointKey is a record struct, so two keys match when their IPEndPoint values and
            // flags are equal, and IPEndPoint equality compares address and port. A second packet
            // from the same address and port with the same flag therefore finds the existing
            // entry.
            EndpointKey pointKey = new EndpointKey(receivedEndPoint, isLoopback);
            if (foundServersByIp.TryGetValue(pointKey, out var existing))
            {
                // Refresh replaces the node data and last-seen time. It keeps the original
                // endpoint and loopback flag, which are already part of the key.
                existing.Refresh(announce, receivedDt);
                return (existing, false);
            }

            var newRelay = new PeerEntry(announce, receivedEndPoint, isLoopback, receivedDt);
            foundServersByIp[pointKey] = newRelay;
            return (newRelay, true);
        }

        internal record struct EndpointKey(IPEndPoint Endpoint, bool BroadcastFlag);
    }

    /// <summary>
    /// Represents one node seen at one endpoint. Node data and the last-seen time change through
    /// Refresh, while the ID, endpoint, transport and loopback flag are fixed at creation.
    /// </summary>
    internal sealed class PeerEntry : IPeer
    {
        private DateTime mostRecentReceiveDateTimeUtc;
        private IPeer2 node;
        private readonly TransportKind transport;
        private readonly Guid nodeId;
        private readonly IPEndPoint endPoint;
        private readonly bool isLoopback;

        public PeerEntry(IPeer2 announce, IPEndPoint receivedEndpoint, bool isLoopback,
            DateTime receivedUtc)
        {
            // The ID is taken from the first announce and Refresh never changes it. PeerTable
            // checks the ID before calling Refresh.
            nodeId = announce.NodeID;
            transport = TransportKind.Udp;
            SetNode(announce);
            endPoint = receivedEndpoint;
            this.isLoopback = isLoopback;
            SetReceiveDateTime(receivedUtc);
        }

        public void Refresh(IPeer2 data, DateTime receivedDt)
        {
            SetNode(data);
            SetReceiveDateTime(receivedDt);
        }

        public DateTime GetLastSeen()
        {
            return mostRecentReceiveDateTimeUtc;
        }

        private void SetReceiveDateTime(DateTime receivedDt)
        {
            mostRecentReceiveDateTimeUtc = receivedDt;
        }

        public IPeer2 Node => node;

        private void SetNode(IPeer2 value)
        {
            node = value;
        }

        public TransportKind Transport => transport;

        public Guid NodeID => nodeId;

        /// <summary>
        /// Always null for entries created from UDP discovery.
        /// </summary>
        public Guid? OptionalId => null;

        public IPEndPoint? EndPoint => GetEndPoint();

        public IPEndPoint GetEndPoint()
        {
            return endPoint;
        }

        /// <summary>
        /// Computed on every read. It returns true for a loopback address; otherwise it returns
        /// true when any local network interface currently has a unicast address equal to the
        /// sender's. Because interfaces are enumerated each time, the result can change as
        /// interfaces come and go.
        /// </summary>
        public bool IsLocalAddress
        {
            get
            {
                return IPAddress.IsLoopback(GetEndPoint().Address) ||
                       NetworkInterface.GetAllNetworkInterfaces().Any(HasSameAddress);

                bool HasSameAddress(NetworkInterface networkInterface)
                {
                    return networkInterface.GetIPProperties().UnicastAddresses.Any(IsSameIPAddress);
                }

                bool IsSameIPAddress(UnicastIPAddressInformation address)
                {
                    return address.Address.Equals(GetEndPoint().Address);
                }
            }
        }

        /// <summary>
        /// Records which listener received the packet, not anything about the address itself;
        /// IsLocalAddress checks the address.
        /// </summary>
        public bool IsLoopback => isLoopback;
    }
}
