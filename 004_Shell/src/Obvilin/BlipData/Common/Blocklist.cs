/*
 * Holds one blocklist as immutable values, keyed by its Guid ID, with value equality. It has two
 * comparison paths. The IIPList comparison checks only type, name and ID. The Blocklist comparison
 * checks all five constructor values, and Equals(object), == and != go through it. ShapeName and
 * EnumerateSubItems return names taken from the string table.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Represents a blocklist.
	/// </summary>
	public class Blocklist : IIPList, IEquatable<IIPList>, BlipDataShapeInstance, IEquatable<Blocklist>, IKeyedShape<Blocklist, Guid>, IKeyProvider<Guid>, IShape
	{
		public Blocklist(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
		{
			ID = iD;
			Name = name;
			Managed = managed;
			ManagedHandler = managedHandler;
			ManagedListID = managedListID;
		}

		/// <summary>
		/// Returns the same Guid as ShapeKey, since both read ID.
		/// </summary>
		public static Func<Blocklist, Guid> ShapeKeySelector { get; } = (sh) => sh.ID;

		public IPListType Type => IPListType.Blocklist;

		/// <summary>
		/// Two blocklists that differ only in their managed settings are equal here but unequal
		/// under Equals(Blocklist); an IIPList of any other Type is never equal.
		/// </summary>
		public bool Equals(IIPList other) => Type == other.Type && Name == other.Name && ID == other.ID;

		public Guid ID { get; }

		public string Name { get; }

		public bool? Managed { get; }

		public string ManagedHandler { get; }

		public Guid? ManagedListID { get; }

		public Guid ShapeKey => ID;

		internal static string ShapeName => StringTable.Lookup(-274347882);

		/// <summary>
		/// Yields five names one at a time, always in this order.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.Lookup(-274347939);
			yield return StringTable.Lookup(-274347964);
			yield return StringTable.Lookup(-274347919);
			yield return StringTable.Lookup(-274347933);
			yield return StringTable.Lookup(-274346360);
		}

		public override bool Equals(object obj)
		{
			// A null or non-Blocklist argument gives false; otherwise the call binds to
			// Equals(Blocklist).
			var other = obj as Blocklist;
			if (other is null)
				return false;
			return Equals(other);
		}

		/// <summary>
		/// Two nulls are equal and one null is unequal, so Equals is only called on a non-null
		/// instance.
		/// </summary>
		public static bool operator ==(Blocklist a, Blocklist b)
		{
			if (a is null)
				return b is null;
			if (b is null)
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(Blocklist a, Blocklist b) => !(a == b);

		/// <summary>
		/// The nullable fields are equal when both are null and unequal when only one has a value.
		/// </summary>
		public bool Equals(Blocklist other) =>
			ID == other.ID && Name == other.Name && Managed == other.Managed &&
			ManagedHandler == other.ManagedHandler && ManagedListID == other.ManagedListID;
	}
}
