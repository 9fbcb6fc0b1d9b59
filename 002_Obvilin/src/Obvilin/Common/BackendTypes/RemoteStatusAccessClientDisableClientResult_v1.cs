/*
 * Response to the request that names one computer to disable. It carries a status plus four Guid
 * identifiers: the remote-status account, the account, the access client and the computer. Each is
 * a plain get/set property serialized under its own name by Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientDisableClientResult_v1
	{
		public RemoteStatusAccessClientDisableClientResult_v1() { }

		/// <summary>
		/// Outcome of the call. PlainStatus is also the type used by the other result classes here.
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

		/// <summary>
		/// Same name and type as the computer ID field in
		/// RemoteStatusAccessClientDisableClientJson_v1.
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
