namespace Obvilin.Client.Wpf.Resources
{
    /// <summary>
    /// The client's texts; no translation ships, so each text is its own key. TimestampFormatString is a date format.
    /// </summary>
    internal static class CommonStrings
    {
        public const string ClientAboutWindowTitle = "ClientAboutWindowTitle";
        public const string Version = "Version";
        public const string AndManyMore = "AndManyMore";
        public const string JoinUs = "JoinUs";
        public const string Copyright = "Copyright";
        public const string AllRightsReserved = "AllRightsReserved";
        public const string LastModified = "LastModified";
        public const string TimestampFormatString = "yyyy-MM-dd HH:mm";
    }
}
