/*
 * Implements the database and lookup interfaces with no data behind them: the lookup and every
 * descriptive property return null, so callers get no country, version or type.
 */
namespace Obvilin.ClientCommon.Core
{
	using System.Net;

    internal class GeographicalEfficientLoadedDatabaseNull : IGeographicalEfficientLoadedDatabase, IGeographicalCountryLookup
    {				
	    public GeographicalEfficientLoadedDatabaseNull()
	    {
	    }

        private static GeographicalEfficientLoadedDatabaseNull _instance = new GeographicalEfficientLoadedDatabaseNull();

        /// <summary>
        /// Returns null for every address, the same result the MaxMind lookup gives when an address
        /// has no country.
        /// </summary>
        public string LookupCountryCodeForIPAddress(IPAddress address)
        {
            return null;
        }

        public string ReadableDatabaseVersion
        {
            get
            {
                return null;
            }
        }
        public string ReadableDatabaseType
        {
            get
            {
                return null;
            }
        }
        public string DatabaseType
        {
            get
            {
                return null;
            }
        }

        public string CurrentDatabaseFingerprint
        {
            get
            {
                return null;
            }
        }

    }
}
