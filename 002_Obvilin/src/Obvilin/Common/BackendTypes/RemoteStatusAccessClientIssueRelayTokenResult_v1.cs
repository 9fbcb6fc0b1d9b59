/*
 * Response to the relay-token request. It holds a status, the account and access-client Guids, and
 * the issued token as a string.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientIssueRelayTokenResult_v1
	{
		public RemoteStatusAccessClientIssueRelayTokenResult_v1() { }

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
		/// Plain string token. It is null when the JSON lacks a RelayToken member.
		/// </summary>
		private string _RelayToken;
		[JsonProperty]
		public string RelayToken
		{
			get { return this._RelayToken; }
			set { this._RelayToken = value; }
		}
	}
}
