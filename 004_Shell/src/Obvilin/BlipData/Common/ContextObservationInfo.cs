/*
 * Records one observation as immutable values: detector, country, time, outcome, username and IP
 * address, keyed by a long ID. The nullable timestamp and success flag allow unknown values.
 * Equality through Equals(object), == and != compares all seven values. ShapeName and
 * EnumerateSubItems return names from the string table.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Stores information about an observation made through an context, such as RDP or SSH.
	/// </summary>
	public class ContextObservationInfo : BlipDataShapeInstance, IEquatable<ContextObservationInfo>, IKeyedShape<ContextObservationInfo, long>, IKeyProvider<long>, IShape
	{
		public ContextObservationInfo(long iD, string detectorIdentifier, string countryCode, DateTime? uTCTimestamp,
			bool? success, string username, string iPAddress)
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

		/// <summary>
		/// Equality on DateTime compares ticks only, so two timestamps with the same ticks but a
		/// different Kind still count as equal. Null equals only null.
		/// </summary>
		public DateTime? UTCTimestamp { get; }

		/// <summary>
		/// Has three states: true, false, or null for unknown. Null matches only null.
		/// </summary>
		public bool? Success { get; }

		public string Username { get; }

		public string IPAddress { get; }

		/// <summary>
		/// Returns the same long as ShapeKey, since both read ID.
		/// </summary>
		public static Func<ContextObservationInfo, long> ShapeKeySelector { get; } = (sh) => sh.ID;

		public long ShapeKey => ID;

		internal static string ShapeName => StringTable.Lookup(-274347086);

		/// <summary>
		/// Yields seven names, always in this order. The first lookup uses the same number as the
		/// first one in Blocklist and BlocklistEntry.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.Lookup(-274347939);
			yield return StringTable.Lookup(-274347227);
			yield return StringTable.Lookup(-274347172);
			yield return StringTable.Lookup(-274347150);
			yield return StringTable.Lookup(-274347161);
			yield return StringTable.Lookup(-274347119);
			yield return StringTable.Lookup(-274347134);
		}

		public override bool Equals(object obj)
		{
			// A null or non-ContextObservationInfo argument gives false.
			var other = obj as ContextObservationInfo;
			if (other is null)
				return false;
			return Equals(other);
		}

		/// <summary>
		/// Handles null on either side before any field is read.
		/// </summary>
		public static bool operator ==(ContextObservationInfo a, ContextObservationInfo b)
		{
			if (a is null)
				return b is null;
			if (b is null)
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(ContextObservationInfo a, ContextObservationInfo b) => !(a == b);

		/// <summary>
		/// All seven fields must match. String fields use ordinal ==, so "ab" and "AB" differ.
		/// </summary>
		public bool Equals(ContextObservationInfo other) =>
			ID == other.ID && DetectorIdentifier == other.DetectorIdentifier && CountryCode == other.CountryCode &&
			UTCTimestamp == other.UTCTimestamp && Success == other.Success &&
			Username == other.Username && IPAddress == other.IPAddress;
	}
}
