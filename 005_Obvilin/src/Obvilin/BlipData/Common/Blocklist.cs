using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains information about a blocklist.
	/// </summary>
	public class Blocklist : ShapeBase, IEquatable<Blocklist>, IShape<Blocklist, Guid>, IKeyed<Guid>, INamedShape
	{
	
		#region Constructors

		/// <summary>
		/// Creates a new instance of Blocklist.
		/// </summary>
		/// <param name="iD">The ID of the blocklist.</param>
		/// <param name="name">The name of the blocklist.</param>
		/// <param name="managed">Indicates whether the blocklist is managed.</param>
		/// <param name="managedHandler">The name of the managed handler of the blocklist.</param>
		/// <param name="managedListID">The managed list id of the blocklist.</param>
		public Blocklist(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
		{
			this.ID = iD;
			this.Name = name;
			this.Managed = managed;
			this.ManagedHandler = managedHandler;
			this.ManagedListID = managedListID;
		}

		#endregion

		/// <summary>
		/// Gets the ID of the blocklist.
		/// </summary>
		public Guid ID { get; }

		/// <summary>
		/// Gets the name of the blocklist.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets a boolean value that indicates whether the blocklist is managed.
		/// </summary>
		public bool? Managed { get; }

		/// <summary>
		/// Gets the name of the managed handler of the blocklist, or null if the blocklist is not managed.
		/// </summary>
		public string ManagedHandler { get; }

		/// <summary>
		/// Gets the ManagedListID of the blocklist.
		/// </summary>
		public Guid? ManagedListID { get; }

		/// <summary>
		/// Gets a selector function that selects the shape's key.
		/// </summary>
		public static Func<Blocklist, Guid> ShapeKeySelector { get; } = sh => sh.ID;

		/// <summary>
		/// Gets the unique key of the shape.
		/// </summary>
		public Guid ShapeKey
		{
			get
			{
				// The same key as ShapeKeySelector; both must stay on ID.
				return this.ID;
			}
		}

		internal static string ShapeName
		{
			get { return nameof(Blocklist); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// nameof tracks renames. The order matches the declared properties.
			yield return nameof(Blocklist.ID);
			yield return nameof(Blocklist.Name);
			yield return nameof(Blocklist.Managed);
			yield return nameof(Blocklist.ManagedHandler);
			yield return nameof(Blocklist.ManagedListID);
		}

		public override bool Equals(object obj)
		{
			// Non-Blocklist arguments and null give false.
			var item = obj as Blocklist;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(Blocklist a, Blocklist b)
		{
			// The object casts avoid re-entering this operator. Two nulls count as equal.
			if (((object)a) != null && ((object)b) != null)
			{
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(Blocklist a, Blocklist b)
		{
			return !(a == b);
		}

		public bool Equals(Blocklist other)
		{
			// ID alone is the key, but equality also requires Name, Managed and the handler fields
			// to match. Guids compare by value.
			if (this.ID != other.ID)
			{
				return false;
			}

			if (this.Name != other.Name)
			{
				return false;
			}

			// A null Managed is distinct from false.
			if (this.Managed != other.Managed)
			{
				return false;
			}

			if (this.ManagedHandler != other.ManagedHandler)
			{
				return false;
			}

			// This is a lifted Guid? comparison: two null ids are equal, and null never equals a
			// set id.
			if (this.ManagedListID != other.ManagedListID)
			{
				return false;
			}

			return true;
		}
	}
}
