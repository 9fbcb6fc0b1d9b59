/*
 * Request body that names a client product, a client version and one remote-status computer by ID.
 * Newtonsoft.Json maps each public property to a JSON member of the same name through its
 * JsonProperty attribute.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientDisableClientJson_v1
	{
		public RemoteStatusAccessClientDisableClientJson_v1() { }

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

		/// <summary>
		/// A Guid is a value type, so unlike the two string fields above it cannot be null after
		/// deserialization.
		/// </summary>
		private Guid _RemoteStatusComputerID;
		[JsonProperty]
		public Guid RemoteStatusComputerID
		{
			get { return this._RemoteStatusComputerID; }
			set { this._RemoteStatusComputerID = value; }
		}
	}
}
