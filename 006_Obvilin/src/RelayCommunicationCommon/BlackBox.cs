using System;

namespace Obvilin.RelayCommunicationCommon
{
	/// <summary>
	/// Black-box parameters: settings for test and debug runs, read from the environment. The
	/// parameter "backend.urlprefix" is the variable BLACKBOX_BACKEND_URLPREFIX.
	/// </summary>
	public static class BlackBox
	{
		public static string GetBlackBoxEnvironmentParameter(string name)
		{
			return Environment.GetEnvironmentVariable("BLACKBOX_" + name.ToUpperInvariant().Replace('.', '_'));
		}
	}
}
