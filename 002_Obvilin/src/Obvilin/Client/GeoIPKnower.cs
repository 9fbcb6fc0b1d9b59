/*
 * Stores a web-service geolocation result for an address as a new KnownGeoIP row with the current
 * UTC time and a fresh GUID.
 */
using System;

using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.Common.BackendTypes;

namespace Obvilin.Client
{
    class GeoIPKnower
    {
        private Universe _universe;

        public GeoIPKnower(Universe universe)
        {
            _universe = universe;
        }

        public void UpdateFromWebServiceResult(GeographicLocation_v1 geographicLocationV1, string ipAddress)
        {
            var repositoryFactory = _universe.RepositoryFactory;

            var repository = new KnownGeoIPRepository(repositoryFactory);
            // A missing country code becomes "??" and a missing country name becomes "Unknown", so
            // the row never holds null for either.
            repository.AddGeoIP(new KnownGeoIP
            {
                Timestamp = DateTime.UtcNow,
                CountryCode = geographicLocationV1.CountryCode ?? "??",
                CountryName = geographicLocationV1.CountryName ?? "Unknown",
                IPAddress = ipAddress,
                KnownGeoIPID = Guid.NewGuid()
            });
        }
    }
}
