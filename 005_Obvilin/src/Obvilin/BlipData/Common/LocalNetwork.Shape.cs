/*
 * Wraps one optional id string in an immutable object that compares by value and can be created
 * blank with a null id.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#nullable disable

namespace Obvilin.BlipData.Common {
    public class LocalNetwork: ShapeBase, IEquatable<LocalNetwork> {
        public LocalNetwork(string localNetworkID) {
            LocalNetworkID = localNetworkID;
        }

        public string LocalNetworkID { get; }

        internal static string ShapeName => StringTable.GetPropertyName(-1584584575);

        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584584518);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a LocalNetwork, then defers to the
        /// typed Equals.
        /// </summary>
        public override bool Equals(object obj) {
            var inst = obj as LocalNetwork;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        public static bool operator ==(LocalNetwork a, LocalNetwork b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(LocalNetwork a, LocalNetwork b) {
            return !(a == b);
        }

        public bool Equals(LocalNetwork other) {
            // String == is ordinal and case-sensitive, so "Home" and "home" differ, while two null
            // ids are equal.
            return (LocalNetworkID == other.LocalNetworkID);
        }

        public static LocalNetwork CreateBlankSlate() {
            return new LocalNetwork(default(string));
        }
    }
}
