/*
 * Builds a new KnownGeoIP record from a location and an IP address, stamped with the current UTC
 * time and a new Guid. On each call, it adds that record through a new repository made from the
 * host's RepositoryFactory.
 */
using System;
using Obvilin.Client.Repository;
using Obvilin.Client.LocalDatabase;
using Obvilin.Common.BackendTypes;


internal sealed class GeoIPRecorder
{
    private ClientServiceHost host;


    public GeoIPRecorder(ClientServiceHost host)
    {
        this.host = host;
    }


    public void SaveGeoIP(GeographicLocation_v1 location, string ipAddress)
    {
        RepositoryFactory factory = host.bqm();
        KnownGeoIPRepository newRepository = new KnownGeoIPRepository(factory);
        KnownGeoIPRepository repository = newRepository;
        KnownGeoIP knownGeoIP = new KnownGeoIP();
        knownGeoIP.Timestamp = DateTime.UtcNow;
        // A null country code or country name is stored as an empty string, while the IP address
        // is stored exactly as given.
        knownGeoIP.CountryCode = location.CountryCode ?? "";
        knownGeoIP.CountryName = location.CountryName ?? "";
        knownGeoIP.IPAddress = ipAddress;
        knownGeoIP.KnownGeoIPID = Guid.NewGuid();
        repository.AddGeoIP(knownGeoIP);
    }
}
