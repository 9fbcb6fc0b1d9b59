/*
 * Holds the latest success and failure times and a country code for one IP string, which is the
 * key through both ShapeKeySelector and ShapeKey. EnumerateSubItems yields the four property names
 * in constructor order, and equality compares all four values. Either timestamp may be null.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class LatestIPObservation : IBlipDataShape, IEquatable<LatestIPObservation>, IBlipDataKeyShape<LatestIPObservation, string>, IBlipDataKeyShape<string>, IBlipDataKeyShape
	{
		public static Func<LatestIPObservation, string> ShapeKeySelector { get; } = sh => sh.IP;
		public string ShapeKey => IP;
		internal static string ShapeName => "LatestIPObservation";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(IP);
			yield return nameof(LatestSuccessTimestamp);
			yield return nameof(LatestFailTimestamp);
			yield return nameof(CountryCode);
		}

		public override bool Equals(object obj)
		{
			if(obj is LatestIPObservation shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(LatestIPObservation a, LatestIPObservation b)
			=> (a is LatestIPObservation s_a && b is LatestIPObservation s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(LatestIPObservation a, LatestIPObservation b)
			=> !(a == b);

		public bool Equals(LatestIPObservation other)
		{
			// Nullable timestamps use the lifted ==: two nulls are equal, null against a set time
			// is not, and two DateTime values compare by tick count alone, so equal ticks with a
			// different Kind still compare equal.
			return this.IP == other.IP &&
				this.LatestSuccessTimestamp == other.LatestSuccessTimestamp &&
				this.LatestFailTimestamp == other.LatestFailTimestamp &&
				this.CountryCode == other.CountryCode;
		}

		public LatestIPObservation(string iP, DateTime? latestSuccessTimestamp, DateTime? latestFailTimestamp, string countryCode)
		{
			this.IP = iP;
			this.LatestSuccessTimestamp = latestSuccessTimestamp;
			this.LatestFailTimestamp = latestFailTimestamp;
			this.CountryCode = countryCode;
		}
		public string IP { get; }
		public DateTime? LatestSuccessTimestamp { get; }
		public DateTime? LatestFailTimestamp { get; }
		public string CountryCode { get; }
	}
}
