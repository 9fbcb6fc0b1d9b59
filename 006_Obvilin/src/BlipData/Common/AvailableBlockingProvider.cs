/*
 * Defines two immutable data shapes, a provider entry keyed by its Identifier and a license status
 * record. Each lists its property names through EnumerateSubItems and compares by value. Equality
 * is checked field by field over all properties, and the == operator treats two nulls as equal and
 * a null against an instance as unequal.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common {
	/// <summary>
	/// ShapeKeySelector and ShapeKey both return Identifier, so two providers with the same
	/// Identifier share a key even when their flags differ and Equals reports them unequal.
	/// </summary>
	public class AvailableBlockingProvider : IBlipDataShape, IEquatable<AvailableBlockingProvider>, IBlipDataKeyShape<AvailableBlockingProvider, string> {

       internal static string ShapeName => "AvailableBlockingProvider";
        /// <summary>
        /// The names come from nameof, so renaming a property changes the yielded string along with
        /// it.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() {
			yield return nameof(Identifier);
			yield return nameof(IsNonBlocking);
			yield return nameof(IsAutomaticPick);
		}

        public static Func<AvailableBlockingProvider, string> ShapeKeySelector { get; } = sh => sh.Identifier;
        public string ShapeKey => Identifier;


        public override bool Equals(object obj) {
            if (obj is AvailableBlockingProvider other) {
                return Equals(other);
            } else {
                return false;
            }
        }

        public static bool operator ==(AvailableBlockingProvider a, AvailableBlockingProvider b) {
            if (a is AvailableBlockingProvider aInst && b is AvailableBlockingProvider bInst) {
                return aInst.Equals(bInst);
            } else {
                return a is null && b is null;
            }
        }

        public static bool operator !=(AvailableBlockingProvider a, AvailableBlockingProvider b) => !(a == b);

        public bool Equals(AvailableBlockingProvider other) {
            // The nullable flags compare with lifted ==, so null equals null but null never equals
            // false.
            return Identifier == other.Identifier
                && IsNonBlocking == other.IsNonBlocking
                && IsAutomaticPick == other.IsAutomaticPick;
        }

        // The class
        // ---------
        
        public AvailableBlockingProvider(string identifier, bool? isNonBlocking, bool? isAutomaticPick) {
            Identifier = identifier;
            IsNonBlocking = isNonBlocking;
            IsAutomaticPick = isAutomaticPick;
        }

        public string Identifier { get; }
        public bool? IsNonBlocking { get; }
        public bool? IsAutomaticPick { get; }

    }



	public class LicenseStatus : IBlipDataShape, IEquatable<LicenseStatus> {

       internal static string ShapeName => "LicenseStatus";
        internal static IEnumerable<string> EnumerateSubItems() {
			yield return nameof(IsTrial);
			yield return nameof(IsLicensed);
			yield return nameof(PreviousLicenseCheck);
			yield return nameof(TrialExpiry);
		}

        public override bool Equals(object obj) {
            if (obj is LicenseStatus other) {
                return Equals(other);
            } else {
                return false;
            }
        }

        public static bool operator ==(LicenseStatus a, LicenseStatus b) {
            if (a is LicenseStatus aInst && b is LicenseStatus bInst) {
                return aInst.Equals(bInst);
            } else {
                return a is null && b is null;
            }
        }

        public static bool operator !=(LicenseStatus a, LicenseStatus b) => !(a == b);

        public bool Equals(LicenseStatus other) {
            // DateTime? values match when both are null or both hold the same tick count;
            // DateTimeKind is not part of the comparison.
            return IsTrial == other.IsTrial
                && IsLicensed == other.IsLicensed
                && PreviousLicenseCheck == other.PreviousLicenseCheck
                && TrialExpiry == other.TrialExpiry;
        }

        // The class
        // ---------
        
        public static LicenseStatus CreateBlankSlate() {
            // A blank slate means every field is null, not false or a minimum date, and it equals
            // any other blank slate.
            return new LicenseStatus(default(bool?), default(bool?), default(DateTime?), default(DateTime?));
        }

        public LicenseStatus(bool? isTrial, bool? isLicensed, System.DateTime? previousLicenseCheck, System.DateTime? trialExpiry) {
            IsTrial = isTrial;
            IsLicensed = isLicensed;
            PreviousLicenseCheck = previousLicenseCheck;
            TrialExpiry = trialExpiry;
        }

        public bool? IsTrial { get; }
        public bool? IsLicensed { get; }
        public System.DateTime? PreviousLicenseCheck { get; }
        public System.DateTime? TrialExpiry { get; }

    }

}
