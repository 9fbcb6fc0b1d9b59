/*
 * Defines immutable rule and rule-group records, both keyed by a Guid. A rule points at its group
 * through the nullable RuleGroupID and carries OrderInGroup, while each group carries its own
 * Order; nothing here checks that the referenced group exists or that orders are unique. Both
 * types list their property names in declaration order and compare every field for equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common
{
	public class RuleInfo : Service.Shared.IBlipDataShape, IEquatable<RuleInfo>, Service.Shared.IBlipDataKeyShape<RuleInfo, Guid>
	{
		public Guid RuleID { get; }
		public String Name { get; }
		public bool? Enabled { get; }
		public long? RangeMinutes { get; }
		public long? BlockMinutes { get; }
		public long? Count { get; }
		/// <summary>
		/// The constructor keeps the passed array itself without copying, so this property exposes
		/// that same array instance.
		/// </summary>
		public byte[] ConditionMsgPack { get; }
		public long? ResetOnSuccessMode { get; }
		public Guid? RuleGroupID { get; }
		public long? OrderInGroup { get; }
		public bool? AllowShare { get; }

		public Guid ShapeKey => RuleID;
		internal static string ShapeName => "RuleInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(RuleID);
			yield return nameof(Name);
			yield return nameof(Enabled);
			yield return nameof(RangeMinutes);
			yield return nameof(BlockMinutes);
			yield return nameof(Count);
			yield return nameof(ConditionMsgPack);
			yield return nameof(ResetOnSuccessMode);
			yield return nameof(RuleGroupID);
			yield return nameof(OrderInGroup);
			yield return nameof(AllowShare);
		}
		public override bool Equals(object obj) => obj is RuleInfo item && this.Equals(item);
		public static bool operator ==(RuleInfo a, RuleInfo b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(RuleInfo a, RuleInfo b) => !(a == b);
		/// <summary>
		/// The byte array is compared element by element through the structural comparer, so two
		/// distinct arrays with the same bytes are equal; two null arrays are equal, and null
		/// differs from an empty array. Every other field uses ==, so a matching RuleID alone does
		/// not make two rules equal.
		/// </summary>
		public bool Equals(RuleInfo other) =>
			!(other is null) &&
			this.RuleID == other.RuleID &&
			this.Name == other.Name &&
			this.Enabled == other.Enabled &&
			this.RangeMinutes == other.RangeMinutes &&
			this.BlockMinutes == other.BlockMinutes &&
			this.Count == other.Count &&
			System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.ConditionMsgPack, other.ConditionMsgPack) &&
			this.ResetOnSuccessMode == other.ResetOnSuccessMode &&
			this.RuleGroupID == other.RuleGroupID &&
			this.OrderInGroup == other.OrderInGroup &&
			this.AllowShare == other.AllowShare;
		/// <summary>
		/// Every argument is stored as given; no range checks apply, so negative minutes, counts or
		/// orders pass through unchanged.
		/// </summary>
		public RuleInfo(Guid ruleID, string name, bool? enabled, long? rangeMinutes, long? blockMinutes, long? count, byte[] conditionMsgPack, long? resetOnSuccessMode, Guid? ruleGroupID, long? orderInGroup, bool? allowShare)
		{
			this.RuleID = ruleID;
			this.Name = name;
			this.Enabled = enabled;
			this.RangeMinutes = rangeMinutes;
			this.BlockMinutes = blockMinutes;
			this.Count = count;
			this.ConditionMsgPack = conditionMsgPack;
			this.ResetOnSuccessMode = resetOnSuccessMode;
			this.RuleGroupID = ruleGroupID;
			this.OrderInGroup = orderInGroup;
			this.AllowShare = allowShare;
		}
		public static Func<RuleInfo, Guid> ShapeKeySelector { get; } = sh => sh.RuleID;
	}
	public class RuleGroupInfo : Service.Shared.IBlipDataShape, IEquatable<RuleGroupInfo>, Service.Shared.IBlipDataKeyShape<RuleGroupInfo, Guid>
	{
		public Guid RuleGroupID { get; }
		public string Name { get; }
		public long? Order { get; }

		/// <summary>
		/// Same key as ShapeKeySelector below; both must stay on RuleGroupID.
		/// </summary>
		public Guid ShapeKey => RuleGroupID;
		internal static string ShapeName => "RuleGroupInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(RuleGroupID);
			yield return nameof(Name);
			yield return nameof(Order);
		}
		public override bool Equals(object obj) => obj is RuleGroupInfo item && this.Equals(item);
		public static bool operator ==(RuleGroupInfo a, RuleGroupInfo b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(RuleGroupInfo a, RuleGroupInfo b) => !(a == b);
		/// <summary>
		/// Name compares as an ordinal string and Order as a nullable long, where null matches only
		/// null.
		/// </summary>
		public bool Equals(RuleGroupInfo other) =>
			!(other is null) &&
			this.RuleGroupID == other.RuleGroupID &&
			this.Name == other.Name &&
			this.Order == other.Order;
		public RuleGroupInfo(Guid ruleGroupID, string name, long? order)
		{
			this.RuleGroupID = ruleGroupID;
			this.Name = name;
			this.Order = order;
		}
		public static Func<RuleGroupInfo, Guid> ShapeKeySelector { get; } = sh => sh.RuleGroupID;
	}
}
