namespace Obvilin.Localization
{
    /// <summary>
    /// Names of view-model properties, as change notifications give them.
    /// </summary>
    internal static class Strings
    {
        public const string Enabled = "Enabled";
    }
}
