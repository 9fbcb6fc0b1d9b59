/*
 * Holds an external IP address string and a country code, both set only by the constructor and
 * read-only afterwards; neither is validated, so null or empty strings are kept as given.
 */
namespace Obvilin.ClientCommon.Core
{
    public class SuspectedLocation
    {
        public SuspectedLocation(string externalIPAddress, string countryCode)
        {
            _externalIPAddress = externalIPAddress;
            _countryCode = countryCode;
        }

        public string ExternalIPAddress
        {
            get
            {
                return _externalIPAddress;
            }
        }

        public string CountryCode
        {
            get
            {
                return _countryCode;
            }
        }

        private string _externalIPAddress;
        private string _countryCode;
    }
}
