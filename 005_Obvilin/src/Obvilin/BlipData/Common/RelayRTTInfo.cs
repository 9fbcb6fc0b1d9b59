/*
 * Holds a nullable millisecond count and a nullable timestamp, both set once by the constructor,
 * and compares instances by those two values.
 */
namespace Obvilin.BlipData.Common
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

    public class RelayRTTInfo : ShapeBase, IEquatable<RelayRTTInfo>
    {
		public RelayRTTInfo(long? rTTMilliseconds, DateTime? measuredAt)
		{
			RTTMilliseconds = rTTMilliseconds;
			MeasuredAt = measuredAt;
		}

		public long? RTTMilliseconds { get; }

		public DateTime? MeasuredAt { get; }
		
		internal static string ShapeName
		{
			get { return "RelayRTTInfo"; }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return "RTTMilliseconds";
			yield return "MeasuredAt";
		}

		public override bool Equals(object obj)
        {
			var o = obj as RelayRTTInfo;

			if (o == null)
				return false;

			return Equals(o);
        }

		public static bool operator ==(RelayRTTInfo a, RelayRTTInfo b)
		{
			// Casting to object keeps these checks from re-entering this overloaded operator; two
			// nulls are equal, exactly one null is not.
			if ((object)a == null && (object)b == null)
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(RelayRTTInfo a, RelayRTTInfo b)
		{
			return !(a == b);
		}

		public bool Equals(RelayRTTInfo other)
		{
			// Lifted nullable equality: null matches only null, so (null, t) equals (null, t) but
			// (5, t) does not equal (null, t).
			return this.RTTMilliseconds == other.RTTMilliseconds
				&& this.MeasuredAt == other.MeasuredAt;
		}

		public static RelayRTTInfo CreateBlankSlate()
		{
			return new RelayRTTInfo(
				default(long?),
				default(DateTime?));
		}
	}
}
