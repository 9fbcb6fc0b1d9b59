/*
 * Serializable, mutable record of how many successes and failures were counted for one country
 * code. GeoIPInstrumentationDataSet holds a list of these and writes them to and reads them from
 * its settings string.
 */
using System;

namespace Obvilin.ClientCommon.Core
{
    [Serializable]
    public class GeoIPInstrumentationDataPoint
    {
        private String _countryCode;
        private int _successCount;
        private int _failureCount;

        /// <summary>
        /// Counts are not checked, so negative values are kept as given.
        /// </summary>
        public GeoIPInstrumentationDataPoint(String countryCode, int successCount, int failureCount)
        {
            FailureCount = failureCount;
            SuccessCount = successCount;
            CountryCode = countryCode;
        }

        public String CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        public int SuccessCount
        {
            get { return _successCount; }
            set { _successCount = value; }
        }

        public int FailureCount
        {
            get { return _failureCount; }
            set { _failureCount = value; }
        }
    }
}
