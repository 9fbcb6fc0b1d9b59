/*
 * Holds one immutable record keyed by a long ID, with seven read-only values set once in the
 * constructor. The static ShapeKeySelector delegate and the instance ShapeKey both yield ID.
 * ShapeName gives the fixed label "context_observation", and EnumerateSubItems lists the property
 * names in constructor order. Equality compares every property by value, and the == and !=
 * operators use that same comparison once null operands are handled.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    
    public class ContextObservationInfo : ShapeBase, IEquatable<ContextObservationInfo>, IShape<ContextObservationInfo, long>, IKeyed<long>, INamedShape
    {
        /// <summary>
        /// Stores each argument unchanged with no checks, so any string or nullable argument may be
        /// null.
        /// </summary>
        public ContextObservationInfo(long iD, string detectorIdentifier, string countryCode, DateTime? uTCTimestamp, bool? success, string username, string iPAddress)
        {
            ID = iD;
            DetectorIdentifier = detectorIdentifier;
            CountryCode = countryCode;
            UTCTimestamp = uTCTimestamp;
            Success = success;
            Username = username;
            IPAddress = iPAddress;
        }
        
        public long ID { get; }
        public string DetectorIdentifier { get; }
        public string CountryCode { get; }
        public DateTime? UTCTimestamp { get; }
        public bool? Success { get; }
        public string Username { get; }
        public string IPAddress { get; }
        
        /// <summary>
        /// Returns the same value as ShapeKey, but as a static delegate that needs no instance, for
        /// example as a key selector over a collection.
        /// </summary>
        public static Func<ContextObservationInfo, long> ShapeKeySelector { get; } = (ContextObservationInfo sh) => sh.ID;
        public long ShapeKey => ID;
        internal static string ShapeName { get; } = "context_observation";
        /// <summary>
        /// Yields the seven property names lazily, in constructor parameter order; a new property
        /// only appears here if its name is added by hand.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "ID";
            yield return "DetectorIdentifier";
            yield return "CountryCode";
            yield return "UTCTimestamp";
            yield return "Success";
            yield return "Username";
            yield return "IPAddress";
        }
        
        public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument or for an object not of this type or a
            // subtype, and both cases return false.
            var otherShape = obj as ContextObservationInfo;
            
            if (otherShape is null)
                return false;
            
            return Equals(otherShape);
        }
        
        /// <summary>
        /// Two nulls are equal, one null is unequal, and two instances defer to Equals; for example
        /// a null and b non-null returns b is null, which is false.
        /// </summary>
        public static bool operator ==(ContextObservationInfo a, ContextObservationInfo b)
        {
            if (!(a is null) && !(b is null))
                return a.Equals(b);
            
            if (a is null)
                return b is null;
            
            return false;
        }
        
        public static bool operator !=(ContextObservationInfo a, ContextObservationInfo b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// Strings compare by ordinal content, and nullable values match when both are null or both
        /// hold the same value; UTCTimestamp compares ticks only, so DateTime Kind is ignored.
        /// </summary>
        public bool Equals(ContextObservationInfo other)
        {
            if (ID != other.ID)
                return false;
            if (DetectorIdentifier != other.DetectorIdentifier)
                return false;
            if (CountryCode != other.CountryCode)
                return false;
            if (UTCTimestamp != other.UTCTimestamp)
                return false;
            if (Success != other.Success)
                return false;
            if (Username != other.Username)
                return false;
            if (IPAddress != other.IPAddress)
                return false;
            
            
            return true;
        }
        
    }
}
