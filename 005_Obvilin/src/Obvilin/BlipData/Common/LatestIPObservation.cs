/*
 * Immutable record of the latest successful and latest failed timestamps seen for one IP address,
 * plus its country code. The IP string is the key. Equality compares all four values, and ==
 * handles nulls before calling the typed Equals.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class LatestIPObservation : ShapeBase, IEquatable<LatestIPObservation>, IShape<LatestIPObservation, string>, IKeyed<string>, INamedShape
    {
        public LatestIPObservation(string iP, DateTime? latestSuccessTimestamp, DateTime? latestFailTimestamp, string countryCode)
        {
            IP = iP;
            LatestSuccessTimestamp = latestSuccessTimestamp;
            LatestFailTimestamp = latestFailTimestamp;
            CountryCode = countryCode;
        }

        /// <summary>
        /// The key is the raw IP string, so different spellings of one address, such as "::1" and
        /// "0:0:0:0:0:0:0:1", form separate keys.
        /// </summary>
        public static Func<LatestIPObservation, string> ShapeKeySelector { get; } = (sh) => sh.IP;
        public string IP { get; }
        public DateTime? LatestSuccessTimestamp { get; }
        public DateTime? LatestFailTimestamp { get; }
        public string CountryCode { get; }
        public string ShapeKey => IP;
        internal static string ShapeName => "LatestIPObservation";

        /// <summary>
        /// Names come out in constructor order, starting with the key IP.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "IP";
            yield return "LatestSuccessTimestamp";
            yield return "LatestFailTimestamp";
            yield return "CountryCode";
        }

        public override bool Equals(object obj)
        {
            if (obj is LatestIPObservation other)
                return this.Equals(other);
            return false;
        }

        public static bool operator ==(LatestIPObservation a, LatestIPObservation b)
        {
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            if ((object)a == null)
                return (object)b == null;
            return false;
        }

        public static bool operator !=(LatestIPObservation a, LatestIPObservation b)
        {
            return !(a == b);
        }

        public bool Equals(LatestIPObservation other)
        {
            // Two null timestamps match, so two entries that both lack a failure time compare
            // equal on that field. DateTime comparison uses ticks only and ignores Kind.
            return IP == other.IP && 
                LatestSuccessTimestamp == other.LatestSuccessTimestamp && 
                LatestFailTimestamp == other.LatestFailTimestamp && 
                CountryCode == other.CountryCode;
        }
    }
}
