using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains information about tags connected to groups.
	/// </summary>
	public class ConnectedTag : ShapeBase, IEquatable<ConnectedTag>, IShape<ConnectedTag, Guid>, IKeyed<Guid>, INamedShape
	{

		#region Constructors

		/// <summary>
		/// Creates a new instance of ConnectedTag.
		/// </summary>
		/// <param name="tagID">The id of the connected tag.</param>
		/// <param name="tagName">The name of the connected tag.</param>
		public ConnectedTag(Guid tagID, string tagName)
		{
			this.TagID = tagID;
			this.TagName = tagName;
		}

		#endregion

		/// <summary>
		/// Gets the tag ID of the connected tag.
		/// </summary>
		public Guid TagID { get; }

		/// <summary>
		/// Gets the the name of the tag connected to the group.
		/// </summary>
		public string TagName { get; }

		/// <summary>
		/// Gets a selector function that selects the shape's key.
		/// </summary>
		public static Func<ConnectedTag, Guid> ShapeKeySelector { get; } = sh => sh.TagID;

		/// <summary>
		/// Gets the unique key of the shape.
		/// </summary>
		public Guid ShapeKey
		{
			get
			{
				// Keep this in step with ShapeKeySelector; both use TagID.
				return this.TagID;
			}
		}

		internal static string ShapeName
		{
			get { return nameof(ConnectedTag); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// nameof follows renames. The order matches the declared properties.
			yield return nameof(ConnectedTag.TagID);
			yield return nameof(ConnectedTag.TagName);
		}

		public override bool Equals(object obj)
		{
			var item = obj as ConnectedTag;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(ConnectedTag a, ConnectedTag b)
		{
			if (((object)a) != null && ((object)b) != null)
			{
				// The object casts check references without re-entering this operator. One null
				// side gives false.
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(ConnectedTag a, ConnectedTag b)
		{
			return !(a == b);
		}

		public bool Equals(ConnectedTag other)
		{
			// Equality requires both TagID and TagName, so the same id with a different name is
			// unequal.
			if (this.TagID != other.TagID)
			{
				return false;
			}

			if (this.TagName != other.TagName)
			{
				return false;
			}

			return true;
		}
	}
}
