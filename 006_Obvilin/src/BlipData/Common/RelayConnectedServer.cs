/*
 * Holds one connected relay server keyed by its Guid, with a host name, a nullable connect time
 * and a nested RelayRTTInfo. ShapeKeySelector and ShapeKey both return the Guid, and
 * EnumerateSubItems yields the four property names in constructor order. Equality compares all
 * four values, the nested RTT by its own contents.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class RelayConnectedServer : IBlipDataShape, IEquatable<RelayConnectedServer>, IBlipDataKeyShape<RelayConnectedServer, Guid>, IBlipDataKeyShape<Guid>, IBlipDataKeyShape
	{
		public static Func<RelayConnectedServer, Guid> ShapeKeySelector { get; } = sh => sh.RelayServerID;
		public Guid ShapeKey => RelayServerID;
		internal static string ShapeName => "RelayConnectedServer";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(RelayServerID);
			yield return nameof(Hostname);
			yield return nameof(ConnectedAt);
			yield return nameof(RTT);
		}

		public override bool Equals(object obj)
		{
			if(obj is RelayConnectedServer shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(RelayConnectedServer a, RelayConnectedServer b)
			=> (a is RelayConnectedServer s_a && b is RelayConnectedServer s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(RelayConnectedServer a, RelayConnectedServer b)
			=> !(a == b);

		public bool Equals(RelayConnectedServer other)
		{
			// RTT == other.RTT calls RelayRTTInfo's operator ==, so two distinct RTT objects
			// holding equal values count as equal and two null RTT values also match; Guids
			// compare by value.
			return this.RelayServerID == other.RelayServerID &&
				this.Hostname == other.Hostname &&
				this.ConnectedAt == other.ConnectedAt &&
				this.RTT == other.RTT;
		}

		public RelayConnectedServer(Guid relayServerID, string hostname, DateTime? connectedAt, RelayRTTInfo rTT)
		{
			this.RelayServerID = relayServerID;
			this.Hostname = hostname;
			this.ConnectedAt = connectedAt;
			this.RTT = rTT;
		}
		public Guid RelayServerID { get; }
		public string Hostname { get; }
		public DateTime? ConnectedAt { get; }
		public RelayRTTInfo RTT { get; }
	}
}
