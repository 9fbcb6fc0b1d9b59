/*
 * Holds one entry of a blocklist as immutable values, keyed by its Guid ID and tied to a list
 * through ListID. Type is always Blocklist and CountryCode is always null. The IIPListEntry
 * comparison checks type, ID, IP and Description, but not ListID. The BlocklistEntry comparison,
 * which Equals(object), == and != use, checks ID, ListID, IP and Description.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Represents an entry in a blocklist.
	/// </summary>
	public class BlocklistEntry : IIPListEntry, IEquatable<IIPListEntry>, BlipDataShapeInstance, IEquatable<BlocklistEntry>, IKeyedShape<BlocklistEntry, Guid>, IKeyProvider<Guid>, IShape
	{
		public BlocklistEntry(Guid iD, Guid? listID, string iP, string description)
		{
			ID = iD;
			ListID = listID;
			IP = iP;
			Description = description;
		}

		public IPListType Type => IPListType.Blocklist;

		/// <summary>
		/// Always null; a blocklist entry carries no country.
		/// </summary>
		public string CountryCode => null;

		public Guid ID { get; }

		public Guid? ListID { get; }

		public string IP { get; }

		public string Description { get; }

		/// <summary>
		/// Returns the same Guid as ShapeKey.
		/// </summary>
		public static Func<BlocklistEntry, Guid> ShapeKeySelector { get; } = (sh) => sh.ID;

		public Guid ShapeKey => ID;

		internal static string ShapeName => StringTable.Lookup(-274347858);

		/// <summary>
		/// Yields four names, always in this order.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.Lookup(-274347939);
			yield return StringTable.Lookup(-274347898);
			yield return StringTable.Lookup(-274347855);
			yield return StringTable.Lookup(-274347848);
		}

		/// <summary>
		/// Entries with the same ID, IP and Description under different ListIDs are equal here but
		/// not under Equals(BlocklistEntry).
		/// </summary>
		public bool Equals(IIPListEntry other) => Type == other.Type && ID == other.ID && IP == other.IP && Description == other.Description;

		public override bool Equals(object obj)
		{
			var other = obj as BlocklistEntry;
			if (other is null)
				return false;
			return Equals(other);
		}

		/// <summary>
		/// Handles null on either side before calling Equals.
		/// </summary>
		public static bool operator ==(BlocklistEntry a, BlocklistEntry b)
		{
			if (a is null)
				return b is null;
			if (b is null)
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(BlocklistEntry a, BlocklistEntry b) => !(a == b);

		/// <summary>
		/// A null ListID only equals another null ListID.
		/// </summary>
		public bool Equals(BlocklistEntry other) =>
			ID == other.ID && ListID == other.ListID && IP == other.IP && Description == other.Description;
	}
}
