/*
 * Holds the blocking provider types in one shared array, in a fixed order.
 */
using System;

namespace Obvilin.Client
{
    internal static class BlockingProviders
    {
        public static readonly Type[] BlockingProviderTypes = new Type[] { typeof(WindowsFirewallBlockingProvider), typeof(IPSecBlockingProvider), typeof(DryRunBlockingProvider) };
    }
}
