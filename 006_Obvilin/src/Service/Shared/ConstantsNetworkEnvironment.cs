/*
 * Holds the settings key and production value for the directory server. It computes the debug
 * value once, at type initialization, taking the backend.urlprefix environment parameter when
 * present and a fixed debug address otherwise.
 */
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Service.Shared
{
	internal static class ConstantsNetworkEnvironment
	{
		const string Prefix = "NetworkEnvironment";

		public const string Key_DirectoryServer = Prefix + "DirectoryServer";
		public const string DirectoryServer_ProductionValue = "https://directory.example";

		static string GetDebugDirectoryServer()
		{
			var prefix = BlackBox.GetBlackBoxEnvironmentParameter("backend.urlprefix");
			if (prefix != null)
			{
				return prefix;
			}
			else
			{
				return "https://debug-directory.example";
			}
		}

		public static string DirectoryServer_DebugValue { get; } = GetDebugDirectoryServer();
	}
}
