/*
 * Holds one record of seven read-only values, set once by the constructor and keyed by the numeric
 * ID. The static ShapeKeySelector delegate and the instance ShapeKey both return ID, so a caller
 * holding either the delegate or an instance gets the same key. EnumerateSubItems yields the
 * property names in constructor order, and Equals and the operators compare all seven values.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class ContextObservationInfo : IBlipDataShape, IEquatable<ContextObservationInfo>, IBlipDataKeyShape<ContextObservationInfo, long>, IBlipDataKeyShape<long>, IBlipDataKeyShape
	{
		public static Func<ContextObservationInfo, long> ShapeKeySelector { get; } = sh => sh.ID;
		public long ShapeKey => ID;
		internal static string ShapeName => "ContextObservationInfo";
		/// <summary>
		/// Names come from nameof, so renaming a property changes the yielded string with it.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(ID);
			yield return nameof(DetectorIdentifier);
			yield return nameof(CountryCode);
			yield return nameof(UTCTimestamp);
			yield return nameof(Success);
			yield return nameof(Username);
			yield return nameof(IPAddress);
		}

		public override bool Equals(object obj)
		{
			if(obj is ContextObservationInfo shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(ContextObservationInfo a, ContextObservationInfo b)
			=> (a is ContextObservationInfo s_a && b is ContextObservationInfo s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(ContextObservationInfo a, ContextObservationInfo b)
			=> !(a == b);

		public bool Equals(ContextObservationInfo other)
		{
			// Strings compare ordinally and case-sensitively, so "de" and "DE" differ; nullable
			// values are equal when both are null, and null against any value, such as Success
			// null against false, is unequal.
			return this.ID == other.ID &&
				this.DetectorIdentifier == other.DetectorIdentifier &&
				this.CountryCode == other.CountryCode &&
				this.UTCTimestamp == other.UTCTimestamp &&
				this.Success == other.Success &&
				this.Username == other.Username &&
				this.IPAddress == other.IPAddress;
		}

		public ContextObservationInfo(long iD, string detectorIdentifier, string countryCode, DateTime? uTCTimestamp, bool? success, string username, string iPAddress)
		{
			this.ID = iD;
			this.DetectorIdentifier = detectorIdentifier;
			this.CountryCode = countryCode;
			this.UTCTimestamp = uTCTimestamp;
			this.Success = success;
			this.Username = username;
			this.IPAddress = iPAddress;
		}
		public long ID { get; }
		public string DetectorIdentifier { get; }
		public string CountryCode { get; }
		public DateTime? UTCTimestamp { get; }
		public bool? Success { get; }
		public string Username { get; }
		public string IPAddress { get; }
	}
}
