using System;
using System.Collections;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Contains identification information about a device.
	/// </summary>
	public class CertificateInfo : ShapeBase, IEquatable<CertificateInfo>
	{

		#region Constructors

		/// <summary>
		/// Creates a new instance of CertificateInfo.
		/// </summary>
		/// <param name="publicKey">The public key.</param>
		/// <param name="thumbprint">The device's certificate's SHA1 thumbprint.</param>
		public CertificateInfo(byte[] publicKey, string thumbprint)
		{
			this.PublicKey = publicKey;
			this.Thumbprint = thumbprint;
		}

		#endregion

		/// <summary>
		/// Gets the device's public key.
		/// </summary>
		public byte[] PublicKey { get; }

		/// <summary>
		/// Gets the device's certificate's SHA1 thumbprint.
		/// </summary>
		public string Thumbprint { get; }

		internal static string ShapeName
		{
			get { return nameof(CertificateInfo); }
		}

		internal static IEnumerable<string> EnumerateSubItems()
		{
			// Not keyed: this shape exposes no ShapeKey or selector.
			yield return nameof(CertificateInfo.PublicKey);
			yield return nameof(CertificateInfo.Thumbprint);
		}

		public override bool Equals(object obj)
		{
			var item = obj as CertificateInfo;

			if (item == null)
			{
				return false;
			}

			return this.Equals(item);
		}

		public static bool operator ==(CertificateInfo a, CertificateInfo b)
		{
			if (((object)a) != null && ((object)b) != null)
			{
				// The object casts avoid recursion into this operator. Two nulls are equal.
				return a.Equals(b);
			}

			return ((object)a == null) && ((object)b == null);
		}

		public static bool operator !=(CertificateInfo a, CertificateInfo b)
		{
			return !(a == b);
		}

		public bool Equals(CertificateInfo other)
		{
			// Compares element by element, so separate arrays holding the same bytes match, where
			// != would compare references. Two null keys are equal.
			if (!StructuralComparisons.StructuralEqualityComparer.Equals(this.PublicKey, other.PublicKey))
			{
				return false;
			}

			if (this.Thumbprint != other.Thumbprint)
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// A blank slate CertificateInfo object.
		/// </summary>
		public static CertificateInfo CreateBlankSlate()
		{
			// Both fields are null. Two blank slates compare equal, since null arrays and null
			// strings each match.
			return new CertificateInfo(null, null);
		}
	}
}
