/*
 * Request body to disable a client. Unlike the access-client requests, it carries a nested license
 * check object next to the product and version strings.
 */
using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusClientDisableJson_v1
	{
		public RemoteStatusClientDisableJson_v1() { }

		/// <summary>
		/// Nested license data serialized as a JSON object. Its contents are defined by
		/// LicenseCheckLicenseJson_v2.
		/// </summary>
		private LicenseCheckLicenseJson_v2 _LicenseCheck;
		[JsonProperty]
		public LicenseCheckLicenseJson_v2 LicenseCheck
		{
			get { return this._LicenseCheck; }
			set { this._LicenseCheck = value; }
		}

		private string _ClientProduct;
		[JsonProperty]
		public string ClientProduct
		{
			get { return this._ClientProduct; }
			set { this._ClientProduct = value; }
		}

		private string _ClientVersion;
		[JsonProperty]
		public string ClientVersion
		{
			get { return this._ClientVersion; }
			set { this._ClientVersion = value; }
		}
	}
}
