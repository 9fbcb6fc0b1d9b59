/*
 * Describes a rule keyed by its Guid, carrying a name, nullable flags and counts, a byte array,
 * and an optional group Guid with an order inside it. Every property is set once by the
 * constructor, and equality compares all eleven, the byte array by contents rather than by
 * reference.
 */
namespace Obvilin.BlipData.Common
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

    public class RuleInfo : ShapeBase, IEquatable<RuleInfo>, IShapeKeyed2<RuleInfo, Guid>, IShapeKeyed<Guid>, IShape
    {
		public RuleInfo(Guid ruleID, string name, bool? enabled, long? rangeMinutes, long? blockMinutes, long? count, byte[] conditionMsgPack, long? resetOnSuccessMode, Guid? ruleGroupID, long? orderInGroup, bool? allowShare)
		{
			RuleID = ruleID;
			Name = name;
			Enabled = enabled;
			RangeMinutes = rangeMinutes;
			BlockMinutes = blockMinutes;
			Count = count;
			// The array reference is stored as passed, not copied, so later writes to the caller's
			// array change ConditionMsgPack and the equality result.
			ConditionMsgPack = conditionMsgPack;
			ResetOnSuccessMode = resetOnSuccessMode;
			RuleGroupID = ruleGroupID;
			OrderInGroup = orderInGroup;
			AllowShare = allowShare;
		}

		public static Func<RuleInfo, Guid> ShapeKeySelector { get; } = sh => sh.RuleID;

		public Guid RuleID { get; }

		public string Name { get; }

		public bool? Enabled { get; }

		public long? RangeMinutes { get; }

		public long? BlockMinutes { get; }

		public long? Count { get; }

		public byte[] ConditionMsgPack { get; }

		public long? ResetOnSuccessMode { get; }

		/// <summary>
		/// Nullable, unlike RuleGroupInfo.RuleGroupID, so a rule may have no group; equality then
		/// needs the other rule's value to be null too.
		/// </summary>
		public Guid? RuleGroupID { get; }

		public long? OrderInGroup { get; }

		public bool? AllowShare { get; }

		public Guid ShapeKey { get { return this.RuleID; } }
		
		internal static string ShapeName
		{
			get { return "RuleInfo"; }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return "RuleID";
			yield return "Name";
			yield return "Enabled";
			yield return "RangeMinutes";
			yield return "BlockMinutes";
			yield return "Count";
			yield return "ConditionMsgPack";
			yield return "ResetOnSuccessMode";
			yield return "RuleGroupID";
			yield return "OrderInGroup";
			yield return "AllowShare";
		}

		public override bool Equals(object obj)
        {
			var o = obj as RuleInfo;

			if (o == null)
				return false;

			return Equals(o);
        }

		public static bool operator ==(RuleInfo a, RuleInfo b)
		{
			// Object casts keep these null checks out of this operator.
			if ((object)a == null && (object)b == null)
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(RuleInfo a, RuleInfo b)
		{
			return !(a == b);
		}

		public bool Equals(RuleInfo other)
		{
			// StructuralEqualityComparer matches arrays element by element: {1, 2} equals a
			// separate {1, 2}, two null arrays are equal, null against any array is not; plain ==
			// would compare references only.
			return this.RuleID == other.RuleID
				&& this.Name == other.Name
				&& this.Enabled == other.Enabled
				&& this.RangeMinutes == other.RangeMinutes
				&& this.BlockMinutes == other.BlockMinutes
				&& this.Count == other.Count
				&& System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.ConditionMsgPack, other.ConditionMsgPack)
				&& this.ResetOnSuccessMode == other.ResetOnSuccessMode
				&& this.RuleGroupID == other.RuleGroupID
				&& this.OrderInGroup == other.OrderInGroup
				&& this.AllowShare == other.AllowShare;
		}
	}
}
