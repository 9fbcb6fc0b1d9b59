namespace Obvilin.Protocol
{
    /// <summary>
    /// Texts shared by the access-log views and their queries.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Shown, and queried, for log entries that carry no account name.
        /// </summary>
        public const string DETECTORS_ACCOUNT_NOTGIVEN = "(no account given)";
    }
}
