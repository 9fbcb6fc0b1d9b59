/*
 * Declares report and log-level enums and the capability name and version constants.
 */
using System.Xml.Serialization;
using Obvilin.Core.Common;
using MessagePack;
using System.Net.Sockets;

namespace Obvilin.Service.Shared
{
	public enum BlipReportType
	{
		DailyReport,
		WeeklyReport
	}

	public static class CapabilitiesConstants
	{
		/// <summary>
		/// nameof yields the member's own name, so BlockConditions is the string "BlockConditions";
		/// each capability here pairs such a name with version 1.
		/// </summary>
		public const string BlockConditions = nameof(BlockConditions);
		public const long BlockConditionsVersion = 1;

		public const string Rules = nameof(Rules);
		public const long RulesVersion = 1;

		public const string SMTPSettings = nameof(SMTPSettings);
		public const long SMTPSettingsVersion = 1;

		public const string IPActivity = nameof(IPActivity);
		public const long IPActivityVersion = 1;

		public const string AccessReport = nameof(AccessReport);
		public const long AccessReportVersion = 1;

		public const string IPList = nameof(IPList);
		public const long IPListVersion = 1;
	}

	public enum BlipLogLevel : byte
	{
		/// <summary>
		/// Uses the same member order as Microsoft.Extensions.Logging LogLevel, from Trace 0 to
		/// None 6.
		/// </summary>
		Trace, Debug, Information, Warning, Error, Critical, None
	}
}
