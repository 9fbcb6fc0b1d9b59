using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains information about a blocking provider that is available for use.
	/// </summary>
	public class AvailableBlockingProvider : ShapeBase, IEquatable<AvailableBlockingProvider>, IShape<AvailableBlockingProvider, string>, IKeyed<string>, INamedShape
	{

		#region Constructors

		/// <summary>
		/// Creates a new instance of AvailableBlockingProvider.
		/// </summary>
		/// <param name="identifier">The identifier of the provider.</param>
		/// <param name="isNonBlocking">Indicates whether the provider is in Non-Blocking mode.</param>
		/// <param name="isAutomaticPick">Indicates whether the provider has an Automatic Pick rule.</param>
		public AvailableBlockingProvider(string identifier, bool? isNonBlocking, bool? isAutomaticPick)
		{
			this.Identifier = identifier;
			this.IsNonBlocking = isNonBlocking;
			this.IsAutomaticPick = isAutomaticPick;
		}

		#endregion

		/// <summary>
		/// Gets the identifier of the provider.
		/// </summary>
		public string Identifier { get; }

		/// <summary>
		/// Gets a boolean value that indicates whether the provider is in Non-Blocking mode.
		/// </summary>
		public bool? IsNonBlocking { get; }

		/// <summary>
		/// Gets a boolean value that indicates whether the provider has an Automatic Pick rule.
		/// </summary>
		public bool? IsAutomaticPick { get; }

		/// <summary>
		/// Gets a selector function that selects the shape's key.
		/// </summary>
		public static Func<AvailableBlockingProvider, string> ShapeKeySelector { get; } = sh => sh.Identifier;

		/// <summary>
		/// Gets the unique key of the shape.
		/// </summary>
		public string ShapeKey
		{
			get
			{
				// Must return the same value as ShapeKeySelector, so keyed lookups and direct
				// reads of the key both use Identifier.
				return this.Identifier;
			}
		}

		internal static string ShapeName
		{
			get { return nameof(AvailableBlockingProvider); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// nameof keeps these names in step with property renames. The order follows the
			// declared properties.
			yield return nameof(AvailableBlockingProvider.Identifier);
			yield return nameof(AvailableBlockingProvider.IsNonBlocking);
			yield return nameof(AvailableBlockingProvider.IsAutomaticPick);
		}

		public override bool Equals(object obj)
		{
			// `as` also accepts subclass instances. Null or any other type yields false instead of
			// throwing.
			var item = obj as AvailableBlockingProvider;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(AvailableBlockingProvider a, AvailableBlockingProvider b)
		{
			// The casts to object compare references, which keeps this operator from calling
			// itself. Two nulls are equal; one null is not.
			if (((object)a) != null && ((object)b) != null)
			{
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(AvailableBlockingProvider a, AvailableBlockingProvider b)
		{
			return !(a == b);
		}

		public bool Equals(AvailableBlockingProvider other)
		{
			// Every field is compared, not only the key, so providers with the same Identifier but
			// different flags are unequal. String comparison is ordinal and case-sensitive.
			if (this.Identifier != other.Identifier)
			{
				return false;
			}

			// This is a lifted bool? comparison: null equals null, but null differs from false.
			if (this.IsNonBlocking != other.IsNonBlocking)
			{
				return false;
			}

			if (this.IsAutomaticPick != other.IsAutomaticPick)
			{
				return false;
			}

			return true;
		}
	}
}
