using System;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of one trusted address range (WhitelistIPAddressRangeMap).
	/// </summary>
	public class WhitelistIPAddressRange
	{
		Guid _WhitelistIPAddressRangeID;
		string _StartIPAddress;
		string _EndIPAddress;
		string _Description;

		public Guid WhitelistIPAddressRangeID
		{
			get { return _WhitelistIPAddressRangeID; }
			set { _WhitelistIPAddressRangeID = value; }
		}

		public string StartIPAddress
		{
			get { return _StartIPAddress; }
			set { _StartIPAddress = value; }
		}

		public string EndIPAddress
		{
			get { return _EndIPAddress; }
			set { _EndIPAddress = value; }
		}

		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}
	}
}
