/*
 * Keeps a published country lookup in step with the loaded geolocation database and the list of
 * override entries. When the combined stream of both current values produces a pair with neither
 * member null, a new CorrectedLoadedDatabase wraps them and replaces the lookup value. The wrapper
 * answers each address from the overrides first, then the internal and reserved address bags, then
 * the database, and caches its answers per instance.
 */
using Obvilin.ClientCommon.WPF.RadarModels;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;

namespace Obvilin.ClientCommon.Core
{
    public class GeographicalDatabaseMaintainer
    {
        private readonly CurrentValue<IGeographicalEfficientLoadedDatabase> _loadedDatabase;
        private readonly CurrentValue<RGeoIPOverrideEntryModel[]> _allGeoIPOverrideEntriesValue;
        private readonly MutableCurrentValue<IGeographicalCountryLookup> _geoIPCountryLookupMutableCurrentValue;

        internal class CorrectedLoadedDatabase : IGeographicalCountryLookup
        {

            private readonly IGeographicalEfficientLoadedDatabase _loadedDatabase;
            private readonly RGeoIPOverrideEntryModel[] _overrides;
            private readonly IPBag _internalBag;
            private readonly IPBag _reservedBag;
            /// <summary>
            /// Starts empty for each new wrapper, so a new database or override list never sees
            /// answers cached from an earlier one. It holds one entry per distinct address looked
            /// up.
            /// </summary>
            private ImmutableDictionary<IPAddress, string> _cached = ImmutableDictionary<IPAddress, string>.Empty;

            public CorrectedLoadedDatabase(
                IGeographicalEfficientLoadedDatabase loadedDatabase, 
                RGeoIPOverrideEntryModel[] overrides)
            {
                _loadedDatabase = loadedDatabase;
                _overrides = overrides;
                _internalBag = SpecialIPAddresses.InternalIPBag;
                _reservedBag = SpecialIPAddresses.ReservedIPBag;
            }

            public string LookupCountryCodeForIPAddress(System.Net.IPAddress address)
            {                
                // Lookup is the operation that has to be fast. Cache.
                return ImmutableInterlocked.GetOrAdd(ref _cached, address, LookupUncached);
            }            
            
            public string ReadableDatabaseVersion
            {
                get { return _loadedDatabase.ReadableDatabaseVersion; }
            }

            public string ReadableDatabaseType
            {
                get { return _loadedDatabase.ReadableDatabaseType; }
            }
            
            private string LookupUncached(System.Net.IPAddress address)
            {
                // Overrides are checked first, in array order, so the first range containing the
                // address wins even if a later entry also matches.
                foreach (var p in _overrides)
                {
                    if (p.IPRange.IsIPAddressInRange(address)) return p.CountryCode;
                }

                // Internal addresses are checked before reserved ones, so an address in both bags
                // is reported as intranet.
                if (_internalBag.Contains(address)) return RGeoIPOverrideEntryModel.RChildIntranet;
                if (_reservedBag.Contains(address)) return RGeoIPOverrideEntryModel.RChildReserved;

                return _loadedDatabase.LookupCountryCodeForIPAddress(address);
            }
        }

        internal GeographicalDatabaseMaintainer(
            CurrentValue<IGeographicalEfficientLoadedDatabase> loadedDatabase,
            MutableCurrentValue<IGeographicalCountryLookup> geoIPCountryLookupMutableCurrentValue,
            CurrentValue<RGeoIPOverrideEntryModel[]> allGeoIPOverrideEntriesValue)
        {
            _loadedDatabase = loadedDatabase;
            _geoIPCountryLookupMutableCurrentValue = geoIPCountryLookupMutableCurrentValue;
            _allGeoIPOverrideEntriesValue = allGeoIPOverrideEntriesValue;

            // CombineLatest emits only after both sources have produced a value, and then again on
            // every later change of either. Pairs with a null member are dropped.
            Observable.Where(Observable.CombineLatest(
                _loadedDatabase.Observable, 
                _allGeoIPOverrideEntriesValue.Observable, 
                Tuple.Create),
                t => t.Item1 != null && t.Item2 != null)
                .Subscribe(tuple => tuple.Splat(this.WrapIntoCorrectLoadedDatabase));
        }

        private void WrapIntoCorrectLoadedDatabase(IGeographicalEfficientLoadedDatabase database, RGeoIPOverrideEntryModel[] overrides)
        {
            CorrectedLoadedDatabase db = new CorrectedLoadedDatabase(database,overrides);
            _geoIPCountryLookupMutableCurrentValue.Value = db;
        }
    }
}
