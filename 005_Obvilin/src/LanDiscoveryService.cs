/*
 * Runs LAN presence discovery over UDP: IPv4 broadcast, IPv4 multicast, an IPv4 loopback port and
 * IPv6 multicast. The constructor binds the sockets, starts a receive loop on each and starts a
 * periodic timer. Until Attach supplies a token issuer, every announcement ends early because no
 * token can be issued. After Attach, a datagram matching the probe bytes triggers an announcement
 * on the same IP family. The timer and session changes trigger announcements on both families,
 * with the loopback copy sent only while active. All sends share one lock, since the timer thread
 * and socket callbacks can call Announce at the same time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MessagePack;
using Microsoft.Extensions.Logging;

/// <summary>
/// Must be constructed before use; Attach then enables announcing and Stop ends it. Socket
/// callbacks, timer ticks and Attach/Stop can run on different threads.
/// </summary>
internal sealed class LanDiscoveryService
{
	private UptimeService uptimeService;

	private System.IDisposable sessionSubscription;

	/// <summary>
	/// Fixed at construction; the IPv4 clients exist only when this is true, and every later use of
	/// them is guarded by it.
	/// </summary>
	private readonly bool ipv4Supported;

	private readonly bool ipv6Supported;

	private StateObservable<ClientSession> sessionState;

	/// <summary>
	/// Set by Attach and cleared by Stop; only while true does an announcement also send a separate
	/// token to the loopback port.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// Read by every receive callback before it queues the next receive, so once set each loop ends
	/// after its current datagram.
	/// </summary>
	private bool isStopped;

	/// <summary>
	/// Used as both the first delay and the period, so the first timed announcement comes 20
	/// seconds after construction.
	/// </summary>
	private TimeSpan announceInterval = TimeSpan.FromSeconds(20d);

	private System.Threading.Timer announceTimer;

	/// <summary>
	/// Serializes packet building and sending across the timer thread and the receive callbacks.
	/// </summary>
	private object sendLock = new object();

	private System.Net.Sockets.UdpClient broadcastClient;

	private System.Net.Sockets.UdpClient multicastClient;

	private System.Net.Sockets.UdpClient localClient;

	private System.Net.Sockets.UdpClient ipv6Client;

	/// <summary>
	/// The exact datagram a peer sends to ask for an announcement; HandleReceived compares incoming
	/// data against it byte for byte.
	/// </summary>
	private byte[] probeBytes;

	/// <summary>
	/// Shared by all instances; it tells ExceptionSuppression to pass SocketException only.
	/// </summary>
	private static SocketExceptionFilter socketExceptionFilter = new SocketExceptionFilter();

	private TokenIssuer tokenIssuer;

	private ILogger<LanDiscoveryService> logger;

	public LanDiscoveryService()
	{
		ipv4Supported = IpVersionSupport.HasIPv4();
		ipv6Supported = IpVersionSupport.HasIPv6();
		probeBytes = Obvilin.Service.Shared.UdpAnnouncementConstants.UdpAnnouncementPingRequestIncludingMagicBytes;
		if (ipv4Supported)
		{
			broadcastClient = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetwork)
			{
				EnableBroadcast = true,
				ExclusiveAddressUse = false
			};
			// ReuseAddress is set before Bind because the broadcast and multicast sockets both
			// bind the same port on IPAddress.Any; without it the second Bind would fail with the
			// address in use.
			broadcastClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
			broadcastClient.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
			multicastClient = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetwork)
			{
				ExclusiveAddressUse = false
			};
			multicastClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
			multicastClient.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
			// The group is joined after the socket is bound, as some stacks (Windows) require.
			multicastClient.JoinMulticastGroup(Obvilin.Service.Shared.UdpAnnouncementConstants.IPv4MulticastAddress);
			localClient = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetwork)
			{
				ExclusiveAddressUse = false
			};
			localClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
			// Bound to a separate loopback port, which is also where Announce sends the local
			// token.
			localClient.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpLoopbackPort));
		}
		if (ipv6Supported)
		{
			ipv6Client = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetworkV6)
			{
				ExclusiveAddressUse = false
			};
			ipv6Client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
			ipv6Client.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
			ipv6Client.JoinMulticastGroup(Obvilin.Service.Shared.UdpAnnouncementConstants.IPv6MulticastAddress);
		}
		// Receive loops start only after every socket is created and bound, so no callback can
		// reach a client field that is still null.
		if (ipv4Supported)
		{
			broadcastClient.BeginReceive(new System.AsyncCallback(OnBroadcastReceived), null);
			multicastClient.BeginReceive(new System.AsyncCallback(OnMulticastReceived), null);
			localClient.BeginReceive(new System.AsyncCallback(OnLocalReceived), null);
		}
		if (ipv6Supported)
		{
			ipv6Client.BeginReceive(new System.AsyncCallback(OnIpv6Received), null);
		}
		// The timer starts now, but its ticks send nothing until Attach sets tokenIssuer.
		StartTimer();
	}

	private void OnIpv6Received(System.IAsyncResult result)
	{
		System.Net.IPEndPoint remoteEndPoint = null;
		byte[] data;
		try
		{
			data = ipv6Client.EndReceive(result, ref remoteEndPoint);
		}
		catch (System.Net.Sockets.SocketException)
		{
			// A receive error leaves the socket usable: nothing is handled and the next receive is queued.
			data = System.Array.Empty<byte>();
		}
		// The next receive is queued before handling, so a slow Announce does not delay reading
		// the following datagram.
		if (!isStopped)
		{
			ipv6Client.BeginReceive(new System.AsyncCallback(OnIpv6Received), null);
		}
		HandleReceived(remoteEndPoint, data, true);
	}

	/// <summary>
	/// Answers a probe on the family it came from: a probe over IPv6 calls Announce(false, true),
	/// one over IPv4 calls Announce(true, false). Any other datagram is ignored.
	/// </summary>
	private void HandleReceived(System.Net.IPEndPoint remoteEndPoint, byte[] data, bool isIpv6)
	{
		// The length check comes first so a datagram of a different size is rejected without
		// comparing bytes.
		if (data.Length == probeBytes.Length && ((System.ReadOnlySpan<byte>)data).SequenceEqual((System.ReadOnlySpan<byte>)probeBytes))
		{
			if (isIpv6)
			{
				Announce(false, true);
			}
			else
			{
				Announce(true, false);
			}
		}
	}

	/// <summary>
	/// Same pattern as the IPv6 loop; datagrams on this socket count as IPv4.
	/// </summary>
	private void OnBroadcastReceived(System.IAsyncResult result)
	{
		System.Net.IPEndPoint remoteEndPoint = null;
		byte[] data;
		try
		{
			data = broadcastClient.EndReceive(result, ref remoteEndPoint);
		}
		catch (System.Net.Sockets.SocketException)
		{
			data = System.Array.Empty<byte>();
		}
		if (!isStopped)
		{
			broadcastClient.BeginReceive(new System.AsyncCallback(OnBroadcastReceived), null);
		}
		HandleReceived(remoteEndPoint, data, false);
	}

	private void OnMulticastReceived(System.IAsyncResult result)
	{
		System.Net.IPEndPoint remoteEndPoint = null;
		byte[] data;
		try
		{
			data = multicastClient.EndReceive(result, ref remoteEndPoint);
		}
		catch (System.Net.Sockets.SocketException)
		{
			data = System.Array.Empty<byte>();
		}
		if (!isStopped)
		{
			multicastClient.BeginReceive(new System.AsyncCallback(OnMulticastReceived), null);
		}
		HandleReceived(remoteEndPoint, data, false);
	}

	private void OnLocalReceived(System.IAsyncResult result)
	{
		System.Net.IPEndPoint remoteEndPoint = null;
		byte[] data;
		try
		{
			data = localClient.EndReceive(result, ref remoteEndPoint);
		}
		catch (System.Net.Sockets.SocketException)
		{
			data = System.Array.Empty<byte>();
		}
		if (!isStopped)
		{
			localClient.BeginReceive(new System.AsyncCallback(OnLocalReceived), null);
		}
		HandleReceived(remoteEndPoint, data, false);
	}

	private void StartTimer()
	{
		// System.Threading.Timer calls OnTimer on a thread-pool thread, so it can overlap receive
		// callbacks; sendLock covers that.
		announceTimer = new System.Threading.Timer(OnTimer, null, announceInterval, announceInterval);
	}

	private void OnTimer(object state)
	{
		Announce();
	}

	/// <summary>
	/// Periodic and state-change announcements use every supported family.
	/// </summary>
	private void Announce()
	{
		Announce(ipv4Supported, ipv6Supported);
	}

	private void Announce(bool ipv4, bool ipv6)
	{
		// Requested families are masked by support; for example, an IPv6 probe on an IPv4-only
		// host gives useIpv4 = false and useIpv6 = false, so the method returns at once.
		bool useIpv4 = ipv4 && ipv4Supported;
		bool useIpv6 = ipv6 && ipv6Supported;
		if (!useIpv4 && !useIpv6)
		{
			return;
		}
		// The loopback token is issued with true and the network token below with false; both are
		// null while tokenIssuer is unset.
		byte[] localToken = (useIpv4 && isActive) ? tokenIssuer?.IssueEncryptedToken(true) : null;
		if (localToken != null)
		{
			byte[] localPayload = localToken;
			byte[] localHeader = Obvilin.Service.Shared.UdpAnnouncementConstants.UdpAnnouncementMagicBytes;
			object localLock = sendLock;
			bool localLockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(localLock, ref localLockTaken);
				// Packet layout is header then token; for example, a 4-byte header and a 32-byte
				// token give a 36-byte packet with the token starting at offset 4.
				byte[] localPacket = new byte[localHeader.Length + localPayload.Length];
				localHeader.CopyTo(localPacket, 0);
				localPayload.CopyTo(localPacket, localHeader.Length);
				if (useIpv4 && isActive)
				{
					System.Net.IPEndPoint localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpLoopbackPort);
					logger?.LogInformation(StringTable.GetPropertyName(-1584456441), new object[1] { localEndPoint });
					using (ExceptionSuppression.Suppress(socketExceptionFilter))
					{
						try
						{
							localClient.Send(localPacket, localPacket.Length, localEndPoint);
						}
						catch (Exception ex)
						{
							// Every exception from the send is caught, but only a SocketException
							// is logged; the announcement then carries on with the next target.
							if (ex is System.Net.Sockets.SocketException socketException)
							{
								logger?.LogInformation(StringTable.GetPropertyName(-1584456460), new object[1] { socketException });
							}
						}
					}
				}
			}
			finally
			{
				if (localLockTaken)
				{
					System.Threading.Monitor.Exit(localLock);
				}
			}
		}
		// A second token is issued for the network sends; a null token here stops the method
		// before any network send.
		byte[] token = tokenIssuer?.IssueEncryptedToken(false);
		if (token == null)
		{
			return;
		}
		byte[] payload = token;
		byte[] header = Obvilin.Service.Shared.UdpAnnouncementConstants.UdpAnnouncementMagicBytes;
		object lockObject = sendLock;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(lockObject, ref lockTaken);
			byte[] packet = new byte[header.Length + payload.Length];
			header.CopyTo(packet, 0);
			payload.CopyTo(packet, header.Length);
			if (useIpv4)
			{
				using (ExceptionSuppression.Suppress(socketExceptionFilter))
				{
					try
					{
						// Sent to the limited broadcast address on the shared port, so every IPv4
						// host on the local segment bound to it can receive the packet.
						broadcastClient.Send(packet, packet.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
					}
					catch (Exception ex)
					{
						if (ex is System.Net.Sockets.SocketException socketException)
						{
							logger?.LogInformation(StringTable.GetPropertyName(-1584456515), new object[1] { socketException });
						}
					}
				}
				using (ExceptionSuppression.Suppress(socketExceptionFilter))
				{
					try
					{
						// The same packet also goes to the IPv4 multicast group, reaching
						// listeners that joined it rather than ones relying on broadcast.
						multicastClient.Send(packet, packet.Length, new System.Net.IPEndPoint(Obvilin.Service.Shared.UdpAnnouncementConstants.IPv4MulticastAddress, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
					}
					catch (Exception ex)
					{
						if (ex is System.Net.Sockets.SocketException socketException)
						{
							logger?.LogInformation(StringTable.GetPropertyName(-1584456608), new object[1] { socketException });
						}
					}
				}
			}
			// Returning inside the try still runs the finally, so the lock is released.
			if (!useIpv6)
			{
				return;
			}
			using (ExceptionSuppression.Suppress(socketExceptionFilter))
			{
				try
				{
					ipv6Client.Send(packet, packet.Length, new System.Net.IPEndPoint(Obvilin.Service.Shared.UdpAnnouncementConstants.IPv6MulticastAddress, Obvilin.Service.Shared.UdpAnnouncementConstants.UdpBroadcastPort));
				}
				catch (Exception ex)
				{
					if (ex is System.Net.Sockets.SocketException socketException)
					{
						logger?.LogInformation(StringTable.GetPropertyName(-1584456665), new object[1] { socketException });
					}
				}
			}
		}
		finally
		{
			// lockTaken is true only if Monitor.Enter actually took the lock, so Exit never runs
			// on a lock this call does not hold.
			if (lockTaken)
			{
				Monitor.Exit(lockObject);
			}
		}
	}

	/// <summary>
	/// Announces immediately so a state change is seen without waiting up to one timer period.
	/// </summary>
	private void SetActive(bool active)
	{
		isActive = active;
		Announce();
	}

	/// <summary>
	/// The session value is not used; each change simply triggers a fresh announcement with newly
	/// issued tokens.
	/// </summary>
	private void OnSessionChanged(ClientSession session)
	{
		Announce();
	}

	/// <summary>
	/// Marks SocketException, and only that type, as suppressible.
	/// </summary>
	private sealed class SocketExceptionFilter : ExceptionSuppression.IExceptionFilter
	{
		public bool ShouldSuppress(System.Exception exception)
		{
			if (exception is System.Net.Sockets.SocketException)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Hands the service's identity and announcement issuer to the discovery: from now on it answers
	/// probes and announces every interval, and again whenever the identity changes.
	/// </summary>
	public void Attach(TokenIssuer issuer, StateObservable<ClientSession> sessions, UptimeService uptime, ILogger<LanDiscoveryService> log)
	{
		tokenIssuer = issuer;
		sessionState = sessions;
		uptimeService = uptime;
		logger = log;
		// Subscribed before SetActive, so session changes from this point on also trigger
		// announcements.
		sessionSubscription = sessionState.Subscribe(OnSessionChanged);
		SetActive(true);
	}

	/// <summary>
	/// Stops announcing; each socket stops receiving after its next datagram.
	/// </summary>
	public void Stop()
	{
		// Announce has no stop check, so isActive = false is what keeps later announcements from
		// sending to loopback.
		isStopped = true;
		isActive = false;
		sessionSubscription?.Dispose();
		// A tick already running may still finish its announcement after this call returns.
		announceTimer.Dispose();
	}
}

/// <summary>
/// Adds the ILogger&lt;T&gt; type to ScopedLogger, with the category and the inner logger passed to
/// the base.
/// </summary>
internal sealed class CategoryLogger<T> : ScopedLogger, ILogger<T>, ILogger
{
	public CategoryLogger(string category, ILogger<T> logger)
		: base(category, logger)
	{
	}
}

/// <summary>
/// With false, MessagePack uses the integer keys below instead of property names, so members are
/// serialized by position.
/// </summary>
[MessagePackObject(false)]
public sealed class DiscoveryOptions : MessageBase2
{
	private readonly bool isEnabled;

	private readonly NodeCertificate options;

	/// <summary>
	/// Key 0 and key 1 fix the serialized order; changing them breaks compatibility with data
	/// already written.
	/// </summary>
	[KeyAttribute(0)]
	public bool IsEnabled => isEnabled;

	[KeyAttribute(1)]
	public NodeCertificate Options => options;

	public DiscoveryOptions(bool isEnabled, NodeCertificate options)
	{
		this.isEnabled = isEnabled;
		this.options = options;
	}
}
