/*
 * Holds a pardon record for one IP string: a pardon time, which may be null, and a description.
 * The IP is the key for both ShapeKeySelector and ShapeKey, EnumerateSubItems yields the three
 * property names in constructor order, and Equals and the operators compare all three values.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	public class PardonInfo : IBlipDataShape, IEquatable<PardonInfo>, IBlipDataKeyShape<PardonInfo, string>, IBlipDataKeyShape<string>, IBlipDataKeyShape
	{
		public static Func<PardonInfo, string> ShapeKeySelector { get; } = sh => sh.IP;
		public string ShapeKey => IP;
		internal static string ShapeName => "PardonInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(IP);
			yield return nameof(PardonTimestamp);
			yield return nameof(Description);
		}

		public override bool Equals(object obj)
		{
			if(obj is PardonInfo shape)
				return Equals(shape);
			return false;
		}
		public static bool operator ==(PardonInfo a, PardonInfo b)
			=> (a is PardonInfo s_a && b is PardonInfo s_b && s_a.Equals(s_b)) || (a is null && b is null);
		public static bool operator !=(PardonInfo a, PardonInfo b)
			=> !(a == b);

		public bool Equals(PardonInfo other)
		{
			// IP and Description compare ordinally and case-sensitively, and two null descriptions
			// count as equal.
			return this.IP == other.IP &&
				this.PardonTimestamp == other.PardonTimestamp &&
				this.Description == other.Description;
		}

		public PardonInfo(string iP, DateTime? pardonTimestamp, string description)
		{
			this.IP = iP;
			this.PardonTimestamp = pardonTimestamp;
			this.Description = description;
		}
		public string IP { get; }
		public DateTime? PardonTimestamp { get; }
		public string Description { get; }
	}
}
