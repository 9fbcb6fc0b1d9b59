/*
 * Builds a self-signed RSA certificate for a wildcard form of a host name and packages it as a
 * password-protected PKCS#12 blob. CreateCertificate generates a 2048-bit key pair, signs the
 * certificate with SHA-512, and hands certificate, key and random source to GeneratedCertificate.
 * Its constructor immediately builds the PKCS#12 bytes, loads them into an X509Certificate2, and
 * caches the thumbprint and the public key as hex. The getters return those cached values, and
 * SaveToFiles writes the blob and its password side by side.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

internal sealed class SelfSignedCertificateFactory {
	internal sealed class GeneratedCertificate {
		private X509Certificate certificate;
		private readonly string hostName;
		private AsymmetricCipherKeyPair keyPair;
		private readonly SecureRandom random;
		private char[] password;
		private byte[] pfxBytes;
		private string publicKeyHash;
		private string certificateThumbprint;
		private X509Certificate2 x509Certificate;

		public GeneratedCertificate(X509Certificate certificate, string hostname, AsymmetricCipherKeyPair keyPair, SecureRandom secureRandom) {
			this.certificate = certificate;
			hostName = hostname;
			this.keyPair = keyPair;
			random = secureRandom;

			password = Guid.NewGuid().ToString().ToCharArray();

			BuildPfx();
		}

		public X509Certificate2 GetX509Certificate() {
			return x509Certificate;
		}

		public byte[] GetPfxBytes() {
			return pfxBytes;
		}

		public string GetPublicKeyHash() {
			return publicKeyHash;
		}

		public string GetThumbprint() {
			return certificateThumbprint;
		}

		private void BuildPfx() {
			var p = new Pkcs12Store();

			var certificateEntry = new X509CertificateEntry(certificate);
			// The wildcard host name is the alias for both the certificate entry and the key
			// entry, tying the private key to its one-certificate chain.
			p.SetCertificateEntry(hostName, certificateEntry);

			p.SetKeyEntry(hostName, new AsymmetricKeyEntry(keyPair.Private), new[] { certificateEntry });

			var stream = new MemoryStream();
			p.Save(stream, password, random);

			pfxBytes = stream.ToArray();

			var stringSecureString = new SecureString();
			foreach (var character in password) {
				stringSecureString.AppendChar(character);
			}
			stringSecureString.MakeReadOnly();

			// Reloading the saved bytes yields a certificate object that carries the private key;
			// the flags persist the key in the machine key store and keep it exportable.
			var x509Certificate2 = new X509Certificate2(pfxBytes, stringSecureString, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);

			string thumbprint = x509Certificate2.Thumbprint;
			// Format(false) renders the encoded key as hex text; any "0x" is stripped and letters
			// are uppercased, so publicKeyHash holds the key's hex rather than a digest.
			string publicKeyHexa = x509Certificate2.PublicKey.EncodedKeyValue.Format(false).Replace("0x", string.Empty).ToUpperInvariant();

			publicKeyHash = publicKeyHexa;
			certificateThumbprint = thumbprint;
			x509Certificate = x509Certificate2;
		}

		public void SaveToFiles(string path) {
			var p12Path = path + ".p12";
			var keyPath = path + ".key";

			File.WriteAllBytes(p12Path, pfxBytes);
			// Example: path "out\host" produces "out\host.p12" and "out\host.key", the latter
			// holding the generated password as UTF-8 text.
			File.WriteAllText(keyPath, new string(password), Encoding.UTF8);
		}
	}

	public static GeneratedCertificate CreateCertificate(string hostname) {
		var random = new CryptoApiRandomGenerator();
		var secureRandom = new SecureRandom(random);

		var certificateGenerator = new X509V3CertificateGenerator();

		// The serial is drawn from 1 to Int64.MaxValue, so it stays positive and fits in 8 bytes.
		var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), secureRandom);
		certificateGenerator.SetSerialNumber(serialNumber);

		var hostname2 = ToWildcardHostname(hostname);

		const string organizationUnit = "GameScan";
		// Example: host "pc1.corp" gives CN "*.pc1.corp"; issuer and subject are the same name,
		// which makes the certificate self-signed.
		var subject = "OU=" + EscapeDistinguishedNameValue(organizationUnit) + ", CN=" + EscapeDistinguishedNameValue(hostname2);

		var subjectDN = new X509Name(subject);
		certificateGenerator.SetIssuerDN(subjectDN);
		certificateGenerator.SetSubjectDN(subjectDN);

		// Validity starts at today's UTC midnight and runs 25 years.
		var notBefore = DateTime.UtcNow.Date;
		var notAfter = notBefore.AddYears(25);

		certificateGenerator.SetNotBefore(notBefore);
		certificateGenerator.SetNotAfter(notAfter);

		KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(secureRandom, 2048);

		RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
		keyPairGenerator.Init(keyGenerationParameters);

		var asymmetricCipherKeyPair = keyPairGenerator.GenerateKeyPair();
		certificateGenerator.SetPublicKey(asymmetricCipherKeyPair.Public);

		var extendedKeyUsage = new[] {KeyPurposeID.IdKPServerAuth};
		certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage.Id, false, new ExtendedKeyUsage(extendedKeyUsage));
		// Critical key usage plus a CA basic constraint allow signing certificates and CRLs, while
		// the non-critical extended usage names server authentication.
		certificateGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyCertSign | KeyUsage.CrlSign));

		certificateGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));

		var signatureFactory = new Asn1SignatureFactory("SHA512WITHRSA", asymmetricCipherKeyPair.Private, secureRandom);

		var certificate = certificateGenerator.Generate(signatureFactory);

		var result = new GeneratedCertificate(certificate, hostname2, asymmetricCipherKeyPair, secureRandom);
		return result;
	}

	private static string EscapeDistinguishedNameValue(string value) {
		// Prefixes each of , + = < > with a backslash, e.g. "a,b" becomes "a\,b".
		var specialCharacters = @",+=<>";
		var parsedValue = value;
		foreach (var character in specialCharacters) {
			parsedValue = parsedValue.Replace(character.ToString(), @"\" + character);
		}
		return parsedValue;
	}

	private static string ToWildcardHostname(string hostname) {
		return "*." + hostname;
	}
}
