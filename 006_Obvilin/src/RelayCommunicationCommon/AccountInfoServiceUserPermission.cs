/*
 * Service user permissions valued 0 to 2: None, ReadOnly, Admin.
 */
namespace Obvilin.RelayCommunicationCommon
{
	public enum AccountInfoServiceUserPermission
	{
		None,
		ReadOnly,
		Admin
	}
}
