/*
 * Pairs a capability string with a nullable minimum version, exposes the string as the instance
 * key, and compares instances by both values.
 */
namespace Obvilin.BlipData.Common
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	public class RequiredCapability : ShapeBase, IEquatable<RequiredCapability>, IShapeKeyed2<RequiredCapability, string>, IShapeKeyed<string>, IShape
    {
		public RequiredCapability(string capability, long? minimumVersion)
		{
			Capability = capability;
			MinimumVersion = minimumVersion;
		}
		
		/// <summary>
		/// Static form of ShapeKey: given an instance it returns the same Capability value, usable
		/// without an interface cast.
		/// </summary>
		public static Func<RequiredCapability, string> ShapeKeySelector { get; } = sh => sh.Capability;

		public string Capability { get; }

		public long? MinimumVersion { get; }

		public string ShapeKey { get { return this.Capability; } }
		internal static string ShapeName
		{
			get { return "RequiredCapability"; }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return "Capability";

			yield return "MinimumVersion";
		}

		public override bool Equals(object obj)
        {
			var o = obj as RequiredCapability;

			if (o == null)
				return false;

			return Equals(o);
        }

		public static bool operator ==(RequiredCapability a, RequiredCapability b)
		{
			// Casts to object avoid recursing into this operator; null equals only null.
			if ((object)a == null && (object)b == null)
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(RequiredCapability a, RequiredCapability b)
		{
			return !(a == b);
		}

		public bool Equals(RequiredCapability other)
		{
			// Key and equality differ: instances sharing Capability "x" with MinimumVersion 3 and
			// null have equal ShapeKey values but are not equal.
			return this.Capability == other.Capability
				&& this.MinimumVersion == other.MinimumVersion;
		}
	}
}
