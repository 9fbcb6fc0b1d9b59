namespace Obvilin.Shared
{
    /// <summary>
    /// Names and web addresses the about window shows; the legacy address is for Windows Server 2003 mode.
    /// </summary>
    internal static class Branding
    {
        public const string ProductName = "Obvilin";
        public const string CompanyName = "Obvilin";
        public const string PublisherUrl = "https://www.vendor.example/";
        public const string PublisherUrlLegacy = "http://www.vendor.example/";
    }
}
