namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Shared string constants that name the global blacklist, local blacklist and dry-run blocking
    /// providers, so callers compare against one definition.
    /// </summary>
    internal static class ProviderNameConstants
    {
        public const string GlobalBlacklistProviderName = "GlobalBlacklist";
        public const string LocalBlacklistProviderName = "LocalBlacklist";
        public const string DryRunBlockingProviderName = "com.obvilin.DryRun";
    }
}
