/*
 * A processed GeoIP database seen as a fingerprint string plus per-country facts and collected
 * entries, both keyed by a country string.
 */
namespace Obvilin.ClientCommon.Core
{
    using System.Collections.Generic;

    public interface IProcessedGeoIPDatabase
    {
        string Fingerprint { get; }

        IReadOnlyDictionary<string, ProcessedGeoIPDatabaseCountryFacts> FactsByCountry { get; }
        IReadOnlyDictionary<string, CountryCollector> AllEntriesCollectedByCountry { get; }
    }
}
