/*
 * Immutable description of a named list keyed by ID, with optional fields marking whether the list
 * is managed and by which handler and list. Equality covers every field, not only the key.
 */
using System;

namespace Obvilin.BlipData.Common
{
	public class Safelist : ShapeBase, IEquatable<Safelist>, IShape<Safelist, Guid>, IKeyed<Guid>, INamedShape
	{
		public Safelist(
			Guid iD,
			string name,
			bool? managed,
			string managedHandler,
			Guid? managedListID)
		{
			ID = iD;
			Name = name;
			Managed = managed;
			ManagedHandler = managedHandler;
			ManagedListID = managedListID;
		}

		/// <summary>
		/// Static delegate yielding the same Guid as ShapeKey.
		/// </summary>
		public static Func<Safelist, Guid> ShapeKeySelector { get; } = sh => sh.ID;

		public Guid ID { get; }
		public string Name { get; }
		public bool? Managed { get; }
		public string ManagedHandler { get; }
		public Guid? ManagedListID { get; }
		public Guid ShapeKey => ID;
		internal static string ShapeName => "Safelist";

		internal static System.Collections.Generic.IEnumerable<string> EnumerateSubItems()
		{
			yield return "ID";
			yield return "Name";
			yield return "Managed";
			yield return "ManagedHandler";
			yield return "ManagedListID";
			yield break;
		}

		public override bool Equals(object obj) =>
			(obj is Safelist) && Equals((Safelist)obj);

		public static bool operator ==(Safelist a, Safelist b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			// This check runs only when a is non-null, so it gives false here.
			if (ReferenceEquals(b, null))
				return ReferenceEquals(a, null);

			return a.Equals(b);
		}

		public static bool operator !=(Safelist a, Safelist b) =>
			!(a == b);

		/// <summary>
		/// Managed is a nullable bool, so null, false and true are three distinct values, and null
		/// equals only null. Name and ManagedHandler compare ordinally and case-sensitively.
		/// </summary>
		public bool Equals(Safelist other) =>
			ID == other.ID &&
			Name == other.Name &&
			Managed == other.Managed &&
			ManagedHandler == other.ManagedHandler &&
			ManagedListID == other.ManagedListID;
	}
}
