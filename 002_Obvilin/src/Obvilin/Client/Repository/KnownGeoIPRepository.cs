using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// Countries the backend named for addresses, one row per lookup.
    /// </summary>
    internal class KnownGeoIPRepository
    {
        private readonly RepositoryFactory _repositoryFactory;

        public KnownGeoIPRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
            _repositoryFactory = repositoryFactory;
        }

        public void AddGeoIP(KnownGeoIP knownGeoIP)
        {
            using (var db = _repositoryFactory())
            {
                db.KnownGeoIPs.Add(knownGeoIP);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Removes the rows older than the given time.
        /// </summary>
        public void CleanOutOldEntries(DateTime olderThan)
        {
            using (var db = _repositoryFactory())
            {
                db.KnownGeoIPs.RemoveRange(db.KnownGeoIPs.Where(k => k.Timestamp < olderThan).ToArray());
                db.SaveChanges();
            }
        }
    }
}
