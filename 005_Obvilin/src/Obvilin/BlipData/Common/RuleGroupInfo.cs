/*
 * Describes a group keyed by its Guid, with a name and a nullable order, and compares instances on
 * all three values.
 */
namespace Obvilin.BlipData.Common
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

    public class RuleGroupInfo : ShapeBase, IEquatable<RuleGroupInfo>, IShapeKeyed2<RuleGroupInfo, Guid>, IShapeKeyed<Guid>, IShape
    {
		public RuleGroupInfo(Guid ruleGroupID, string name, long? order)
		{
			RuleGroupID = ruleGroupID;
			_Name = name;
			Order = order;
		}

		/// <summary>
		/// Selects RuleGroupID, matching ShapeKey, as a delegate that callers can pass around.
		/// </summary>
		public static Func<RuleGroupInfo, Guid> ShapeKeySelector { get; } = sh => sh.RuleGroupID;

		public Guid RuleGroupID { get; }

		/// <summary>
		/// Readonly backing field assigned only in the constructor, so Name is as fixed as the
		/// auto-properties.
		/// </summary>
		readonly string _Name;
		public string Name
		{
			get { return _Name; }
		}

		public long? Order { get; }

		public Guid ShapeKey { get { return this.RuleGroupID; } }
		
		internal static string ShapeName
		{
			get { return "RuleGroupInfo"; }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return "RuleGroupID";
			yield return "Name";
			yield return "Order";
		}

		public override bool Equals(object obj)
        {
			var o = obj as RuleGroupInfo;

			if (o == null)
				return false;

			return Equals(o);
        }

		public static bool operator ==(RuleGroupInfo a, RuleGroupInfo b)
		{
			if ((object)a == null && (object)b == null)
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(RuleGroupInfo a, RuleGroupInfo b)
		{
			return !(a == b);
		}

		public bool Equals(RuleGroupInfo other)
		{
			// Guid == compares values; Order uses lifted equality, so null matches only null and
			// an order of 2 never equals a missing order.
			return this.RuleGroupID == other.RuleGroupID
				&& this.Name == other.Name
				&& this.Order == other.Order;
		}
	}
}
