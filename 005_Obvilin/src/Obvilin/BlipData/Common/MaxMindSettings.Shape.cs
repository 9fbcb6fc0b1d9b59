/*
 * Keeps a single account id string in an immutable object, with equality on that id and a blank
 * instance whose id is null.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#nullable disable

namespace Obvilin.BlipData.Common {
    public class MaxMindSettings: ShapeBase, IEquatable<MaxMindSettings> {
        public MaxMindSettings(string accountID) {
            AccountID = accountID;
        }

        public string AccountID { get; }

        internal static string ShapeName => StringTable.GetPropertyName(-1584584558);

        /// <summary>
        /// Yields one name, looked up from StringTable only when the sequence is enumerated.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584582284);
        }

        public override bool Equals(object obj) {
            var inst = obj as MaxMindSettings;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        /// <summary>
        /// The reference checks through object keep this operator from calling itself. A null and a
        /// non-null instance are unequal.
        /// </summary>
        public static bool operator ==(MaxMindSettings a, MaxMindSettings b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(MaxMindSettings a, MaxMindSettings b) {
            return !(a == b);
        }

        public bool Equals(MaxMindSettings other) {
            // The comparison is ordinal, so ids that differ only in case or in trailing spaces are
            // unequal.
            return (AccountID == other.AccountID);
        }

        public static MaxMindSettings CreateBlankSlate() {
            return new MaxMindSettings(default(string));
        }
    }
}
