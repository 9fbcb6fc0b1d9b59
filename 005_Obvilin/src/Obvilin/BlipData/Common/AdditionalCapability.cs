using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Represents an addtional capability reported by a peer.
	/// </summary>
	public class AdditionalCapability : ShapeBase, IEquatable<AdditionalCapability>, IShape<AdditionalCapability, string>, IKeyed<string>, INamedShape
	{
		public AdditionalCapability(string capability, long? version)
		{
			Capability = capability;
			Version = version;
		}

		/// <summary>
		/// Gets a function that accesses the key of an additional capability.
		/// </summary>
		public static Func<AdditionalCapability, string> ShapeKeySelector { get; } = (AdditionalCapability sh) => sh.Capability;

		/// <summary>
		/// Gets the capability identifier.
		/// </summary>
		public string Capability { get; }

		/// <summary>
		/// Gets the capability version, or null if the capability is versionless.
		/// The version is supposed to be bumped whenever a breaking change in capability protocol occurs.
		/// </summary>
		public long? Version { get; }

		/// <summary>
		/// Returns the same value as ShapeKeySelector, so lookups by selector and by key agree.
		/// </summary>
		public string ShapeKey { get { return Capability; } }
		internal static string ShapeName { get { return "Capability"; } }

		/// <summary>
		/// Enumerates the names of any sub-items included in this data item.
		/// </summary>
		/// <returns>Enumerator that returns the name of each sub-item.</returns>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.GetPropertyName(-1584582475);
			yield return StringTable.GetPropertyName(-1584582524);
		}

		public override bool Equals(object obj)
		{
			AdditionalCapability other = obj as AdditionalCapability;
			if(other is null)
				return false;
			// Delegates to the typed overload so both paths share one rule.
			return Equals(other);
		}

		public static bool operator ==(AdditionalCapability a, AdditionalCapability b)
		{
			// Two null operands are equal and exactly one null is unequal, so Equals is never
			// called on a null receiver.
			if((!(a is null) && !(b is null)))
				return a.Equals(b);
			else
				return a is null && b is null;
		}

		public static bool operator !=(AdditionalCapability a, AdditionalCapability b)
		{
			return !(a == b);
		}

		public bool Equals(AdditionalCapability other)
		{
			if(other is null)
				return false;
			// Identifiers compare ordinally and case-sensitively. Versions compare as nullables,
			// so two versionless items match but a versionless item never equals a versioned one.
			return (Capability == other.Capability) && (Version == other.Version);
		}
	}
}
