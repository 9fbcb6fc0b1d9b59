/*
 * Response to the plain disable request. It holds a status and the remote-status account, account
 * and access-client Guids, with no computer ID.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientDisableResult_v1
	{
		public RemoteStatusAccessClientDisableResult_v1() { }

		/// <summary>
		/// Outcome of the call. It is serialized like the Guid fields through JsonProperty.
		/// </summary>
		private PlainStatus _ResultStatus;
		[JsonProperty]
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

		private Guid _AccountID;
		[JsonProperty]
		public Guid AccountID
		{
			get { return this._AccountID; }
			set { this._AccountID = value; }
		}

		private Guid _RemoteStatusAccessClientID;
		[JsonProperty]
		public Guid RemoteStatusAccessClientID
		{
			get { return this._RemoteStatusAccessClientID; }
			set { this._RemoteStatusAccessClientID = value; }
		}
	}
}
