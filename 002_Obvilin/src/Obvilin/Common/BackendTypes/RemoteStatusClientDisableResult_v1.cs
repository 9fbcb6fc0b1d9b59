/*
 * Response to the client disable request. It holds a status and the remote-status account and
 * computer Guids.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusClientDisableResult_v1
	{
		public RemoteStatusClientDisableResult_v1() { }

		private PlainStatus _ResultStatus;
		/// <summary>
		/// This property lacks JsonProperty, but under Newtonsoft's default opt-out member
		/// serialization a public read-write property is still serialized.
		/// </summary>
		public PlainStatus ResultStatus
		{
			get { return this._ResultStatus; }
			set { this._ResultStatus = value; }
		}

		private Guid _RemoteStatusAccountID;
		[JsonProperty]
		public Guid RemoteStatusAccountID
		{
			get { return this._RemoteStatusAccountID; }
			set { this._RemoteStatusAccountID = value; }
		}

		private Guid _RemoteStatusComputerID;
		[JsonProperty]
		public Guid RemoteStatusComputerID
		{
			get { return this._RemoteStatusComputerID; }
			set { this._RemoteStatusComputerID = value; }
		}
	}
}
