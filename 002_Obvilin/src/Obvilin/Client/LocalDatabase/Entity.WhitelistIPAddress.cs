using System;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of one trusted address (WhitelistIPAddressMap).
	/// </summary>
	public class WhitelistIPAddress
	{
		Guid _WhitelistIPAddressID;
		string _IPAddress;
		string _Description;

		public Guid WhitelistIPAddressID
		{
			get { return _WhitelistIPAddressID; }
			set { _WhitelistIPAddressID = value; }
		}

		public string IPAddress
		{
			get { return _IPAddress; }
			set { _IPAddress = value; }
		}

		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}
	}
}
