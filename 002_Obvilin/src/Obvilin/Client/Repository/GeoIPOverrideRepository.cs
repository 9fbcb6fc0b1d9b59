using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// Address ranges whose country is set by hand, overriding the GeoIP database.
    /// </summary>
    internal class GeoIPOverrideRepository
    {
        public class Entry
        {
            public Entry(Guid id, IPRange ipRange, string countryCode, string description)
            {
                ID = id;
                IPRange = ipRange;
                CountryCode = countryCode;
                Description = description;
            }

            public Guid ID { get; private set; }
            public IPRange IPRange { get; private set; }
            public string CountryCode { get; private set; }
            public string Description { get; private set; }
        }

        private readonly RepositoryFactory _repositoryFactory;

        public GeoIPOverrideRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
            _repositoryFactory = repositoryFactory;
        }

        public Entry[] GetGeoIPOverrideEntries()
        {
            using (var db = _repositoryFactory())
            {
                return db.GeoIPDataOverrides.ToArray()
                    .Select(o => new Entry(o.GeoIPDataOverrideID, IPRange.TryParseRange(o.StartIPAddress, o.EndIPAddress), o.CountryCode, o.Description))
                    .Where(e => e.IPRange != null)
                    .ToArray();
            }
        }

        public void AddGeoIPOverrideEntry(IPRange ipRange, string countryCode, string description)
        {
            using (var db = _repositoryFactory())
            {
                db.GeoIPDataOverrides.Add(new GeoIPDataOverride
                {
                    GeoIPDataOverrideID = Guid.NewGuid(),
                    StartIPAddress = IPInterning.ToString(ipRange.FirstAddress),
                    EndIPAddress = IPInterning.ToString(ipRange.LastAddress),
                    CountryCode = countryCode,
                    Description = description
                });
                db.SaveChanges();
            }
        }

        public void RemoveAllGeoIPOverrideEntries()
        {
            using (var db = _repositoryFactory())
            {
                db.GeoIPDataOverrides.RemoveRange(db.GeoIPDataOverrides.ToArray());
                db.SaveChanges();
            }
        }
    }
}
