/*
 * Supplies RSA public keys, a key id and certificates. Keys come first from a signer context
 * attached through SetSigner, otherwise from the first certificate of the secondary list, which
 * GetCertificateChain returns. The key id is parsed from an extension of that certificate and
 * cached after the first successful parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

internal sealed class CertificateKeyProvider : IDeviceModel
{
	private Guid? _keyId;
	private readonly X509Certificate2 _primaryCertificate;
	private readonly IReadOnlyList<X509Certificate2> _secondaryCertificates;

	public CertificateKeyProvider(X509Certificate2 primaryCertificate, IReadOnlyList<X509Certificate2> secondaryCertificates)
	{
		this._primaryCertificate = primaryCertificate;
		this._secondaryCertificates = secondaryCertificates;
	}

	public RSA? FindRsaKey(byte[]? publicKeyBytes)
	{
		var signer = this.Signer;

		if (signer != null)
		{
			// With a signer and requested bytes, the signer's answer is final, even null, and the
			// certificate fallback is not tried.
			if (publicKeyBytes != null)
				return signer.FindKey(publicKeyBytes);

			var publicKey = signer.GetKeys().FirstOrDefault();
			if (publicKey != null)
				return publicKey;
		}

		// Fallback: encode the first secondary certificate's RSA key. With no requested bytes it
		// is returned as is, otherwise only on an exact byte match; indexing [0] requires a
		// non-empty list.
		var keyBytes = KeyEncoding.ToBytes(this.GetCertificateChain()[0].GetRSAPublicKey());
		if (publicKeyBytes == null || keyBytes.SequenceEqual(publicKeyBytes))
			return RsaKeys.FromBytes(keyBytes);

		return null;
	}

	public Guid? GetKeyId() => this.ReadKeyId();

	public Guid? ReadKeyId()
	{
		// Only a parsed Guid is cached; a missing or unparsable extension returns null and is read
		// again on the next call.
		if (this._keyId != null)
			return this._keyId;

		var extension = this.GetCertificateChain()[0].Extensions["1.3.6.1.4.1.1466.115.121.1.36"];
		if (Guid.TryParse(extension == null ? null : CertificateExtensions.ReadExtensionText(extension), out var output))
			return (this._keyId = output);

		return default;
	}

	public X509Certificate2 GetCertificate()
	{
		return this._primaryCertificate;
	}

	public IReadOnlyList<X509Certificate2> GetCertificateChain()
	{
		return this._secondaryCertificates;
	}

	/// <summary>
	/// Unlike FindRsaKey, FirstOrDefault is used, so an empty secondary list yields null instead of
	/// throwing.
	/// </summary>
	public (byte[], RSA)? GetFingerprintAndKey()
	{
		var signer = this.Signer;
		if (signer != null)
		{
			var user = signer.GetKeys().FirstOrDefault();
			if (user != null)
			{
				return (Crypto.ToBytes(user), user);
			}
		}

		var primary = this.GetCertificateChain().FirstOrDefault();
		if (primary != null)
		{
			var @new = primary.GetRSAPublicKey();
			return (Crypto.ToBytes(@new), @new);
		}

		return null;
	}

	public void SetSigner(KeyRing.PublicKeyContext signer)
	{
		this.Signer = signer;
	}

	public KeyRing.PublicKeyContext? Signer { get; private set; }
}
