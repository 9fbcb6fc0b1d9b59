/*
 * Holds one server entry (a Guid id, a hostname, an optional connection time and an RTT object) as
 * an immutable shape keyed by its Guid. ShapeKey and the static ShapeKeySelector return the same
 * id. Equality compares all four fields, so the key alone does not decide it.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#nullable disable

namespace Obvilin.BlipData.Common {
    public class RelayConnectedServer: ShapeBase, IEquatable<RelayConnectedServer>, IShape<RelayConnectedServer, Guid>, IKeyed<Guid>, INamedShape {
        public RelayConnectedServer(Guid relayServerID, string hostname, DateTime? connectedAt, RelayRTTInfo rTT) {
            RelayServerID = relayServerID;
            Hostname = hostname;
            ConnectedAt = connectedAt;
            RTT = rTT;
        }

        /// <summary>
        /// Guid is a non-nullable value type, so every instance yields a key.
        /// </summary>
        static public Func<RelayConnectedServer, Guid> ShapeKeySelector { get; } = sh => sh.RelayServerID;
        public Guid RelayServerID { get; }
        public string Hostname { get; }
        public DateTime? ConnectedAt { get; }
        public RelayRTTInfo RTT { get; }
        public Guid ShapeKey => RelayServerID;

        internal static string ShapeName => StringTable.GetPropertyName(-1584583714);

        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584584679);
            yield return StringTable.GetPropertyName(-1584583707);
            yield return StringTable.GetPropertyName(-1584583686);
            yield return StringTable.GetPropertyName(-1584583740);
        }

        /// <summary>
        /// The as cast yields null for any other type, so comparing with a different shape or with
        /// null returns false instead of throwing.
        /// </summary>
        public override bool Equals(object obj) {
            var inst = obj as RelayConnectedServer;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        public static bool operator ==(RelayConnectedServer a, RelayConnectedServer b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(RelayConnectedServer a, RelayConnectedServer b) {
            return !(a == b);
        }

        public bool Equals(RelayConnectedServer other) {
            // RTT is compared with ==, and ConnectedAt is compared on ticks regardless of Kind.
            // Two entries for the same server with different connection times are therefore
            // unequal.
            return (RelayServerID == other.RelayServerID && Hostname == other.Hostname && ConnectedAt == other.ConnectedAt && RTT == other.RTT);
        }
    }
}
