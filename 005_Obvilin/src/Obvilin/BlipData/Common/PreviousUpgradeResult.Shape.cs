/*
 * Bundles two strings, an optional Guid and an optional time into an immutable object. It has
 * field-by-field equality and a blank instance in which every value is null; names for the shape
 * and its four sub-items come from StringTable.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#pragma warning disable

namespace Obvilin.BlipData.Common {
    public class PreviousUpgradeResult: ShapeBase, IEquatable<PreviousUpgradeResult> {
        public PreviousUpgradeResult(string releaseID, Guid? upgradeID, DateTime? finished, string status) {
            ReleaseID = releaseID;
            UpgradeID = upgradeID;
            Finished = finished;
            Status = status;
        }

        public string ReleaseID { get; }
        public Guid? UpgradeID { get; }
        public DateTime? Finished { get; }
        public string Status { get; }

        internal static string ShapeName => StringTable.GetPropertyName(-1584584651);

        /// <summary>
        /// Nothing is looked up until a caller enumerates, and each enumeration repeats all four
        /// lookups.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584582529);
            yield return StringTable.GetPropertyName(-1584582577);
            yield return StringTable.GetPropertyName(-1584584623);
            yield return StringTable.GetPropertyName(-1584584666);
        }

        public override bool Equals(object obj) {
            var inst = obj as PreviousUpgradeResult;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        /// <summary>
        /// Both null gives true, exactly one null gives false, and otherwise the typed Equals
        /// decides.
        /// </summary>
        public static bool operator ==(PreviousUpgradeResult a, PreviousUpgradeResult b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(PreviousUpgradeResult a, PreviousUpgradeResult b) {
            return !(a == b);
        }

        public bool Equals(PreviousUpgradeResult other) {
            // Guid? compares by value, and null only matches null. Finished matches on ticks
            // whatever its DateTimeKind, so a UTC and a local value with equal ticks count as
            // equal.
            return (ReleaseID == other.ReleaseID && UpgradeID == other.UpgradeID && Finished == other.Finished && Status == other.Status);
        }

        public static PreviousUpgradeResult CreateBlankSlate() {
            // The null literals for the strings give the same result as default(string).
            return new PreviousUpgradeResult(null, default(Guid?), default(DateTime?), null);
        }
    }
}
