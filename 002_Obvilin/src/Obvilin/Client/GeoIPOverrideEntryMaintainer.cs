/*
 * Keeps the shared list of GeoIP override entries in step with the repository. Each signal on the
 * Subject reloads all entries into the mutable current value, and either of two database-change
 * service events sends a signal.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.Client
{
    internal class GeoIPOverrideEntryMaintainer
    {
        public GeoIPOverrideEntryMaintainer(RepositoryFactory repositoryFactory, MutableCurrentValue<RGeoIPOverrideEntryModel[]> allGeoIPOverrideEntriesMutableCurrentValue, IServiceEventsSubscriber serviceEventsSubscriber)
        {
            var geoIPRepo = new GeoIPOverrideRepository(repositoryFactory);

            var events = new Subject<bool>();

            events.Subscribe(_ =>
            {
                allGeoIPOverrideEntriesMutableCurrentValue.Value = geoIPRepo.GetGeoIPOverrideEntries().Select(i => new RGeoIPOverrideEntryModel(i.IPRange, i.CountryCode, i.Description, i.ID)).ToArray();
            });

            serviceEventsSubscriber.SubscribeToEvent(__ => events.OnNext(true), "DatabaseChangeGeographicalDatabaseOverrides", "DatabaseChangeTotal");

            // One signal at construction does the first load; a Subject doesn't replay, so the
            // subscription above must exist before this call.
            events.OnNext(true);
        }
    }
}
