namespace Obvilin.Protocol
{
    /// <summary>
    /// The texts that select a special blocking mode.
    /// </summary>
    internal static class SettingKeys
    {
        public const string ClearBlockingProvider = "ClearBlockingProvider";
        public const string LogBlockingProviderBlocks = "LogBlockingProviderBlocks";
    }
}
