/*
 * A plain data record that pairs one IP address string with a country code, a country name and a
 * timestamp. All five properties are bare get/set wrappers with no parsing or checks, and a new
 * instance starts with Guid.Empty, null strings and DateTime.MinValue.
 */
using System;

namespace Obvilin.Client.LocalDatabase
{
    public class KnownGeoIP
    {
        private Guid knownGeoIPID;
        private string ipAddress;
        private string countryCode;
        private string countryName;
        private DateTime timestamp;


        public KnownGeoIP()
        {
        }

        public Guid KnownGeoIPID { get { return knownGeoIPID; } set { knownGeoIPID = value; } }
        public string IPAddress { get { return ipAddress; } set { ipAddress = value; } }
        public string CountryCode { get { return countryCode; } set { countryCode = value; } }
        public string CountryName { get { return countryName; } set { countryName = value; } }
        public DateTime Timestamp { get { return timestamp; } set { timestamp = value; } }


    }
}
