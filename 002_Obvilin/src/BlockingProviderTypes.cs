/*
 * Lists the three blocking provider types treated as supported.
 */
using System;
using Obvilin.Client;

static class BlockingProviderTypes
{
	public static readonly Type[] SupportedBlockingProviders = new Type[] {
		typeof(WindowsFirewallBlockingProvider),
		typeof(IPSecBlockingProvider),
		typeof(DryRunBlockingProvider),
	};
}
