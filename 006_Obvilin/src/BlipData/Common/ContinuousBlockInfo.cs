/*
 * Holds a record keyed by its Range string, with a nullable ID and end time, a text value and two
 * byte arrays. ShapeKeySelector and ShapeKey both return Range, and EnumerateSubItems yields the
 * six property names in constructor order. Equals and the operators compare all six values, the
 * arrays by content rather than by reference.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class ContinuousBlockInfo : IBlipDataShape, IEquatable<ContinuousBlockInfo>, IBlipDataKeyShape<ContinuousBlockInfo, string>, IBlipDataKeyShape<string>, IBlipDataKeyShape
	{
		public static Func<ContinuousBlockInfo, string> ShapeKeySelector { get; } = sh => sh.Range;
		public string ShapeKey => Range;
		internal static string ShapeName => "ContinuousBlockInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Range);
			yield return nameof(ContinuousID);
			yield return nameof(EndTimestamp);
			yield return nameof(Debug);
			yield return nameof(BlockConditions);
			yield return nameof(BlockConditionExtraInfos);
		}

		public override bool Equals(object obj)
		{
			if(obj is ContinuousBlockInfo shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(ContinuousBlockInfo a, ContinuousBlockInfo b)
			=> (a is ContinuousBlockInfo s_a && b is ContinuousBlockInfo s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(ContinuousBlockInfo a, ContinuousBlockInfo b)
			=> !(a == b);

		public bool Equals(ContinuousBlockInfo other)
		{
			// Range, the key, is tested first, so records with different keys fail at the first
			// comparison without touching the arrays.
			return this.Range == other.Range &&
				this.ContinuousID == other.ContinuousID &&
				this.EndTimestamp == other.EndTimestamp &&
				this.Debug == other.Debug &&
				System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.BlockConditions, other.BlockConditions) &&
				System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.BlockConditionExtraInfos, other.BlockConditionExtraInfos);
		}

		public ContinuousBlockInfo(string range, long? continuousID, DateTime? endTimestamp, string debug, byte[] blockConditions, byte[] blockConditionExtraInfos)
		{
			this.Range = range;
			this.ContinuousID = continuousID;
			this.EndTimestamp = endTimestamp;
			this.Debug = debug;
			this.BlockConditions = blockConditions;
			this.BlockConditionExtraInfos = blockConditionExtraInfos;
		}
		public string Range { get; }
		public long? ContinuousID { get; }
		public DateTime? EndTimestamp { get; }
		public string Debug { get; }
		public byte[] BlockConditions { get; }
		public byte[] BlockConditionExtraInfos { get; }
	}
}
