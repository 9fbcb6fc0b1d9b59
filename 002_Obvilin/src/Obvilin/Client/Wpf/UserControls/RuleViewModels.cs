using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// One SQL Server logon rule as the rules page lists and edits it; durations as time spans
	/// (stored as whole minutes).
	/// </summary>
	public class SQLLoginRuleViewModel : SQLLoginFailRow
	{
		public Guid ID { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public int Priority { get; set; }
		public string Accounts { get; set; }
		public int TriggingCount { get; set; }
		public TimeSpan TriggerTimeSpan { get; set; }
		public TimeSpan LockoutTimeSpan { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The "new rule" entry at the end of the SQL Server logon rule list; one shared instance.
	/// </summary>
	public class SQLNewEntryRow : SQLLoginFailRow
	{
		private static readonly SQLNewEntryRow _instance = new SQLNewEntryRow();

		public static SQLNewEntryRow Instance
		{
			get { return _instance; }
		}
	}

	/// <summary>
	/// One Exchange SMTP rule as the rules page lists and edits it, with the connectors it watches.
	/// </summary>
	public class SMTPRuleViewModel : SMTPFailRow
	{
		public SMTPRuleViewModel()
		{
			SMTPConnectors = new SMTPConnectorViewModel[0];
		}

		public SMTPRuleViewModel(SMTPExchangeRule rule)
		{
			ID = rule.SMTPExchangeRuleID;
			Name = rule.RuleName;
			Enabled = rule.Enabled;
			Priority = rule.Priority;
			TriggingCount = rule.TriggerOccurances;
			TriggerTimeSpan = TimeSpan.FromMinutes(rule.TriggerDurationMinutes);
			LockoutTimeSpan = TimeSpan.FromMinutes(rule.LockoutDurationMinutes);
			SMTPConnectors = rule.SMTPExchangeConnectors == null ? new SMTPConnectorViewModel[0]
				: rule.SMTPExchangeConnectors.Select(c => new SMTPConnectorViewModel { ID = c.SMTPExchangeConnectorID, Name = c.ConnectorName }).ToArray();
		}

		public Guid ID { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public int Priority { get; set; }
		public int TriggingCount { get; set; }
		public TimeSpan TriggerTimeSpan { get; set; }
		public TimeSpan LockoutTimeSpan { get; set; }
		public SMTPConnectorViewModel[] SMTPConnectors { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public class SMTPConnectorViewModel
	{
		public Guid ID { get; set; }
		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
