/*
 * Names the directory server address for each network environment: production uses a fixed URL,
 * and debug takes its address from a shared constant.
 */
using System;
using System.Net.Http;

namespace Obvilin.Console.Common
{
	class BlipObvilinNetworkEnvironment
	{
		public static BlipObvilinNetworkEnvironment Production { get; } = new BlipObvilinNetworkEnvironment("https://d.v4.directory.example");

		public static BlipObvilinNetworkEnvironment Debug { get; } = new BlipObvilinNetworkEnvironment(Service.Shared.ConstantsNetworkEnvironment.DirectoryServer_DebugValue);

		public BlipObvilinNetworkEnvironment(string directoryServer)
		{
			DirectoryServer = directoryServer;
		}

		public string DirectoryServer { get; }
	}
}
