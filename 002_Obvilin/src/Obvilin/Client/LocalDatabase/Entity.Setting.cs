using System;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of the Settings table: one typed value per key (SettingMap).
	/// </summary>
	public class Setting
	{
		Guid _SettingID;
		string _Key;
		string _Value;
		string _Type;

		public Guid SettingID
		{
			get { return _SettingID; }
			set { _SettingID = value; }
		}

		public string Key
		{
			get { return _Key; }
			set { _Key = value; }
		}

		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

		public string Type
		{
			get { return _Type; }
			set { _Type = value; }
		}
	}
}
