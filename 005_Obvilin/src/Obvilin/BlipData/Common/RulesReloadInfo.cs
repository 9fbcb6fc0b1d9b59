/*
 * Immutable record pairing a reload identifier with an optional start time, keyed by that
 * identifier and compared by value across both fields.
 */
using System;

namespace Obvilin.BlipData.Common
{
	public class RulesReloadInfo : ShapeBase, IEquatable<RulesReloadInfo>, IShape<RulesReloadInfo, Guid>, IKeyed<Guid>, INamedShape
	{
		public RulesReloadInfo(
			Guid reloadID,
			DateTime? startedTimestamp)
		{
			ReloadID = reloadID;
			StartedTimestamp = startedTimestamp;
		}

		/// <summary>
		/// Returns the same value as ShapeKey, so code holding only this delegate selects the same
		/// key as code reading the property.
		/// </summary>
		public static Func<RulesReloadInfo, Guid> ShapeKeySelector { get; } = sh => sh.ReloadID;

		public Guid ReloadID { get; }
		public DateTime? StartedTimestamp { get; }
		public Guid ShapeKey => ReloadID;
		internal static string ShapeName => "RulesReloadInfo";

		internal static System.Collections.Generic.IEnumerable<string> EnumerateSubItems()
		{
			yield return "ReloadID";
			yield return "StartedTimestamp";
			yield break;
		}

		/// <summary>
		/// A null or differently typed argument fails the is test and gives false without reaching
		/// the typed overload.
		/// </summary>
		public override bool Equals(object obj) =>
			(obj is RulesReloadInfo) && Equals((RulesReloadInfo)obj);

		public static bool operator ==(RulesReloadInfo a, RulesReloadInfo b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			if (ReferenceEquals(b, null))
				return ReferenceEquals(a, null);

			return a.Equals(b);
		}

		public static bool operator !=(RulesReloadInfo a, RulesReloadInfo b) =>
			!(a == b);

		/// <summary>
		/// The key alone doesn't decide equality: the same ReloadID with one timestamp null and the
		/// other set compares unequal, while two nulls compare equal under lifted nullable
		/// equality.
		/// </summary>
		public bool Equals(RulesReloadInfo other) =>
			ReloadID == other.ReloadID &&
			StartedTimestamp == other.StartedTimestamp;
	}
}
