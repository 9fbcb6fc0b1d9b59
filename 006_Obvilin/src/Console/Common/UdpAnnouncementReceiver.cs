/*
 * Listens for node announcements over UDP on IPv4 broadcast, IPv4 multicast, IPv4 loopback and
 * IPv6 multicast, and first sends a ping request on each channel to prompt replies. Each receive
 * callback passes its datagram to HandleReceiving and then waits for the next one. HandleReceiving
 * checks the magic prefix and a 4-byte Murmur hash, reads the MessagePack envelope, and opens the
 * box with key pairs seeded from the license group IDs the delegate returns or from a null group.
 * Results are kept per node ID in _byNode under _lock, and every accepted announcement is pushed
 * to EndpointsObservable.
 */
using MessagePack;
using Murmur;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Obvilin.Backend.Client;
using Sodium;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Known;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	internal class UdpAnnouncementReceiver
	{
		#region CurrentDiscoveredEndpointNodeGroup

		/// <summary>
		/// Holds every endpoint seen for one node, keyed by sender address plus the loopback flag,
		/// so the same address heard via loopback and via the subnet counts as two entries.
		/// </summary>
		private class CurrentDiscoveredEndpointNodeGroup
		{
			public Guid NodeID { get; }

			public CurrentDiscoveredEndpointNodeGroup(Guid nodeID)
			{
				NodeID = nodeID;
			}

			private readonly Dictionary<IPEndPointAndLoopback, CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint> _endpoints = new Dictionary<IPEndPointAndLoopback, CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint>();
			public (IDiscoveredEndpoint DiscoveredEndpoint, bool IsNew) Update(UdpAnnouncementSignedDataModel signedData, IPEndPoint endPoint, bool fromLoopback, DateTime when)
			{
				if (signedData.NodeID != NodeID)
					throw new ArgumentException("Announcement data does not match node ID", nameof(signedData));

				var key = new IPEndPointAndLoopback(endPoint, fromLoopback);
				if (_endpoints.TryGetValue(key, out var item)) {
					item.Update(signedData, when);
					return (item, false);
				} else {
					var newDiscoveredEndpoint = new CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint(signedData, endPoint, fromLoopback, when);
					_endpoints[key] = newDiscoveredEndpoint;
					return (newDiscoveredEndpoint, true);
				}
			}

			/// <summary>
			/// Record struct equality compares both members, and IPEndPoint equality compares
			/// address and port, so repeated datagrams from one sender map to the same key.
			/// </summary>
			private record struct IPEndPointAndLoopback(IPEndPoint Endpoint, bool FromLoopback) { }
		}

		#endregion

		#region CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint

		/// <summary>
		/// NodeID, EndPoint and the loopback flag are fixed at creation. SignedData and Updated are
		/// replaced on every later announcement from the same key.
		/// </summary>
		internal class CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint : IDiscoveredEndpoint
		{
			public CurrentDiscoveredEndpointNodeGroupDiscoveredEndpoint(UdpAnnouncementSignedDataModel signedData, IPEndPoint endPoint, bool fromLoopback, DateTime when)
			{
				NodeID = signedData.NodeID;
				EndpointType = DiscoveredEndpointType.Udp;
				SignedData = signedData;
				EndPoint = endPoint;
				DiscoveredFromLoopback = fromLoopback;
				Updated = when;
			}

			public void Update(UdpAnnouncementSignedDataModel signedData, DateTime when)
			{
				SignedData = signedData;
				Updated = when;
			}

			public DateTime Updated { get; private set; }
			public UdpAnnouncementSignedDataModel SignedData { get; private set; }
			public DiscoveredEndpointType EndpointType { get; }

			public Guid NodeID { get; }
			/// <summary>
			/// Endpoints found by UDP announcement carry no tunnel, so this is always null.
			/// </summary>
			public Guid? TunnelID => null;
			public IPEndPoint? IPEndPoint => EndPoint;
			public IPEndPoint EndPoint { get; }

			/// <summary>
			/// True when the sender address is a loopback address or equals a unicast address of
			/// any local interface, meaning the sender is this machine. It enumerates the
			/// interfaces again on every read.
			/// </summary>
			public bool LooksLikeLoopback => IPAddress.IsLoopback(EndPoint.Address) || NetworkInterface.GetAllNetworkInterfaces().Any(inf => inf.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.Equals(EndPoint.Address)));
			public bool DiscoveredFromLoopback { get; }
		}

		#endregion

		private readonly IUdpAnnouncementReceiverLicenseGroupDelegate _licenseGroupDelegate;
		/// <summary>
		/// OnNext is called inside _lock on a socket callback thread, so subscribers run there
		/// while the lock is held.
		/// </summary>
		private readonly Subject<IDiscoveredEndpoint> _endpointSubject;

		public IObservable<IDiscoveredEndpoint> EndpointsObservable { get; }

		public UdpAnnouncementReceiver(IUdpAnnouncementReceiverLicenseGroupDelegate licenseGroupDelegate)
		{
			_licenseGroupDelegate = licenseGroupDelegate;
			_endpointSubject = new Subject<IDiscoveredEndpoint>();
			EndpointsObservable = _endpointSubject.AsObservable();

			// The same bytes are sent as pings and are compared in HandleReceiving, so our own
			// pings echoed back to our listeners are dropped.
			_pingRequest = UdpAnnouncementConstants.UdpAnnouncementPingRequestIncludingMagicBytes;

			_logger = InAppLog.MakeLogger("UdpAnnouncementReceiver");

			// These two flags decide which socket families StartUdpLooking creates at all.
			_useIPv4 = IPSupportCheck.IsIPv4SupportedAndHasNetworkInterface();
			_useIPv6 = IPSupportCheck.IsIPv6SupportedAndHasNetworkInterface();
		}

		/// <summary>
		/// Guarded by _lock. Entries are only added, never removed.
		/// </summary>
		private readonly Dictionary<Guid, CurrentDiscoveredEndpointNodeGroup> _byNode = new Dictionary<Guid, CurrentDiscoveredEndpointNodeGroup>();
		private readonly object _lock = new object();

		private readonly byte[] _pingRequest;
		private readonly bool _useIPv4;
		private readonly bool _useIPv6;

		public void Start()
		{
			StartUdpLooking();
		}

		private UdpClient? _udpClient4, _udpClient4Loopback, _udpClient4Multicast;
		private UdpClient? _udpClient6;
		/// <summary>
		/// Each flag starts false and is set when that socket's setup fails. The ping tasks check
		/// it so they never send on a socket that failed.
		/// </summary>
		private bool _disabledIPv6, _disabledIPv4Multicast, _disabledIPv4Loopback;
		private readonly InAppLogger _logger;

		private void StartUdpLooking()
		{
			var port = UdpAnnouncementConstants.UdpBroadcastPort;
			var loopbackPort = UdpAnnouncementConstants.UdpLoopbackPort;

			// start listening first
			if (_useIPv4)
			{
				// The broadcast socket and the multicast socket both bind Any on the same port,
				// with ExclusiveAddressUse turned off.
				_udpClient4 = new UdpClient(AddressFamily.InterNetwork)
				{
					EnableBroadcast = true,
					ExclusiveAddressUse = false
				};
				_udpClient4.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
				// Unlike the other sockets, this setup has no try block, so a bind failure here is
				// thrown out of Start.
				_udpClient4.Client.Bind(new IPEndPoint(IPAddress.Any, port));
				_udpClient4.BeginReceive(FinishReceive4, null);
				if (!_disabledIPv4Multicast)
				{
					_udpClient4Multicast = new UdpClient(AddressFamily.InterNetwork)
					{
						ExclusiveAddressUse = false
					};
					try
					{
						_udpClient4Multicast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
						_udpClient4Multicast.Client.Bind(new IPEndPoint(IPAddress.Any, port));
						_udpClient4Multicast.JoinMulticastGroup(UdpAnnouncementConstants.IPv4MulticastAddress);
						_udpClient4Multicast.BeginReceive(FinishReceive4Multicast, null);
					}
					catch
					{
						// A multicast failure only disables multicast. The broadcast listener
						// keeps running.
						_disabledIPv4Multicast = true;
					}
				}
				if (!_disabledIPv4Loopback)
				{
					// Loopback uses its own port, bound only on the loopback address.
					var ep = new IPEndPoint(IPAddress.Loopback, loopbackPort);
					try
					{
						_udpClient4Loopback = new UdpClient(AddressFamily.InterNetwork)
						{
							ExclusiveAddressUse = false
						};
						_udpClient4Loopback.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
						_udpClient4Loopback.Client.Bind(ep);
						_udpClient4Loopback.BeginReceive(FinishReceive4Loopback, null);
						_logger.Log($"receiving loopback for {ep}...");
					}
					catch (Exception ex)
					{
						_logger.Log($"ERROR trying to receive loopback for {ep}; {ex}");
						_disabledIPv4Loopback = true;
					}
				}
				else
				{
					_logger.Log("IPv4 loopback disabled");
				}
			}

			if (_useIPv6 && !_disabledIPv6)
			{
				_udpClient6 = new UdpClient(AddressFamily.InterNetworkV6)
				{
					ExclusiveAddressUse = false
				};
				try
				{
					_udpClient6.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
					_udpClient6.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
					_udpClient6.JoinMulticastGroup(UdpAnnouncementConstants.IPv6MulticastAddress);
					_udpClient6.BeginReceive(FinishReceive6, null);
				}
				catch
				{
					// Any failure in IPv6 setup disables IPv6 for both receiving and pinging.
					_disabledIPv6 = true;
				}
			}

			// send the pings later, in case our listeners haven't been bound yet
			if (_useIPv4)
			{
				// The pings are sent fire-and-forget after all listeners have begun receiving. Any
				// exception inside the task is not observed.
				_ = Task.Run(async () =>
				{
					// This broadcast also reaches our own broadcast listener, where the ping check
					// discards it.
					await _udpClient4!.SendAsync(_pingRequest, _pingRequest.Length, new IPEndPoint(IPAddress.Broadcast, port));
					if (!_disabledIPv4Multicast)
						await _udpClient4Multicast!.SendAsync(_pingRequest, _pingRequest.Length, new IPEndPoint(UdpAnnouncementConstants.IPv4MulticastAddress, port));
					if (!_disabledIPv4Loopback)
						await _udpClient4Loopback!.SendAsync(_pingRequest, _pingRequest.Length, new IPEndPoint(IPAddress.Loopback, loopbackPort));
				});
			}
			if (_useIPv6 && !_disabledIPv6)
			{
				_ = Task.Run(async () =>
				{
					await _udpClient6!.SendAsync(_pingRequest, _pingRequest.Length, new IPEndPoint(UdpAnnouncementConstants.IPv6MulticastAddress, port));
				});
			}
		}

		/// <summary>
		/// Each callback follows the same pattern: EndReceive, then handle the data, then re-arm
		/// the receive. Only SocketException is caught; on it the error is logged and the receive
		/// is re-armed without handling. Any other exception escapes and ends that socket's receive
		/// loop.
		/// </summary>
		private void FinishReceive6(IAsyncResult ar)
		{
			IPEndPoint? remoteEndPoint = null;
			byte[] bytes;
			try
			{
				bytes = _udpClient6!.EndReceive(ar, ref remoteEndPoint);
			}
			catch (SocketException ex)
			{
				_logger.Log($"receive error on 6 multicast; {ex.SocketErrorCode}");
				_udpClient6!.BeginReceive(FinishReceive6, null);
				return;
			}

			HandleReceiving(remoteEndPoint, bytes, true, false);
			_udpClient6.BeginReceive(FinishReceive6, null);
		}

		private void FinishReceive4(IAsyncResult ar)
		{
			IPEndPoint? remoteEndPoint = null;
			byte[] bytes;
			try
			{
				bytes = _udpClient4!.EndReceive(ar, ref remoteEndPoint);
			}
			catch (SocketException ex)
			{
				_logger.Log($"receive error on 4 broadcast; {ex.SocketErrorCode}");
				_udpClient4!.BeginReceive(FinishReceive4, null);
				return;
			}

			_logger.Log($"receiving 4 broadcast; {remoteEndPoint}");

			HandleReceiving(remoteEndPoint, bytes, false, false);
			_udpClient4.BeginReceive(FinishReceive4, null);
		}

		private void FinishReceive4Multicast(IAsyncResult ar)
		{
			IPEndPoint? remoteEndPoint = null;
			byte[] bytes;
			try
			{
				bytes = _udpClient4Multicast!.EndReceive(ar, ref remoteEndPoint);
			}
			catch (SocketException ex)
			{
				_logger.Log($"receive error on 4 multicast; {ex.SocketErrorCode}");
				_udpClient4Multicast!.BeginReceive(FinishReceive4Multicast, null);
				return;
			}

			_logger.Log($"receiving 4 multicast; {remoteEndPoint}");

			HandleReceiving(remoteEndPoint, bytes, false, false);
			_udpClient4Multicast.BeginReceive(FinishReceive4Multicast, null);
		}

		private void FinishReceive4Loopback(IAsyncResult ar)
		{
			IPEndPoint? remoteEndPoint = null;
			byte[] bytes;
			try
			{
				bytes = _udpClient4Loopback!.EndReceive(ar, ref remoteEndPoint);
			}
			catch (SocketException ex)
			{
				_logger.Log($"receive error on 4 loopback; {ex.SocketErrorCode}");
				_udpClient4Loopback!.BeginReceive(FinishReceive4Loopback, null);
				return;
			}

			_logger.Log($"receiving 4 loopback; {remoteEndPoint}");

			// Only the loopback socket marks its datagrams as fromLoopback.
			HandleReceiving(remoteEndPoint, bytes, false, true);
			_udpClient4Loopback.BeginReceive(FinishReceive4Loopback, null);
		}

		/// <summary>
		/// Datagram layout: magic bytes, then a 4-byte hash, then the MessagePack envelope.
		/// Datagrams that don't start with the magic bytes are ignored silently.
		/// </summary>
		private void HandleReceiving(IPEndPoint remoteEndPoint, byte[] bytes, bool isIPv6, bool fromLoopback)
		{
			var span = bytes.AsSpan();

			// ignore announce requests
			if (span.Length == _pingRequest.Length
				&& span.SequenceEqual(_pingRequest))
				return;

			// handle the blob as a raw announcement
			var magicBytes = UdpAnnouncementConstants.UdpAnnouncementMagicBytes;
			if (span.StartsWith(magicBytes))
			{
				var rest = span.Slice(magicBytes.Length);
				try
				{
					// If fewer than 4 bytes follow the magic prefix, Slice throws. The catch at
					// the end of this method then logs "not valid".
					var hashedData = rest.Slice(0, 4);
					var messagepackData = rest.Slice(4);

					// Murmur3 32-bit with seed 0 over the MessagePack bytes. It is compared in
					// fixed time against the transmitted 4 bytes, and a mismatch drops the
					// datagram without logging.
					var computedMessagepackHash = MurmurHash.Create32(0, true).ComputeHash(messagepackData.ToArray());
					var hashMatches = CryptographicOperations.FixedTimeEquals(computedMessagepackHash, hashedData);
					if (!hashMatches)
					{
						return;
					}

					_logger.Log($"received raw announcement from {remoteEndPoint} via {(fromLoopback ? "loopback" : "subnet")}; hash {BitConverter.ToString(computedMessagepackHash)}");
					// The outer Nonce seeds the key derivation. BoxNonce, Mac and EncryptedData
					// feed the detached box open.
					var encryptedEnvelope = MessagePackSerializer.Deserialize<UdpAnnouncementEncryptedEnvelopeModel>(messagepackData.ToArray(), cancellationToken: default);
					var encryptedNonce = encryptedEnvelope.Nonce;

					UdpAnnouncementModel? decryptedEnclosedModel = null;
					var licenseGroupPartial = encryptedEnvelope.LicenseGroupPartial;
					if (licenseGroupPartial is not null)
					{
						// we have a ServiceLicense that we want to try to decrypt this message with...
						var licenseGroupIDs = _licenseGroupDelegate.ResolveLicenseGroupIDs(licenseGroupPartial);
						foreach (var groupID in licenseGroupIDs)
						{
							var boxSeed = UdpAnnouncementBaseCrypto.GetPublicBoxSeed(groupID, encryptedNonce);
							var boxKeyPair = PublicKeyBox.GenerateSeededKeyPair(boxSeed);

							byte[] decrypted;
							try
							{
								decrypted = PublicKeyBox.OpenDetached(encryptedEnvelope.EncryptedData, encryptedEnvelope.Mac, encryptedEnvelope.BoxNonce,
									secretKey: boxKeyPair.PrivateKey, publicKey: boxKeyPair.PublicKey);
							}
							catch
							{
								// it may have failed to decrypt; but don't stop trying!
								continue;
							}
							// This deserialization sits outside the inner try, so a bad payload
							// from a box that did open ends the loop and reaches the outer catch
							// instead of trying the next group.
							decryptedEnclosedModel = MessagePackSerializer.Deserialize<UdpAnnouncementModel>(decrypted, cancellationToken: default);
							break;
						}
					}
					else
					{
						// no grouping restriction; may be a ServiceLicense with no group or may be a ClientLicense or NodeLicense
						var empty = PublicKeyBox.GenerateSeededKeyPair(UdpAnnouncementBaseCrypto.GetPublicBoxSeed(null, encryptedNonce));
						try
						{
							// what we don't know here is if someone is trying to decode a service announcement with a client license, or a client announcement with a service license
							decryptedEnclosedModel = MessagePackSerializer.Deserialize<UdpAnnouncementModel>(PublicKeyBox.OpenDetached(encryptedEnvelope.EncryptedData, encryptedEnvelope.Mac, encryptedEnvelope.BoxNonce,
								secretKey: empty.PrivateKey, publicKey: empty.PublicKey), cancellationToken: default);
						}
						catch
						{
						}
					}

					// If no key opened the box, the announcement is dropped without logging.
					if (decryptedEnclosedModel is not null)
					{
						var model = decryptedEnclosedModel;
						// A null result drops the announcement.
						var signedData = model.UnwrapWithoutVerifyingSignedData();
						if (signedData is not null)
						{
							// The lock serializes updates from the four socket callbacks, which
							// can run concurrently.
							lock (_lock)
							{
								_logger.Log($"received announcement with node {signedData.NodeID} from {remoteEndPoint} via {(fromLoopback ? "loopback" : "subnet")}; port = {signedData.BlipPort}, loopback port = {signedData.BlipLoopbackPort}");
								var node = signedData.NodeID;
								// Both branches publish, so subscribers receive every accepted
								// announcement, including repeats from an endpoint they already
								// know.
								if (_byNode.TryGetValue(node, out var entry))
								{
									// our entry got outdated
									var (updated, isNewEndpoint) = entry.Update(signedData, remoteEndPoint, fromLoopback, DateTime.UtcNow);

									_endpointSubject.OnNext(updated);
								}
								else
								{
									// The group is registered before its first Update, so a later
									// announcement from this node takes the branch above.
									var newEntry = new CurrentDiscoveredEndpointNodeGroup(signedData.NodeID);
									_byNode[signedData.NodeID] = newEntry;
									var (updated, _) = newEntry.Update(signedData, remoteEndPoint, fromLoopback, DateTime.UtcNow);
									_endpointSubject.OnNext(updated);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Failures here are written to the console, not to _logger.
					System.Console.WriteLine($"not valid; {ex}");
				}
			}
		}
	}
}
