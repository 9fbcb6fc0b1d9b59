/*
 * Declares ticket scope, tie-breaker and permission enums; permissions run None 0, ReadOnly 1,
 * Admin 2, Superuser 3.
 */
using MessagePack;
using Newtonsoft.Json;

namespace Obvilin.RelayCommunicationCommon
{
	public enum AuthenticationTicketScope
	{
		Service,
		Tag,
		LicenseGroup
	}

	public enum AuthenticationTicketPermissionTieBreakerMode
	{
		LeastPermission,
		MostPermission
	}

	public enum AuthenticationTicketUserPermission
	{
		None, ReadOnly, Admin, Superuser
	}
}
