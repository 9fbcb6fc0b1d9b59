using System;
using System.Collections.Generic;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Entity Framework row of the SMTPExchangeRule table; its connectors are the SMTPExchangeConnector rows that point at it.
	/// </summary>
	public class SMTPExchangeRule
	{
		Guid _SMTPExchangeRuleID;
		string _RuleName;
		bool _Enabled;
		int _LockoutDurationMinutes;
		int _TriggerDurationMinutes;
		int _TriggerOccurances;
		int _Priority;

		public Guid SMTPExchangeRuleID
		{
			get { return _SMTPExchangeRuleID; }
			set { _SMTPExchangeRuleID = value; }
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

		ICollection<SMTPExchangeConnector> _SMTPExchangeConnectors = new List<SMTPExchangeConnector>();

		public virtual ICollection<SMTPExchangeConnector> SMTPExchangeConnectors
		{
			get { return _SMTPExchangeConnectors; }
			set { _SMTPExchangeConnectors = value; }
		}
	}
}
