/*
 * Records a started upgrade as an immutable trio of release, upgrade and bucket identifiers with
 * value equality. Equals(object) and the == and != operators funnel into the typed Equals.
 * ShapeName and EnumerateSubItems name the shape and its properties, and CreateBlankSlate yields
 * an instance whose fields are all null.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;

    public class StartedUpgradeOption : ShapeBase, IEquatable<StartedUpgradeOption>
    {	
        public StartedUpgradeOption(
            string releaseID,
            Guid? upgradeID,
            string bucketID)
        {	
            ReleaseID = releaseID;
            UpgradeID = upgradeID;
            BucketID = bucketID;
        }

        // Create some methods that allow comparisons as well as some factory methods.
        internal static string ShapeName => "StartedUpgradeOption";

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "ReleaseID";
            yield return "UpgradeID";
            yield return "BucketID";
        }

        public string ReleaseID { get; }

        public Guid? UpgradeID { get; }

        public string BucketID { get; }

        public override bool Equals(object obj)
        {
            // The as cast maps both null and an unrelated type to null, so either one makes this
            // overload return false instead of throwing.
            var asCorrectType = obj as StartedUpgradeOption;

            if (asCorrectType is null)
            {
                return false;
            }

            return this.Equals(asCorrectType);
        }

        public static bool operator ==(
            StartedUpgradeOption a,
            StartedUpgradeOption b)
        {
            // Only two non-null operands reach the field comparison; any other pairing is equal
            // just when both sides are null.
            if (a is StartedUpgradeOption aCorrectType &&
                b is StartedUpgradeOption bCorrectType)
            {
                return aCorrectType.Equals(bCorrectType);
            }

            return (a is null) && (b is null);
        }

        public static bool operator !=(
            StartedUpgradeOption a,
            StartedUpgradeOption b)
        {
            return !(a == b);
        }

        public bool Equals(StartedUpgradeOption other)
        {
            // The string fields use string ==, an ordinal case-sensitive comparison, so "R1" and
            // "r1" differ; UpgradeID compares as a lifted Guid?, where null matches only null.
            return 
                this.ReleaseID == other.ReleaseID &&
                this.UpgradeID == other.UpgradeID &&
                this.BucketID == other.BucketID;
        }

        public static StartedUpgradeOption CreateBlankSlate()
        {
            return new StartedUpgradeOption(
                default,
                default,
                default);
        }
    }
}
