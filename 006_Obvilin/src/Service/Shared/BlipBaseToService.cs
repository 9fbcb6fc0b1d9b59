/*
 * Enums for what an access report includes, the operational commands sent to a service, and IP
 * list types.
 */
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Service.Shared
{
	public enum BlipAccessReportInclude
	{
		SuccessFailure,
		Success,
		Failure
	}

	public enum BlipOperationalCommand
	{
		Stop,
		Restart,
		TriggerMetrics,
		Upgrade,
		TriggerLicenseCheck
	}

	public enum BlipIPListType
	{
		Safelist,
		Blocklist,
		GeoIPOverrideList
	}
}
