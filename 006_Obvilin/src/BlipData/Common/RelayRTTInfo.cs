/*
 * Holds a round-trip time in milliseconds and the time it was measured, both nullable. Unlike the
 * other shapes it has no key members, and RelayConnectedServer holds it as a nested value compared
 * by content.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class RelayRTTInfo : IBlipDataShape, IEquatable<RelayRTTInfo>
	{
		internal static string ShapeName => "RelayRTTInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(RTTMilliseconds);
			yield return nameof(MeasuredAt);
		}

		public override bool Equals(object obj)
		{
			if(obj is RelayRTTInfo shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(RelayRTTInfo a, RelayRTTInfo b)
			=> (a is RelayRTTInfo s_a && b is RelayRTTInfo s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(RelayRTTInfo a, RelayRTTInfo b)
			=> !(a == b);

		public bool Equals(RelayRTTInfo other)
		{
			// Both values use the lifted ==, so an RTTMilliseconds of 40 against null is unequal,
			// while two nulls match.
			return this.RTTMilliseconds == other.RTTMilliseconds &&
				this.MeasuredAt == other.MeasuredAt;
		}
		/// <summary>
		/// Both arguments are default, which for these nullable types is null, so the result has no
		/// time and no measurement and equals any other RelayRTTInfo whose two values are null.
		/// </summary>
		public static RelayRTTInfo CreateBlankSlate()
		{
			return new RelayRTTInfo(default, default);
		}

		public RelayRTTInfo(long? rTTMilliseconds, DateTime? measuredAt)
		{
			this.RTTMilliseconds = rTTMilliseconds;
			this.MeasuredAt = measuredAt;
		}
		public long? RTTMilliseconds { get; }
		public DateTime? MeasuredAt { get; }
	}
}
