/*
 * Describes an endpoint found by UDP announcement or through a relay tunnel. It carries the signed
 * announcement data, node ID, optional tunnel ID, IP endpoint and loopback flags.
 */
using System;
using System.Net;

using Obvilin.Backend.Client;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Obvilin.Console.Common
{
	public enum DiscoveredEndpointType
	{
		Udp,
		RelayTunnel //See Relay.TunnelAnnounceBroadcast
	}

	public interface IDiscoveredEndpoint
	{
		UdpAnnouncementSignedDataModel SignedData { get; }

		DiscoveredEndpointType EndpointType { get; }
		Guid NodeID { get; }
		Guid? TunnelID { get; }

		IPEndPoint IPEndPoint { get; }
		bool LooksLikeLoopback { get; }
		bool DiscoveredFromLoopback { get; }
	}
}
