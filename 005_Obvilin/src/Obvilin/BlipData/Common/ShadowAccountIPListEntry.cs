/*
 * Immutable IP list entry keyed by ListEntryID, tied to a managed list by an optional
 * ManagedListID and carrying a description and a country code. Equality compares all five fields.
 * The == operator handles null operands before deferring to the typed Equals.
 */
using System;

namespace Obvilin.BlipData.Common
{
	public class ShadowAccountIPListEntry : ShapeBase, IEquatable<ShadowAccountIPListEntry>, IShape<ShadowAccountIPListEntry, Guid>, IKeyed<Guid>, INamedShape
	{
		public ShadowAccountIPListEntry(
			Guid listEntryID,
			Guid? managedListID,
			string iP,
			string description,
			string countryCode)
		{
			ListEntryID = listEntryID;
			ManagedListID = managedListID;
			IP = iP;
			Description = description;
			CountryCode = countryCode;
		}

		/// <summary>
		/// Selects ListEntryID, the same value ShapeKey exposes, rather than ManagedListID.
		/// </summary>
		public static Func<ShadowAccountIPListEntry, Guid> ShapeKeySelector { get; } = sh => sh.ListEntryID;

		public Guid ListEntryID { get; }
		public Guid? ManagedListID { get; }
		public string IP { get; }
		public string Description { get; }
		public string CountryCode { get; }
		public Guid ShapeKey => ListEntryID;
		internal static string ShapeName => "ShadowAccountIPListEntry";

		/// <summary>
		/// The order follows the constructor parameters, with one name per property.
		/// </summary>
		internal static System.Collections.Generic.IEnumerable<string> EnumerateSubItems()
		{
			yield return "ListEntryID";
			yield return "ManagedListID";
			yield return "IP";
			yield return "Description";
			yield return "CountryCode";
			yield break;
		}

		public override bool Equals(object obj) =>
			(obj is ShadowAccountIPListEntry) && Equals((ShadowAccountIPListEntry)obj);

		public static bool operator ==(ShadowAccountIPListEntry a, ShadowAccountIPListEntry b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			if (ReferenceEquals(b, null))
				return ReferenceEquals(a, null);

			return a.Equals(b);
		}

		public static bool operator !=(ShadowAccountIPListEntry a, ShadowAccountIPListEntry b) =>
			!(a == b);

		/// <summary>
		/// Two entries that share a ListEntryID but differ only in CountryCode, such as "US" and
		/// "us", are unequal because string == is ordinal and case-sensitive.
		/// </summary>
		public bool Equals(ShadowAccountIPListEntry other) =>
			ListEntryID == other.ListEntryID &&
			ManagedListID == other.ManagedListID &&
			IP == other.IP &&
			Description == other.Description &&
			CountryCode == other.CountryCode;
	}
}
