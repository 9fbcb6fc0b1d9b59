/*
 * Holds four optional settings as an immutable value, with null meaning unset, and compares
 * instances by value. The properties are get-only and set only in the constructor, so an instance
 * never changes after creation. Both equality operators and the object Equals all end in the typed
 * Equals, which compares the four nullable fields pair by pair. CreateBlankSlate gives the
 * all-null instance, and ShapeName with EnumerateSubItems expose fixed strings that follow the
 * property order.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class DistributedBlockSettings : ShapeBase, IEquatable<DistributedBlockSettings>
    {
        #region Init

        public DistributedBlockSettings(bool? contribute, bool? follow, bool? followMaxDurationEnabled, long? followMaxDurationMinutes)
        {
            this.Contribute = contribute;
            this.Follow = follow;
            this.FollowMaxDurationEnabled = followMaxDurationEnabled;
            this.FollowMaxDurationMinutes = followMaxDurationMinutes;
        }

        #endregion

        #region Attributes

        public bool? Contribute { get; }
        public bool? Follow { get; }
        public bool? FollowMaxDurationEnabled { get; }
        public long? FollowMaxDurationMinutes { get; }

        #endregion

        #region Properties

        #endregion

        internal static string ShapeName { get { return "distributedBlockSettings"; } }

        /// <summary>
        /// Yields one name per property, in the same order as the constructor parameters.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "contribute";
            yield return "follow";
            yield return "followMaxDurationEnabled";
            yield return "followMaxDurationMinutes";
        }

        #region Methods

        public override bool Equals(object obj)
        {
            var item = obj as DistributedBlockSettings;
            if (item == null) { return false; }
            else { return this.Equals(item); }
        }

        public static bool operator ==(DistributedBlockSettings a, DistributedBlockSettings b)
        {
            // Casting to object makes the null tests compare references rather than call this
            // operator again; two nulls count as equal, and exactly one null counts as unequal.
            return ((object)a == null && (object)b == null) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(DistributedBlockSettings a, DistributedBlockSettings b)
        {
            return !(a == b);
        }

        public bool Equals(DistributedBlockSettings other)
        {
            // This is a lifted nullable comparison, where null equals only null: Contribute null
            // against false gives false, while FollowMaxDurationMinutes 30 against 30 gives true.
            return (this.Contribute == other.Contribute) && (this.Follow == other.Follow) && (this.FollowMaxDurationEnabled == other.FollowMaxDurationEnabled) && (this.FollowMaxDurationMinutes == other.FollowMaxDurationMinutes);
        }

        public static DistributedBlockSettings CreateBlankSlate()
        {
            // Two blank slates compare equal, because null == null holds for all four fields.
            return new DistributedBlockSettings(null, null, null, null);
        }

        #endregion
    }
}
