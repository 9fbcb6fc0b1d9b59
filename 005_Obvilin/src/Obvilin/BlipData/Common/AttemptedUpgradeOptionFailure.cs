using System;
using System.Collections.Generic;

using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.Common
{
    /// <summary>
    /// This Shape is being used to maintain a running tally of failed upgrade
    /// attempts locally so we don't attempt them again.
    /// </summary>
    public class AttemptedUpgradeOptionFailure : ShapeBase, IEquatable<AttemptedUpgradeOptionFailure>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttemptedUpgradeOptionFailure"/>
        /// class.
        /// </summary>
        /// <param name="releaseID">Release identifier.</param>
        /// <param name="upgradeID">Upgrade identifier.</param>
        /// <param name="failureCode">Designates the error happened when we
        /// tried to download or install.</param>
        public AttemptedUpgradeOptionFailure(string releaseID, Guid? upgradeID, string failureCode)
        {
            // All three values may be null; CreateBlankSlate relies on this to build an unset
            // instance.
            this.ReleaseID = releaseID;
            this.UpgradeID = upgradeID;
            this.FailureCode = failureCode;
        }

        /// <summary>
        /// Gets the release identifier for the upgrade attempt.
        /// </summary>
        public string ReleaseID { get; }

        /// <summary>
        /// Gets the identifier for the upgrade option.
        /// </summary>
        public Guid? UpgradeID { get; }

        /// <summary>
        /// Gets the failure code, an arbitrary string denoting the cause of
        /// the failure.
        /// </summary>
        public string FailureCode { get; }

        /// <summary>
        /// Gets the protocol-level name of the shape.
        /// </summary>
        internal static String ShapeName { get; } = "AttemptedUpgradeOptionFailure";

        /// <inheritdoc />
        internal static IEnumerable<String> EnumerateSubItems()
        {
            yield return @"ReleaseID";
            yield return @"UpgradeID";
            yield return @"FailureCode";
        }

        /// <inheritdoc />
        public override bool Equals(Object obj)
        {
            // Null or any other type yields false before the typed comparison runs.
            if (!(obj is AttemptedUpgradeOptionFailure val))
            {
                return false;
            }
            else
            {
                return this.Equals(val);
            }
        }

        /// <inheritdoc />
        public static Boolean operator ==(AttemptedUpgradeOptionFailure a, AttemptedUpgradeOptionFailure b)
        {
            // Equals is reached only when both sides are non-null, so the typed Equals never sees
            // a null argument from this operator.
            if (!(a is null) && !(b is null))
            {
                return a.Equals(b);
            }
            else
            {
                return a is null && b is null;
            }
        }

        /// <inheritdoc />
        public static Boolean operator !=(AttemptedUpgradeOptionFailure a, AttemptedUpgradeOptionFailure b)
        {
            return !(a == b);
        }

        /// <inheritdoc />
        public Boolean Equals(AttemptedUpgradeOptionFailure other)
        {
            if (this.ReleaseID == other.ReleaseID &&
                this.UpgradeID == other.UpgradeID &&
                this.FailureCode == other.FailureCode )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates an instance with all values unset.
        /// </summary>
        public static AttemptedUpgradeOptionFailure CreateBlankSlate()
        {
            return new AttemptedUpgradeOptionFailure(null, null, null);
        }
    }
}
