using System;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of the SQLLogonRules table (SQLLogonRuleMap).
	/// </summary>
	public class SQLLogonRule
	{
		Guid _SQLLogonRuleID;
		string _RuleName;
		bool _Enabled;
		string _Accounts;
		int _LockoutDurationMinutes;
		int _TriggerDurationMinutes;
		int _TriggerOccurances;
		int _Priority;

		public Guid SQLLogonRuleID
		{
			get { return _SQLLogonRuleID; }
			set { _SQLLogonRuleID = value; }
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

		public int LockoutDurationMinutes
		{
			get { return _LockoutDurationMinutes; }
			set { _LockoutDurationMinutes = value; }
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
