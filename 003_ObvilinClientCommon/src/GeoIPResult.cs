namespace Obvilin.ClientCommon
{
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

        public string IPAddress { get; private set; }
        public string CountryCode { get; private set; }
        public string CountryName { get; private set; }
    }
}
