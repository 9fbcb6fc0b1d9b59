using System;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of the WinlogonRule table (WinlogonRuleMap).
	/// </summary>
	public class WinlogonRule
	{
		Guid _WinlogonRuleID;
		string _RuleName;
		bool _Enabled;
		string _Accounts;
		string _Domains;
		int _LockoutDurationMinutes;
		string _LogonTypes;
		int? _Status2008;
		int? _SubStatus2008;
		int _TriggerDurationMinutes;
		int _TriggerOccurances;
		int _Priority;

		public Guid WinlogonRuleID
		{
			get { return _WinlogonRuleID; }
			set { _WinlogonRuleID = value; }
		}

		public string RuleName
		{
			get { return _RuleName; }
			set { _RuleName = value; }
		}

		public bool Enabled
		{
			get { return _Enabled; }
			set { _Enabled = value; }
		}

		public string Accounts
		{
			get { return _Accounts; }
			set { _Accounts = value; }
		}

		public string Domains
		{
			get { return _Domains; }
			set { _Domains = value; }
		}

		public int LockoutDurationMinutes
		{
			get { return _LockoutDurationMinutes; }
			set { _LockoutDurationMinutes = value; }
		}

		public string LogonTypes
		{
			get { return _LogonTypes; }
			set { _LogonTypes = value; }
		}

		public int? Status2008
		{
			get { return _Status2008; }
			set { _Status2008 = value; }
		}

		public int? SubStatus2008
		{
			get { return _SubStatus2008; }
			set { _SubStatus2008 = value; }
		}

		public int TriggerDurationMinutes
		{
			get { return _TriggerDurationMinutes; }
			set { _TriggerDurationMinutes = value; }
		}

		public int TriggerOccurances
		{
			get { return _TriggerOccurances; }
			set { _TriggerOccurances = value; }
		}

		public int Priority
		{
			get { return _Priority; }
			set { _Priority = value; }
		}
	}
}
