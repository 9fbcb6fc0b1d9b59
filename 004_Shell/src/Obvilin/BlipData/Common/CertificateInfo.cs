/*
 * Holds a certificate's public key bytes and thumbprint, with value equality over both. Key arrays
 * are compared by content rather than by reference. CreateBlankSlate builds an instance with both
 * values null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.BlipData.Common
{
	public class CertificateInfo : BlipDataShapeInstance, IEquatable<CertificateInfo>
	{
		public CertificateInfo(byte[] publicKey, string thumbprint)
		{
			PublicKey = publicKey;
			Thumbprint = thumbprint;
		}

		/// <summary>
		/// The passed array is stored as is, so later changes to it also change equality results.
		/// </summary>
		public byte[] PublicKey { get; }

		public string Thumbprint { get; }

		internal static string ShapeName => StringTable.Lookup(-274347808);

		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return StringTable.Lookup(-274347839);
			yield return StringTable.Lookup(-274347791);
		}

		public override bool Equals(object obj)
		{
			var other = obj as CertificateInfo;
			if (other is null)
				return false;
			return Equals(other);
		}

		public static bool operator ==(CertificateInfo a, CertificateInfo b)
		{
			if (a is null)
				return b is null;
			if (b is null)
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(CertificateInfo a, CertificateInfo b) => !(a == b);

		/// <summary>
		/// The reference check covers the same array and both-null cases. Two non-null arrays are
		/// then compared byte by byte. For example, two separate {1,2} arrays are equal, while null
		/// and an empty array are not.
		/// </summary>
		public bool Equals(CertificateInfo other) => (PublicKey == other.PublicKey || (PublicKey != null && other.PublicKey != null && PublicKey.SequenceEqual(other.PublicKey))) && Thumbprint == other.Thumbprint;

		/// <summary>
		/// Two blank slates are equal to each other, since null keys and null thumbprints match.
		/// </summary>
		public static CertificateInfo CreateBlankSlate() => new CertificateInfo(null, null);
	}
}
