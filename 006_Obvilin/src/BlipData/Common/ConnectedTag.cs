/*
 * Immutable tag reference that pairs a Guid TagID with a TagName. It is keyed by TagID for
 * IBlipDataKeyShape, uses value equality over both fields, and EnumerateSubItems names the two
 * accepted fields.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
    public class ConnectedTag : IBlipDataShape, IEquatable<ConnectedTag>, IBlipDataKeyShape<ConnectedTag, Guid>
    {
        public Guid TagID { get; }
        public string TagName { get; }

        public Guid ShapeKey => TagID;

        internal static string ShapeName => nameof(ConnectedTag);

        // This method here is just to make sure nobody sends along the wrong field names or adds any custom ones
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(TagID);
            yield return nameof(TagName);
        }

        public ConnectedTag(Guid tagID, string tagName)
        {
            TagID = tagID;
            TagName = tagName;
        }

        /// <summary>
        /// Static projection that returns the same TagID as ShapeKey, so callers can get the key
        /// without calling a member on an instance.
        /// </summary>
        public static Func<ConnectedTag, Guid> ShapeKeySelector { get; } = sh => sh.TagID;

        public override bool Equals(object obj)
        {
            var other = obj as ConnectedTag;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(ConnectedTag other)
        {
            // Both fields must match, and TagName uses ordinal string ==, so a renamed tag with
            // the same TagID is unequal to the old one yet shares its ShapeKey.
            return TagID == other.TagID && TagName == other.TagName;
        }

        /// <summary>
        /// The object casts make the null checks compare references instead of re-entering this
        /// operator; two nulls compare equal.
        /// </summary>
        public static bool operator ==(ConnectedTag a, ConnectedTag b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(ConnectedTag a, ConnectedTag b) => !(a == b);
    }
}
