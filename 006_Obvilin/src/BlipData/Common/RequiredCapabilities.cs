/*
 * Defines two immutable capability records, one carrying a minimum version and one carrying a
 * version, each keyed by its capability string. Both expose the key twice, as the instance
 * ShapeKey and as a static selector delegate, and both return the same Capability value, so the
 * two must change together. Equality covers every field, so two items with the same key but
 * different versions are unequal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common
{
	public class RequiredCapability : Service.Shared.IBlipDataShape, IEquatable<RequiredCapability>, Service.Shared.IBlipDataKeyShape<RequiredCapability, string>
	{
		public string Capability { get; }
		public long? MinimumVersion { get; }

		public string ShapeKey => Capability;
		internal static string ShapeName => "RequiredCapability";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Capability);
			yield return nameof(MinimumVersion);
		}
		public override bool Equals(object obj) => obj is RequiredCapability item && this.Equals(item);
		public static bool operator ==(RequiredCapability a, RequiredCapability b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(RequiredCapability a, RequiredCapability b) => !(a == b);
		/// <summary>
		/// Strings compare by ordinal value; the nullable versions are equal when both are null or
		/// both hold the same number, so a null version differs from 0.
		/// </summary>
		public bool Equals(RequiredCapability other) =>
			!(other is null) &&
			this.Capability == other.Capability &&
			this.MinimumVersion == other.MinimumVersion;
		public RequiredCapability(string capability, long? minimumVersion)
		{
			this.Capability = capability;
			this.MinimumVersion = minimumVersion;
		}
		/// <summary>
		/// Created once per type and reused; it reads Capability directly rather than going through
		/// ShapeKey.
		/// </summary>
		public static Func<RequiredCapability, string> ShapeKeySelector { get; } = sh => sh.Capability;
	}
	public class AdditionalCapability : Service.Shared.IBlipDataShape, IEquatable<AdditionalCapability>, Service.Shared.IBlipDataKeyShape<AdditionalCapability, string>
	{
		public string Capability { get; }
		public long? Version { get; }

		public string ShapeKey => Capability;
		internal static string ShapeName => "AdditionalCapability";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Capability);
			yield return nameof(Version);
		}
		public override bool Equals(object obj) => obj is AdditionalCapability item && this.Equals(item);
		public static bool operator ==(AdditionalCapability a, AdditionalCapability b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(AdditionalCapability a, AdditionalCapability b) => !(a == b);
		/// <summary>
		/// Same rule as RequiredCapability: Capability and Version must both match, with a null
		/// Version equal only to another null.
		/// </summary>
		public bool Equals(AdditionalCapability other) =>
			!(other is null) &&
			this.Capability == other.Capability &&
			this.Version == other.Version;
		public AdditionalCapability(string capability, long? version)
		{
			this.Capability = capability;
			this.Version = version;
		}
		public static Func<AdditionalCapability, string> ShapeKeySelector { get; } = sh => sh.Capability;
	}
}
