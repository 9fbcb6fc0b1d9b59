/*
 * Immutable value type recording, for one country code, how many ranges and addresses are counted,
 * exposed through IGeographicalBlacklistStatisticsEntry. The default struct value has a null
 * country code and zero counts.
 */
namespace Obvilin.ClientCommon.Core
{
    struct GeographicalBlacklistStatisticsEntry : IGeographicalBlacklistStatisticsEntry
    {
        private readonly string _countryCode;
        private readonly uint _rangeCount;
        private readonly uint _addressCount;

        public GeographicalBlacklistStatisticsEntry(string countryCode, uint rangeCount, uint addressCount)
        {
            _countryCode = countryCode;
            _rangeCount = rangeCount;
            _addressCount = addressCount;
        }

        public string CountryCode { get { return _countryCode; } }
        public uint RangeCount { get { return _rangeCount; } }
        public uint AddressCount { get { return _addressCount; } }
    }
}
