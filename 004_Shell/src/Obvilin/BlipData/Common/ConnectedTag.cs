/*
 * Pairs a tag's Guid with its name as immutable values. The pair is keyed by TagID and compared by
 * value over both fields through Equals(object), == and !=.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Stores information about a tag connected to a device.
	/// </summary>
	public class ConnectedTag : BlipDataShapeInstance, IEquatable<ConnectedTag>, IKeyedShape<ConnectedTag, Guid>, IKeyProvider<Guid>, IShape
	{
		public ConnectedTag(Guid tagID, string tagName)
		{
			TagID = tagID;
			TagName = tagName;
		}

		/// <summary>
		/// Returns the same Guid as ShapeKey, since both read TagID.
		/// </summary>
		public static Func<ConnectedTag, Guid> ShapeKeySelector { get; } = (sh) => sh.TagID;

		public Guid TagID { get; }

		public string TagName { get; }

		public Guid ShapeKey => TagID;

		internal static string ShapeName => StringTable.Lookup(-274347216);

		/// <summary>
		/// Yields two names, always in this order.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.Lookup(-274347238);
			yield return StringTable.Lookup(-274347258);
		}

		public override bool Equals(object obj)
		{
			var other = obj as ConnectedTag;
			if (other is null)
				return false;
			return Equals(other);
		}

		/// <summary>
		/// Two nulls are equal and one null is unequal; otherwise the values are compared.
		/// </summary>
		public static bool operator ==(ConnectedTag a, ConnectedTag b)
		{
			if (a is null)
				return b is null;
			if (b is null)
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(ConnectedTag a, ConnectedTag b) => !(a == b);

		/// <summary>
		/// Two tags with the same TagID but different names share a key yet are unequal.
		/// </summary>
		public bool Equals(ConnectedTag other) => TagID == other.TagID && TagName == other.TagName;
	}
}
