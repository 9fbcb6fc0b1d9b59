/*
 * Response to an access-client registration. It has the same shape as the GetClients result: a
 * status, three Guids and the array of computers.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientRegisterResult_v1
	{
		public RemoteStatusAccessClientRegisterResult_v1() { }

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
		/// Computers returned with the registration. The array is null if the JSON omits it.
		/// </summary>
		private RemoteStatusAvailableComputer_v1[] _Computers;
		[JsonProperty]
		public RemoteStatusAvailableComputer_v1[] Computers
		{
			get { return this._Computers; }
			set { this._Computers = value; }
		}
	}
}
