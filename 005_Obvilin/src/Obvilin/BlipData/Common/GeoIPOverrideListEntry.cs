/*
 * Immutable record pairing an IP string with a country code and description. It is keyed by its
 * Guid ID and optionally tied to a list through the nullable ListID. Equality compares all five
 * properties by value, and the == operator checks for nulls before delegating to the typed Equals.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class GeoIPOverrideListEntry : ShapeBase, IEquatable<GeoIPOverrideListEntry>, IShape<GeoIPOverrideListEntry, Guid>, IKeyed<Guid>, INamedShape
    {
        public GeoIPOverrideListEntry(Guid iD, Guid? listID, string iP, string countryCode, string description)
        {
            ID = iD;
            ListID = listID;
            IP = iP;
            CountryCode = countryCode;
            Description = description;
        }

        public Guid ID { get; }
        public Guid? ListID { get; }
        public string IP { get; }
        public string CountryCode { get; }
        public string Description { get; }
        /// <summary>
        /// The static key selector and ShapeKey both read ID; change them together so that lookups
        /// by selector and by instance agree.
        /// </summary>
        public static Func<GeoIPOverrideListEntry, Guid> ShapeKeySelector { get; } = (sh) => sh.ID;
        public Guid ShapeKey => ID;
        internal static string ShapeName => "GeoIPOverrideListEntry";

        /// <summary>
        /// Yields the property names lazily in constructor order, and each new enumeration restarts
        /// from "ID".
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "ID";
            yield return "ListID";
            yield return "IP";
            yield return "CountryCode";
            yield return "Description";
        }

        public override bool Equals(object obj)
        {
            if (obj is GeoIPOverrideListEntry other)
                return this.Equals(other);
            return false;
        }

        public static bool operator ==(GeoIPOverrideListEntry a, GeoIPOverrideListEntry b)
        {
            // Trace: if both are null, the second check returns true; if exactly one is null, the
            // result is false. So this operator never passes a null to Equals.
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            if ((object)a == null)
                return (object)b == null;
            return false;
        }

        public static bool operator !=(GeoIPOverrideListEntry a, GeoIPOverrideListEntry b)
        {
            return !(a == b);
        }

        public bool Equals(GeoIPOverrideListEntry other)
        {
            return this.ID == other.ID && 
                this.ListID == other.ListID && 
                this.IP == other.IP && 
                this.CountryCode == other.CountryCode && 
                this.Description == other.Description;
        }
    }
}
