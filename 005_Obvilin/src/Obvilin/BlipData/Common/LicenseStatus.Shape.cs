/*
 * Holds four optional values (two bool? flags and two DateTime? times), any of which may be null,
 * in an immutable object. It compares by value over all four and can be created with every value
 * null; its shape name and sub-item names are read from StringTable by numeric id.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#pragma warning disable

namespace Obvilin.BlipData.Common {
    public class LicenseStatus: ShapeBase, IEquatable<LicenseStatus> {
        public LicenseStatus(bool? isTrial, bool? isLicensed, System.DateTime? previousLicenseCheck, System.DateTime? trialExpiry) {
            IsTrial = isTrial;
            IsLicensed = isLicensed;
            PreviousLicenseCheck = previousLicenseCheck;
            TrialExpiry = trialExpiry;
        }

        public bool? IsTrial { get; }
        public bool? IsLicensed { get; }
        public DateTime? PreviousLicenseCheck { get; }
        public DateTime? TrialExpiry { get; }

        internal static string ShapeName => StringTable.GetPropertyName(-1584584530);

        /// <summary>
        /// This is an iterator, so the four lookups run only when the sequence is enumerated, and
        /// again on each enumeration.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() {
            yield return StringTable.GetPropertyName(-1584584422);
            yield return StringTable.GetPropertyName(-1584584472);
            yield return StringTable.GetPropertyName(-1584584453);
            yield return StringTable.GetPropertyName(-1584584484);
        }

        public override bool Equals(object obj) {
            var inst = obj as LicenseStatus;
            if ((object) inst == null) return false;
            return Equals(inst);
        }

        /// <summary>
        /// The casts to object make the null checks use reference comparison rather than calling
        /// this operator again. Two nulls are equal; exactly one null is unequal.
        /// </summary>
        public static bool operator ==(LicenseStatus a, LicenseStatus b) {
            if ((object) a != null && (object) b != null) return a.Equals(b);
            return (object) a == null && (object) b == null;
        }

        public static bool operator !=(LicenseStatus a, LicenseStatus b) {
            return !(a == b);
        }

        public bool Equals(LicenseStatus other) {
            // Nullable comparisons are lifted, so null equals null but null against false is
            // unequal. DateTime values match on ticks and ignore Kind.
            return (IsTrial == other.IsTrial && IsLicensed == other.IsLicensed && PreviousLicenseCheck == other.PreviousLicenseCheck && TrialExpiry == other.TrialExpiry);
        }

        /// <summary>
        /// Every property is null, so any two blank slates are equal.
        /// </summary>
        public static LicenseStatus CreateBlankSlate() {
            return new LicenseStatus(default(bool?), default(bool?), default(DateTime?), default(DateTime?));
        }
    }
}
