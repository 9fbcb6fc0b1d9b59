/*
 * One access client as listed by the backend. It holds its Guid and the public key and thumbprint
 * of its certificate, each kept as a string.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAvailableAccessClient_v1
	{
		public RemoteStatusAvailableAccessClient_v1() { }

		private Guid _RemoteStatusAccessClientID;
		[JsonProperty]
		public Guid RemoteStatusAccessClientID
		{
			get { return this._RemoteStatusAccessClientID; }
			set { this._RemoteStatusAccessClientID = value; }
		}

		/// <summary>
		/// The key is a string here; any parsing into a key object happens outside this class.
		/// </summary>
		private string _CertificatePublicKey;
		[JsonProperty]
		public string CertificatePublicKey
		{
			get { return this._CertificatePublicKey; }
			set { this._CertificatePublicKey = value; }
		}

		/// <summary>
		/// The JSON name differs from the Thumbprint member in RemoteStatusCertificateJson_v1.
		/// </summary>
		private string _CertificateThumbprint;
		[JsonProperty]
		public string CertificateThumbprint
		{
			get { return this._CertificateThumbprint; }
			set { this._CertificateThumbprint = value; }
		}
	}
}
