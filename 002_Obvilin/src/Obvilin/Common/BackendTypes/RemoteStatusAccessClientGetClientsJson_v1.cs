/*
 * Request body for listing clients. It holds only the client product and version strings, like the
 * other access-client requests without a computer ID.
 */
using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientGetClientsJson_v1
	{
		public RemoteStatusAccessClientGetClientsJson_v1() { }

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
