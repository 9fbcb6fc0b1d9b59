/*
 * Describes an override list as an immutable record, keyed by its Guid ID and compared field by
 * field. Name, the managed flag, the handler and the managed list ID are optional. ShapeKey and
 * ShapeKeySelector both yield ID. The equality operators and the object Equals all end in the
 * typed Equals.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class GeoIPOverrideList : ShapeBase, IEquatable<GeoIPOverrideList>, IShape<GeoIPOverrideList, Guid>, IKeyed<Guid>, INamedShape
    {
        #region Init

        public GeoIPOverrideList(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
        {
            this.ID = iD;
            this.Name = name;
            this.Managed = managed;
            this.ManagedHandler = managedHandler;
            this.ManagedListID = managedListID;
        }

        #endregion

        #region Attributes

        public Guid ID { get; }
        public string Name { get; }
        public bool? Managed { get; }
        public string ManagedHandler { get; }
        public Guid? ManagedListID { get; }

        #endregion

        /// <summary>
        /// This is created once, so ShapeKeySelector returns the same delegate instance on every
        /// call.
        /// </summary>
        private static readonly Func<GeoIPOverrideList, Guid> _shapeKeySelector = sh => sh.ID;

        public static Func<GeoIPOverrideList, Guid> ShapeKeySelector { get { return _shapeKeySelector; } }

        #region Properties

        public Guid ShapeKey { get { return this.ID; } }

        #endregion

        internal static string ShapeName { get { return "overrideList"; } }

        /// <summary>
        /// Yields five names, one per property, in constructor order.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "id";
            yield return "name";
            yield return "managed";
            yield return "managedHandler";
            yield return "managedListID";
        }

        #region Methods

        public override bool Equals(object obj)
        {
            var item = obj as GeoIPOverrideList;
            if (item == null) { return false; }
            else { return this.Equals(item); }
        }

        public static bool operator ==(GeoIPOverrideList a, GeoIPOverrideList b)
        {
            // The object casts stop the null tests from calling this operator recursively; two
            // nulls count as equal.
            return ((object)a == null && (object)b == null) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(GeoIPOverrideList a, GeoIPOverrideList b)
        {
            return !(a == b);
        }

        public bool Equals(GeoIPOverrideList other)
        {
            // Guids compare by value, and the nullable Managed and ManagedListID match only when
            // both are null or both hold the same value. So Managed null against false makes two
            // lists unequal even when they share the same ID.
            return (this.ID == other.ID) && (this.Name == other.Name) && (this.Managed == other.Managed) && (this.ManagedHandler == other.ManagedHandler) && (this.ManagedListID == other.ManagedListID);
        }

        #endregion
    }
}
