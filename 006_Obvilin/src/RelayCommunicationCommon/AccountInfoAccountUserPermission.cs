/*
 * Account user permission levels; None is 0 and is therefore the default.
 */
namespace Obvilin.RelayCommunicationCommon
{
	public enum AccountInfoAccountUserPermission
	{
		None,
		Superuser
	}
}
