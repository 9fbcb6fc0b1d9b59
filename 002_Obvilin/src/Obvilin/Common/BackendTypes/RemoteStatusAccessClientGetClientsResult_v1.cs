/*
 * Response to the clients request. It holds a status, three Guid identifiers and an array of
 * available computers. Newtonsoft.Json fills each property from the JSON member of the same name.
 */
using Newtonsoft.Json;
using System;

namespace Obvilin.Common.BackendTypes
{
	public class RemoteStatusAccessClientGetClientsResult_v1
	{
		public RemoteStatusAccessClientGetClientsResult_v1() { }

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
		/// Each element gives one computer's details. The array stays null if the JSON omits the
		/// member, so readers should check it before iterating.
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
