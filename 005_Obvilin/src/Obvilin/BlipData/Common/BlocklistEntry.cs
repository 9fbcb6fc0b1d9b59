using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains information about a blocklist entry.
	/// </summary>
	public class BlocklistEntry : ShapeBase, IEquatable<BlocklistEntry>, IShape<BlocklistEntry, Guid>, IKeyed<Guid>, INamedShape
	{
	
		#region Constructors

		/// <summary>
		/// Creates a new instance of BlocklistEntry.
		/// </summary>
		/// <param name="iD">The ID of the blocklist entry.</param>
		/// <param name="listID">The ID of the blocklist that this entry belongs to.</param>
		/// <param name="iP">The IP of the blocklist entry.</param>
		/// <param name="description">The description of the blocklist entry.</param>
		public BlocklistEntry(Guid iD, Guid? listID, string iP, string description)
		{
			this.ID = iD;
			this.ListID = listID;
			this.IP = iP;
			this.Description = description;
		}

		#endregion

		/// <summary>
		/// Gets the ID of the blocklist entry.
		/// </summary>
		public Guid ID { get; }

		/// <summary>
		/// Gets the ID of the blocklist that this entry belongs to, or null when the entry doesn't belong to a blocklist.
		/// </summary>
		public Guid? ListID { get; }

		/// <summary>
		/// Gets the IP of the blocklist entry.
		/// </summary>
		public string IP { get; }

		/// <summary>
		/// Gets the description of the blocklist entry.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets a selector function that selects the shape's key.
		/// </summary>
		public static Func<BlocklistEntry, Guid> ShapeKeySelector { get; } = sh => sh.ID;

		/// <summary>
		/// Gets the unique key of the shape.
		/// </summary>
		public Guid ShapeKey
		{
			get
			{
				// Must agree with ShapeKeySelector.
				return this.ID;
			}
		}

		internal static string ShapeName
		{
			get { return nameof(BlocklistEntry); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// nameof keeps these names tied to the properties, in declared order.
			yield return nameof(BlocklistEntry.ID);
			yield return nameof(BlocklistEntry.ListID);
			yield return nameof(BlocklistEntry.IP);
			yield return nameof(BlocklistEntry.Description);
		}

		public override bool Equals(object obj)
		{
			var item = obj as BlocklistEntry;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(BlocklistEntry a, BlocklistEntry b)
		{
			// The object casts compare references only, so this operator does not call itself.
			if (((object)a) != null && ((object)b) != null)
			{
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(BlocklistEntry a, BlocklistEntry b)
		{
			return !(a == b);
		}

		public bool Equals(BlocklistEntry other)
		{
			// Entries with the same ID but differing ListID, IP or Description are unequal.
			if (this.ID != other.ID)
			{
				return false;
			}

			// A null ListID equals only another null ListID.
			if (this.ListID != other.ListID)
			{
				return false;
			}

			// IP is compared as an ordinal string, so different textual forms of one address count
			// as different.
			if (this.IP != other.IP)
			{
				return false;
			}

			if (this.Description != other.Description)
			{
				return false;
			}

			return true;
		}
	}
}
