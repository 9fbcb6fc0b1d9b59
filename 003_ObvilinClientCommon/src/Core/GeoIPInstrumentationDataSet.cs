/*
 * Holds a time window and per-country success and failure counts, and converts them to and from a
 * single versioned settings string. ToSettingsFormat joins the version tag, the two DateTime tick
 * values and the data points with '#', ':' and '|'. FromSettingsFormat splits on the same
 * separators in reverse and returns null for an unknown version or a malformed field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obvilin.ClientCommon.Core
{
    [Serializable]
    public class GeoIPInstrumentationDataSet
    {
        /// <summary>
        /// Written as the first '#'-separated field and checked first when parsing, so any other
        /// prefix makes FromSettingsFormat return null.
        /// </summary>
        private const string versionTag = "v1";

        private DateTime _earliestDataDateTime;
        private DateTime _latestDataDateTime;
        private List<GeoIPInstrumentationDataPoint> _dataPoints;

        public GeoIPInstrumentationDataSet(DateTime earliestDataDateTime, DateTime latestDataDateTime, List<GeoIPInstrumentationDataPoint> dataPoints)
        {
            _earliestDataDateTime = earliestDataDateTime;
            _latestDataDateTime = latestDataDateTime;
            _dataPoints = dataPoints;
        }

        public DateTime EarliestDataDateTime
        {
            get { return _earliestDataDateTime; }
            set { _earliestDataDateTime = value; }
        }

        public DateTime LatestDataDateTime
        {
            get { return _latestDataDateTime; }
            set { _latestDataDateTime = value; }
        }

        public List<GeoIPInstrumentationDataPoint> DataPoints
        {
            get { return _dataPoints; }
            set { _dataPoints = value; }
        }

        /// <summary>
        /// Example: earliest ticks 100, latest ticks 200 and points US 3/1 and DE 0/2 give
        /// "v1#100:200#US:3:1|DE:0:2". With no data points the last field is empty.
        /// </summary>
        public string ToSettingsFormat()
        {
            // Ticks and counts are written with default decimal formatting, and FromSettingsFormat
            // parses them as decimal, so a round trip returns the same numbers.
            return String.Format("{0}#{1}:{2}#{3}",
                 versionTag,
                _earliestDataDateTime.Ticks,
                _latestDataDateTime.Ticks,
                String.Join("|", _dataPoints.Select(x => String.Format("{0}:{1}:{2}", x.CountryCode, x.SuccessCount, x.FailureCount))));
        }

        public static GeoIPInstrumentationDataSet FromSettingsFormat(string settingsFormat)
        {
            // Parses the settings format. 
            // Returns null if there is a parse error.
            if (String.IsNullOrWhiteSpace(settingsFormat)) return null;

            // A string with no '#' gives a single part. It fails the version check unless it is
            // exactly the tag, and in that case it fails the length check instead.
            var topParts = settingsFormat.Split(new[] { '#' });
            var version = topParts[0];
            var c = CultureInfo.InvariantCulture;
            if (version == versionTag)
            {
                if (topParts.Length != 3) return null;

                var dateTimePart = topParts[1].Split(new char[] { ':' });
                if (dateTimePart.Length != 2) return null;

                string earliestDateTicks = dateTimePart[0];
                long earliestDateTicksValue;
                // Parsed as decimal, matching ToSettingsFormat.
                if (!Int64.TryParse(earliestDateTicks, NumberStyles.Integer, c, out earliestDateTicksValue))
                    return null;

                string latestDateTicks = dateTimePart[1];
                long latestDateTicksValue;
                if (!Int64.TryParse(latestDateTicks, NumberStyles.Integer, c, out latestDateTicksValue))
                    return null;

                var earliestDateDateTime = new DateTime(earliestDateTicksValue);
                var latestDataDateTime = new DateTime(latestDateTicksValue);

                // An empty data field splits into one empty string, which is skipped below, giving
                // an empty list.
                var dataPointParts = topParts[2].Split(new char[] { '|' });
                List<GeoIPInstrumentationDataPoint> dataPoints = new List<GeoIPInstrumentationDataPoint>();
                foreach (var dataPointText in dataPointParts)
                {
                    var innerElement = dataPointText.Split(new char[] { ':' }) ;
                    // Entries with the wrong number of ':' parts, or with a country code that is
                    // not two characters, are skipped silently. A non-numeric count in an
                    // otherwise well-shaped entry rejects the whole string.
                    if (innerElement.Length == 3)
                    {
                        var countryCode = innerElement[0];
                        if (countryCode.Length == 2)
                        {
                            string successCount = innerElement[1];
                            int successCountValue;
                            // NumberStyles.Integer with the invariant culture accepts surrounding
                            // whitespace and a leading sign, so " -3" parses as -3.
                            if (!Int32.TryParse(successCount, NumberStyles.Integer, c, out successCountValue))
                                return null;
                            string failureCount = innerElement[2];
                            int failureCountValue;
                            if (!Int32.TryParse(failureCount, NumberStyles.Integer, c, out failureCountValue))
                                return null;

                            dataPoints.Add(new GeoIPInstrumentationDataPoint(countryCode, successCountValue, failureCountValue));
                        }
                    }
                }
                 
                return new GeoIPInstrumentationDataSet(earliestDateDateTime, latestDataDateTime, dataPoints);
            }
            else
            {
                // Unknown version / badly formatted settings string.
                return null;
            }
        }
    }
}
