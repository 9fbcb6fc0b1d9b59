/*
 * Lists the groups that settings are organised under, with each Description attribute carrying the
 * human-readable label for its group.
 */
using System.ComponentModel;

using Obvilin.Client.Repository;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Core
{
	enum SettingsGrouping
	{
		/// <summary>
		/// Members have no explicit values, so each value is its position, from SMTPSettings at 0
		/// to RemoteStatus at 9. Inserting a member shifts every later one.
		/// </summary>
		[Description("Mail settings")]
		SMTPSettings,
		[Description("Messages")]
		Messages,
		[Description("Global Blacklist")]
		GlobalBlacklist,
		[Description("Logging")]
		LogLevel,
		[Description("Reset on success")]
		ResetOnSuccess,
		[Description("Detector settings")]
		DetectorSettings,
		[Description("Blocking provider")]
		BlockingProvider,
		[Description("Coalesce repeated Windows login network successes")]
		CoalesceWinlogonNetworkSuccess,
		[Description("Traffic-based Remote Desktop/Terminal Services IP detection")]
		TrafficBasedRDPDetection,
		[Description("Remote Status participation")]
		RemoteStatus
	}
}
