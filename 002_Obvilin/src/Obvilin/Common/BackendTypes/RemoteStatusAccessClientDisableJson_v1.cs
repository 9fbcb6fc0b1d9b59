/*
 * Request body with only client product and version strings. Unlike the DisableClient request, it
 * names no computer.
 */
using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientDisableJson_v1
	{
		public RemoteStatusAccessClientDisableJson_v1() { }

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
