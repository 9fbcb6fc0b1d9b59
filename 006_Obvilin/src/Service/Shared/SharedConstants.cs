/*
 * Names for the Windows service and its process.
 */
namespace Obvilin.Service.Shared
{
	internal static class SharedConstants
	{
		public const string WindowsServiceName = "Obvilin4Service";
		public const string WindowsProcessName = "Obvilin.Service";
	}
}
