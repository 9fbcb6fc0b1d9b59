/*
 * Immutable IP entry keyed by its own ID that points at its owning list through the optional
 * ListID. Two entries are equal only when every field matches.
 */
using System;

namespace Obvilin.BlipData.Common
{
	public class SafelistEntry : ShapeBase, IEquatable<SafelistEntry>, IShape<SafelistEntry, Guid>, IKeyed<Guid>, INamedShape
	{
		public SafelistEntry(
			Guid iD,
			Guid? listID,
			string iP,
			string description)
		{
			ID = iD;
			ListID = listID;
			IP = iP;
			Description = description;
		}

		public static Func<SafelistEntry, Guid> ShapeKeySelector { get; } = sh => sh.ID;

		public Guid ID { get; }
		public Guid? ListID { get; }
		public string IP { get; }
		public string Description { get; }
		public Guid ShapeKey => ID;
		internal static string ShapeName => "SafelistEntry";

		/// <summary>
		/// The names match the properties and follow the constructor parameter order.
		/// </summary>
		internal static System.Collections.Generic.IEnumerable<string> EnumerateSubItems()
		{
			yield return "ID";
			yield return "ListID";
			yield return "IP";
			yield return "Description";
			yield break;
		}

		public override bool Equals(object obj) =>
			(obj is SafelistEntry) && Equals((SafelistEntry)obj);

		/// <summary>
		/// Two nulls are equal and one null is unequal, so only two non-null instances reach
		/// Equals.
		/// </summary>
		public static bool operator ==(SafelistEntry a, SafelistEntry b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			if (ReferenceEquals(b, null))
				return ReferenceEquals(a, null);

			return a.Equals(b);
		}

		public static bool operator !=(SafelistEntry a, SafelistEntry b) =>
			!(a == b);

		/// <summary>
		/// IP is compared as text, so "::1" and "0:0:0:0:0:0:0:1" differ even though both denote
		/// the IPv6 loopback address. A null ListID equals only another null.
		/// </summary>
		public bool Equals(SafelistEntry other) =>
			ID == other.ID &&
			ListID == other.ListID &&
			IP == other.IP &&
			Description == other.Description;
	}
}
