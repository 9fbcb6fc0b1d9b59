/*
 * Certificate payload with a public key string and a thumbprint string, serialized by
 * Newtonsoft.Json under those names.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusCertificateJson_v1
	{
		public RemoteStatusCertificateJson_v1() { }

		private string _CertificatePublicKey;
		[JsonProperty]
		public string CertificatePublicKey
		{
			get { return this._CertificatePublicKey; }
			set { this._CertificatePublicKey = value; }
		}

		/// <summary>
		/// Named Thumbprint rather than CertificateThumbprint, so its JSON member name differs from
		/// the matching field in the other types.
		/// </summary>
		private string _Thumbprint;
		[JsonProperty]
		public string Thumbprint
		{
			get { return this._Thumbprint; }
			set { this._Thumbprint = value; }
		}
	}
}
