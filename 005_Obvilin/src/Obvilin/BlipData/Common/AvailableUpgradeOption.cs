using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains information about an available upgrade option.
	/// </summary>
	public class AvailableUpgradeOption : ShapeBase, IEquatable<AvailableUpgradeOption>, IShape<AvailableUpgradeOption, string>, IKeyed<string>, INamedShape
	{

		#region Constructors

		/// <summary>
		/// Creates a new instance of AvailableUpgradeOption.
		/// </summary>
		/// <param name="releaseID">The release ID of the upgrade option.</param>
		/// <param name="version">The version of the upgrade option.</param>
		/// <param name="variant">The variant of the upgrade option.</param>
		/// <param name="specificallyPrepared">Indicates whether the available upgrade has been specifally prepared for this device.</param>
		public AvailableUpgradeOption(string releaseID, string version, string variant, bool? specificallyPrepared)
		{
			this.ReleaseID = releaseID;
			this.Version = version;
			this.Variant = variant;
			this.SpecificallyPrepared = specificallyPrepared;
		}

		#endregion

		/// <summary>
		/// Gets the release id of the upgrade option.
		/// </summary>
		public string ReleaseID { get; }

		/// <summary>
		/// Gets the version of the upgrade option.
		/// </summary>
		public string Version { get; }

		/// <summary>
		/// Gets the variant of the upgrade option.
		/// </summary>
		public string Variant { get; }

		/// <summary>
		/// Gets a boolean value that indicates whether the upgrade has been specifally prepared for the device.
		/// </summary>
		public bool? SpecificallyPrepared { get; }

		/// <summary>
		/// Gets a selector function that selects the shape's key.
		/// </summary>
		public static Func<AvailableUpgradeOption, string> ShapeKeySelector { get; } = sh => sh.ReleaseID;

		/// <summary>
		/// Gets the unique key of the shape.
		/// </summary>
		public string ShapeKey
		{
			get
			{
				// Keyed by ReleaseID. Keep this in step with ShapeKeySelector.
				return this.ReleaseID;
			}
		}

		internal static string ShapeName
		{
			get { return nameof(AvailableUpgradeOption); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// nameof follows property renames. The order matches the declared properties.
			yield return nameof(AvailableUpgradeOption.ReleaseID);
			yield return nameof(AvailableUpgradeOption.Version);
			yield return nameof(AvailableUpgradeOption.Variant);
			yield return nameof(AvailableUpgradeOption.SpecificallyPrepared);
		}

		public override bool Equals(object obj)
		{
			// A null argument or one of an unrelated type returns false.
			var item = obj as AvailableUpgradeOption;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(AvailableUpgradeOption a, AvailableUpgradeOption b)
		{
			// The object casts force reference checks, so this operator does not recurse. A null
			// and a non-null instance are never equal.
			if (((object)a) != null && ((object)b) != null)
			{
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(AvailableUpgradeOption a, AvailableUpgradeOption b)
		{
			return !(a == b);
		}

		public bool Equals(AvailableUpgradeOption other)
		{
			// All four fields must match, so options sharing a ReleaseID but differing in Version
			// or Variant are unequal.
			if (this.ReleaseID != other.ReleaseID)
			{
				return false;
			}

			if (this.Version != other.Version)
			{
				return false;
			}

			if (this.Variant != other.Variant)
			{
				return false;
			}

			// A null SpecificallyPrepared equals only null and is distinct from false.
			if (this.SpecificallyPrepared != other.SpecificallyPrepared)
			{
				return false;
			}

			return true;
		}
	}
}
