/*
 * Holds three optional block settings as an immutable value with value equality. The constructor
 * fixes the values, and Equals(object) and the == and != operators all route into the typed
 * Equals, which compares the fields pairwise. ShapeName and EnumerateSubItems describe the shape
 * by its name and its property names. CreateBlankSlate builds an instance with every field unset.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;

    public class SharedBlockSettings : ShapeBase, IEquatable<SharedBlockSettings>
    {	
        public SharedBlockSettings(
            bool? enabled,
            bool? followMaxDurationEnabled,
            long? followMaxDurationMinutes)
        {	
            Enabled = enabled;
            FollowMaxDurationEnabled = followMaxDurationEnabled;
            FollowMaxDurationMinutes = followMaxDurationMinutes;
        }

        // Create some methods that allow comparisons as well as some factory methods.
        internal static string ShapeName => "SharedBlockSettings";

        /// <summary>
        /// Yields the property names in declaration order as literal strings, so a renamed or added
        /// property must be mirrored here by hand.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "Enabled";
            yield return "FollowMaxDurationEnabled";
            yield return "FollowMaxDurationMinutes";
        }

        public bool? Enabled { get; }

        public bool? FollowMaxDurationEnabled { get; }

        public long? FollowMaxDurationMinutes { get; }

        public override bool Equals(object obj)
        {
            // The as cast turns both null and an object of another type into null, so either case
            // returns false rather than reaching the typed comparison.
            var asCorrectType = obj as SharedBlockSettings;

            if (asCorrectType is null)
            {
                return false;
            }

            return this.Equals(asCorrectType);
        }

        public static bool operator ==(
            SharedBlockSettings a,
            SharedBlockSettings b)
        {
            // When both operands are non-null, the field comparison decides; otherwise equality
            // holds only when both are null, so a null compared with a blank slate gives false.
            if (a is SharedBlockSettings aCorrectType &&
                b is SharedBlockSettings bCorrectType)
            {
                return aCorrectType.Equals(bCorrectType);
            }

            return (a is null) && (b is null);
        }

        public static bool operator !=(
            SharedBlockSettings a,
            SharedBlockSettings b)
        {
            return !(a == b);
        }

        public bool Equals(SharedBlockSettings other)
        {
            // Nullable comparisons are lifted, so a null field matches only another null; for
            // example, Enabled null against Enabled false gives false.
            return 
                this.Enabled == other.Enabled &&
                this.FollowMaxDurationEnabled == other.FollowMaxDurationEnabled &&
                this.FollowMaxDurationMinutes == other.FollowMaxDurationMinutes;
        }

        public static SharedBlockSettings CreateBlankSlate()
        {
            // Each default here is null for its nullable type, so two blank slates compare equal
            // to each other.
            return new SharedBlockSettings(
                default,
                default,
                default);
        }
    }
}
