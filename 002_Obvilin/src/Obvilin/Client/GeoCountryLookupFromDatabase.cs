/*
 * Resolves IP addresses to country results from a geographical database that may load after
 * lookups have started. Lookup completes at once when the database is present. Otherwise it parks
 * a TaskCompletionSource per address in _addressTasks, and the constructor's subscription
 * completes and clears every parked entry when a non-null database arrives.
 */
using Obvilin.ClientCommon;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client
{
    internal class GeoCountryLookupFromDatabase
    {
        private IGeographicalCountryLookup _db;
        private readonly ConcurrentDictionary<IPAddress, TaskCompletionSource<GeoIPResult>> _addressTasks = new ConcurrentDictionary<IPAddress, TaskCompletionSource<GeoIPResult>>();

        public GeoCountryLookupFromDatabase(CurrentValue<IGeographicalCountryLookup> geographicalLoadedDatabaseCurrentValue)
        {
            geographicalLoadedDatabaseCurrentValue.Observable.Where(db => db != null).Subscribe(db =>
            {
                _db = db;

                foreach (var kv in _addressTasks)
                {
                    var address = kv.Key;
                    var tcs = kv.Value;
                    CompleteTaskCompletionSource(address, tcs);
                }
                _addressTasks.Clear();
            });
        }

        public Task<GeoIPResult> Lookup(IPAddress address)
        {
            var done = false;
            // Concurrent callers for the same address share one parked completion source. done
            // records whether the factory already completed it, because GetOrAdd may return an
            // entry made before the database loaded.
            var task = _addressTasks.GetOrAdd(address, addr =>
            {
                var tcs = new TaskCompletionSource<GeoIPResult>();
                var db = _db;
                if (db != null)
                {
                    done = true;
                    CompleteTaskCompletionSource(address, tcs);
                    return tcs;
                }
                else
                {
                    return tcs;
                }
            });
            // Checking _db again covers a database that arrived after the entry was parked.
            // Results are set with TrySetResult, so completing an entry the subscription already
            // finished does no harm.
            if (done || _db != null)
            {
                if (!done)
                    CompleteTaskCompletionSource(address, task);
                TaskCompletionSource<GeoIPResult> tcs;
                _addressTasks.TryRemove(address, out tcs);
            }
            return task.Task;
        }

        private Task<GeoIPResult> CompleteTaskCompletionSource(IPAddress address, TaskCompletionSource<GeoIPResult> tcs)
        {
            var countryCode = _db.LookupCountryCodeForIPAddress(address);
            var countryName = SharedCountryInfo.GetCountryNameOrFallbackString(countryCode);
            var result = new GeoIPResult(address.ToString(), countryCode, countryName);
            tcs.TrySetResult(result);
            return tcs.Task;
        }
    }
}
