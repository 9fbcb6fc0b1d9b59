namespace Obvilin.ClientCommon.Core
{
    using System;

    /// <summary>
    /// Block conditions from the global blacklist carry this provider name.
    /// </summary>
    public static class FromGlobalBlacklistObservationProvider
    {
        public const string ProviderName = ProviderNameConstants.GlobalBlacklistProviderName;
    }

    /// <summary>
    /// Block conditions of country rules carry the country meta-detector's type as provider name.
    /// </summary>
    public static class CountryRuleBlockObservationProvider
    {
        public const string ProviderName = DetectorTypes.CountryMetaDetector;
    }

    public static class CountryRuleBlockDetectorFactory
    {
        /// <summary>
        /// The extra field of a country observation that holds its country code.
        /// </summary>
        public const string CountryCodeKey = "countryCode";
    }

    public static class SampleDetectors
    {
        public const string CountryDetectorName = DetectorTypes.CountryMetaDetector;
    }

    public static class BlacklistConstants
    {
        /// <summary>
        /// The end date of bans from blacklists, which do not run out.
        /// </summary>
        public static readonly DateTime BlacklistDistantDate = new DateTime(3000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
