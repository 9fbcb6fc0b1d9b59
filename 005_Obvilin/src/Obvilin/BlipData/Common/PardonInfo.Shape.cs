/*
 * Records an IP string, an optional timestamp and a description as an immutable shape keyed by the
 * IP. The key is exposed both as the instance ShapeKey and as a static selector delegate for use
 * over collections. Equality still covers all three fields.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#nullable disable

namespace Obvilin.BlipData.Common {
    public class PardonInfo: ShapeBase, IEquatable<PardonInfo>, IShape<PardonInfo, string>, IKeyed<string>, INamedShape {
        public PardonInfo(string iP, DateTime? pardonTimestamp, string description) {
            IP = iP;
            PardonTimestamp = pardonTimestamp;
            Description = description;
        }

        /// <summary>
        /// Returns the same IP as ShapeKey, but as a delegate that can be passed wherever a key
        /// selector function is expected.
        /// </summary>
        static public Func<PardonInfo, string> ShapeKeySelector { get; } = sh => sh.IP;
        public string IP { get; }
        public DateTime? PardonTimestamp { get; }
        public string Description { get; }
        public string ShapeKey => IP;

        internal static string ShapeName => StringTable.GetPropertyName(-1584584634);

        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584581840);
            yield return StringTable.GetPropertyName(-1584584584);
            yield return StringTable.GetPropertyName(-1584581877);
        }

        public override bool Equals(object obj) {
            var inst = obj as PardonInfo;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        public static bool operator ==(PardonInfo a, PardonInfo b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(PardonInfo a, PardonInfo b) {
            return !(a == b);
        }

        public bool Equals(PardonInfo other) {
            // Two entries with the same IP but a different Description share a ShapeKey yet
            // compare unequal here.
            return (IP == other.IP && PardonTimestamp == other.PardonTimestamp && Description == other.Description);
        }
    }
}
