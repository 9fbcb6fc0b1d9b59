namespace Obvilin.ClientCommon.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// How many addresses and ranges a processed GeoIP database holds for one country.
    /// </summary>
    public class ProcessedGeoIPDatabaseCountryFacts
    {
        public ProcessedGeoIPDatabaseCountryFacts(uint ipCount, uint rangeCount, string countryCode)
        {
            IPCount = ipCount;
            RangeCount = rangeCount;
            CountryCode = countryCode;
        }

        public uint IPCount { get; private set; }
        public uint RangeCount { get; private set; }
        public string CountryCode { get; private set; }
    }

    /// <summary>
    /// The IPv4 ranges of one country in a processed GeoIP database.
    /// </summary>
    public class CountryCollector
    {
        private readonly List<IPCompactRangeV4> _ranges = new List<IPCompactRangeV4>();

        public void Add(uint startAddress, uint addressCount)
        {
            _ranges.Add(IPCompactRangeV4.FromStartAndEndAddresses(startAddress, startAddress + addressCount - 1));
        }

        public bool Contains(IPAddress address)
        {
            var value = IPMath.ToUInt32(address);
            return _ranges.Any(r => value >= r.StartAddress && value - r.StartAddress < r.AddressCount);
        }
    }

    /// <summary>
    /// One IPv4 range of a country, as written into a processed GeoIP database.
    /// </summary>
    public struct IPCountryAndCompactRangeV4
    {
        public IPCountryAndCompactRangeV4(string countryCode, IPCompactRangeV4 range)
        {
            _countryCode = countryCode;
            _range = range;
        }

        private readonly string _countryCode;
        private readonly IPCompactRangeV4 _range;

        public string CountryCode { get { return _countryCode; } }
        public IPCompactRangeV4 IPCompactRangeV4 { get { return _range; } }
    }
}
