namespace Obvilin.ClientCommon
{
    using System;
    using Obvilin.ClientCommon.Core;
    using Obvilin.ClientData;

    internal static class GeoIPConstants
    {
        /// <summary>
        /// How long a looked-up country is trusted before it is asked for again.
        /// </summary>
        public static readonly TimeSpan _tooOldDuration = TimeSpan.FromDays(1);
    }

    /// <summary>
    /// The country of one address as a lookup answered it; an unknown result has no code or name.
    /// </summary>
    public class GeoIPResult
    {
        public GeoIPResult(string ipAddress)
            : this(ipAddress, null, null)
        {
        }

        public GeoIPResult(string ipAddress, string countryCode, string countryName)
        {
            IPAddress = ipAddress;
            CountryCode = countryCode;
            CountryName = countryName;
        }

        /// <summary>
        /// A private or reserved address: its "country" is the Internal or Reserved code.
        /// </summary>
        public static GeoIPResult GetInternalOrReservedAddress(string ipAddress)
        {
            var address = IPInterning.TryParse(ipAddress);
            var code = address != null && SpecialIPAddresses.InternalIPBag.Contains(address) ? SharedConversions.CountryCodeInternal : SharedConversions.CountryCodeReserved;
            return new GeoIPResult(ipAddress, code, code);
        }

        private readonly DateTime _createdUTC = DateTime.UtcNow;

        /// <summary>
        /// Older than GeoIPConstants._tooOldDuration.
        /// </summary>
        public bool IsOutOfDate
        {
            get { return DateTime.UtcNow - _createdUTC > GeoIPConstants._tooOldDuration; }
        }

        public string IPAddress { get; private set; }
        public string CountryCode { get; private set; }
        public string CountryName { get; private set; }
    }
}
