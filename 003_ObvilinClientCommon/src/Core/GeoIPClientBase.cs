/*
 * Resolves IP addresses to country information and returns tasks that a process-wide MemoryCache
 * shares between callers. Each address is checked in order. Internal or reserved addresses get a
 * fixed result that is cached with a far-future expiry. Next, a cached task is reused if it is
 * still pending or holds a result not flagged out of date. Next, the optional IGeoIPResultStore is
 * asked, and only after that is FindExtraGeoInfo_v1Async called. The single-address Lookup runs
 * that sequence inline, while the array overload runs the first three steps through
 * GetCachedOrOngoingTask and sends all remaining addresses in one request. Failed, cancelled or
 * empty server responses become unknown results built from the address string alone, not
 * exceptions.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using Obvilin.ProviderInterface;
using System.Runtime.Caching;
using System;
using System.Net;
using Obvilin.BackendTypes;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Reactive.Linq;
using Newtonsoft.Json.Bson;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;
using Obvilin.Client;

namespace Obvilin.ClientCommon.Core
{
    public class GeoIPClientBase
    {
        /// <summary>
        /// GetKnownResult returning null means nothing is known for the address, and StoreResult
        /// receives only results that came back with location data.
        /// </summary>
        public interface IGeoIPResultStore
        {
            GeoIPResult GetKnownResult(IPAddress address);
            void StoreResult(string addressString, GeoIPResult result);
        }

        /// <summary>
        /// Keys are the address in IPAddress.ToString() form and values are
        /// Task&lt;GeoIPResult&gt;, so a pending request can be handed to later callers before it
        /// completes; being static, the cache is shared by every lookup in the process.
        /// </summary>
        private static readonly MemoryCache _lookupCache = InitLookupCache();
        /// <summary>
        /// Absolute expiry far enough ahead that fixed results for internal or reserved addresses
        /// stay cached unless the cache evicts them earlier.
        /// </summary>
        private static readonly DateTimeOffset _expirationOfInternalOrReservedGeoIPResultCacheEntries = new DateTimeOffset(new DateTime(3000, 1, 1));
        private static MemoryCache InitLookupCache()
        {
            return new MemoryCache("GeoIPLookupCache");
        }

        private const bool logTaskInfo = false;

        /// <summary>
        /// Returns a task for one address. Fixed, cached and store results come back already
        /// completed. Otherwise the task completes when the server call does and yields an unknown
        /// result on a server failure. Unlike the array overload, this path puts no pending task in
        /// the cache, so concurrent calls for the same uncached address each start a request.
        /// </summary>
        public static Task<GeoIPResult> Lookup(IPAddress ipAddress, IGeoIPResultStore store, string serverEndpoint, Guid licenseKey)
        {
            string ipstr = ipAddress.ToString();

            // Internal or reserved addresses never reach the store or the server; the fixed result
            // is re-cached on each call, which also pushes its expiry forward.
            if (SpecialIPAddresses.IsInternalOrReserved(ipAddress))
            {
                var tcs0 = new TaskCompletionSource<GeoIPResult>();
                tcs0.SetResult(GeoIPResult.GetInternalOrReservedAddress(ipstr));
                _lookupCache.Set(ipAddress.ToString(), tcs0.Task, _expirationOfInternalOrReservedGeoIPResultCacheEntries); //Cache almost forever

                return tcs0.Task;
            }
            var item = _lookupCache.GetCacheItem(ipstr);
            // A pending task is returned as is, so callers share the in-flight work. A completed
            // one is reused only when its result is non-null and not flagged out of date.
            // Otherwise control falls through to the store and then to a new request.
            if (item != null)
            {
                var old = (Task<GeoIPResult>)item.Value;

                if (old.IsCompleted)
                {
                    if (old.Result != null && !old.Result.IsOutOfDate)
                    {
                        return old; 
                    }
                }
                else
                {
                    return old; 
                }
            }

            var knownResult = store == null ?
                                 null :
                                 store.GetKnownResult(ipAddress);

            // A store hit is cached for GeoIPConstants._tooOldDuration from now, so later calls
            // within that window skip the store.
            if (knownResult != null)
            {
                var tcs1 = new TaskCompletionSource<GeoIPResult>();
                tcs1.SetResult(knownResult);
                _lookupCache.Set(ipAddress.ToString(), tcs1.Task, DateTimeOffset.UtcNow + GeoIPConstants._tooOldDuration);

                return tcs1.Task;
            }
            var uri = serverEndpoint;

            // The request carries this single address, with the license key sent in its Guid
            // string form.
            var findr = Requests.Blacklist.FindExtraGeoInfo_v1Async(uri, new BlacklistFindExtraGeoInfoJson_v1() { LicenseKey = licenseKey.ToString(), IPAddresses = new string[] { ipAddress.ToString() } });

            return findr.ContinueWith(findr2 =>
            {
                if (findr2.IsCompleted)
                {
                    GeographicLocation_v1 ngi = null;
                    // Handle(x => true) marks the exception as observed so it is not raised later
                    // as an unobserved task exception; ngi stays null, so the address gets an
                    // unknown result.
                    if (findr2.IsFaulted && findr2.Exception != null)
                    {
                        findr2.Exception.Handle(x => true);
                    }
                    else if (!findr2.IsCanceled)
                    {
                        // The response is searched with the same string form used as the cache
                        // key, so a location is found only if the server answers with that exact
                        // text; ResultStatus is not checked on this path.
                        var result = findr2.Result;
                        ngi = result.GeographicLocations != null &&
                                                         result.GeographicLocations.ContainsKey(ipstr) ?
                                                         result.GeographicLocations[ipstr] : null;
                    }
                    else if (findr2.IsCanceled && findr2.Exception != null)
                    {
                        findr2.Exception.Handle(x => true);
                    }
                    if (ngi == null)
                    {
                        // An unknown result holds only the address string and is never passed to
                        // the store.
                        return new GeoIPResult(ipstr);
                    }
                    var ngiResult = new GeoIPResult(ipstr, ngi.CountryCode, ngi.CountryName);
                    // Only results with location data reach the store; an exception thrown by
                    // StoreResult here faults the returned task, whereas the array overload
                    // catches and logs it.
                    if (store != null)
                    {
                        store.StoreResult(ipstr, ngiResult);
                    }
                    return ngiResult;
                }
                return new GeoIPResult(ipstr);
            });
        }

        /// <summary>
        /// Runs the first three steps of the single-address Lookup (fixed result, cache, store) and
        /// returns null when the address still needs a server request; the array overload uses that
        /// null to choose the addresses to fetch.
        /// </summary>
        private static Task<GeoIPResult> GetCachedOrOngoingTask(IPAddress ipAddress, IGeoIPResultStore store)
        {
            string ipstr = ipAddress.ToString();

            if (SpecialIPAddresses.IsInternalOrReserved(ipAddress))
            {
                var tcs0 = new TaskCompletionSource<GeoIPResult>();
                tcs0.SetResult(GeoIPResult.GetInternalOrReservedAddress(ipstr));
                _lookupCache.Set(ipAddress.ToString(), tcs0.Task, _expirationOfInternalOrReservedGeoIPResultCacheEntries); //Try to cache almost forever
                return tcs0.Task;
            }
            var item = _lookupCache.GetCacheItem(ipstr);
            if (item != null)
            {
                var old = (Task<GeoIPResult>)item.Value;

                if (old.IsCompleted)
                {
                    if (old.Result != null && !old.Result.IsOutOfDate)
                    {
                        return old;
                    }
                }
                else
                {
                    return old;
                }
            }

            var knownResult = store == null ?
                                 null :
                                 store.GetKnownResult(ipAddress);

            if (knownResult != null)
            {
                var tcs1 = new TaskCompletionSource<GeoIPResult>();
                tcs1.SetResult(knownResult);
                _lookupCache.Set(ipAddress.ToString(), tcs1.Task, DateTimeOffset.UtcNow + GeoIPConstants._tooOldDuration);

                return tcs1.Task;
            }
            return null;
        }

        /// <summary>
        /// Returns one task per input address, keyed by the address, and duplicate addresses make
        /// ToDictionary throw ArgumentException before any work starts. Example: for addresses A, B
        /// and C, where A is reserved and B has a pending cached task, cachedOrOngoing maps A and B
        /// to tasks and C to null. remainderIPs is then [C], and only C is sent to the server.
        /// </summary>
        public static Dictionary<IPAddress, Task<GeoIPResult>> Lookup(IPAddress[] ipAddresses, IGeoIPResultStore store, string serverEndpoint, Guid licenseKey)
        {
            var cachedOrOngoing = ipAddresses.ToDictionary(a => a, a => GetCachedOrOngoingTask(a, store));

            // The addresses to fetch are sorted with IPAddressComparer, so the request and the log
            // line list them in a stable order.
            var remainderIPs = (from kvp in cachedOrOngoing
                                    where kvp.Value == null
                                    select kvp.Key).OrderBy(a => a, Obvilin.ProviderInterface.IPAddressComparer.Instance).ToArray();

            wLog2.Log(string.Format("Finding locations for {0} (NOT ALL IPs IN EARLIER LOG TEXTS WERE SENT TO SERVER (e.g. future IP address)!!!).",
                string.Join(", ", ipAddresses.OrderBy(a => a, Obvilin.ProviderInterface.IPAddressComparer.Instance))), 0);
            wLog2.Log(string.Format("All IPs in from cache/lookup-in-progress: {0}",
                string.Join(", ", cachedOrOngoing.Keys.OrderBy(a => a, Obvilin.ProviderInterface.IPAddressComparer.Instance))), 0);
            wLog2.Log(string.Format("Fetching from remote server: {0}",
                string.Join(", ", remainderIPs.AsEnumerable())), 0);

            // The copy keeps the cached and pending entries and holds null placeholders for the
            // remaining addresses, which the loop below overwrites.
            var result = new Dictionary<IPAddress, Task<GeoIPResult>>(cachedOrOngoing);

            if (remainderIPs.Any())
            {
                var findr = Requests.Blacklist.FindExtraGeoInfo_v1Async(serverEndpoint, new BlacklistFindExtraGeoInfoJson_v1() { LicenseKey = licenseKey.ToString(), IPAddresses = remainderIPs.Select(ip => ip.ToString()).ToArray() });
                // Each fetched address gets its own TaskCompletionSource, so callers receive tasks
                // before the response arrives and each task is completed separately.
                var remainderIPTaskCompletionSources = remainderIPs.ToDictionary(ip => ip, ip => new { ipstr = ip.ToString(), tcs = new TaskCompletionSource<GeoIPResult>() });
                foreach (var ip in remainderIPs)
                {
                    var tcsEtc = remainderIPTaskCompletionSources[ip];
                    var tcsTask = tcsEtc.tcs.Task;
                    // Putting the pending task in the cache right away lets concurrent lookups for
                    // the same address return it instead of sending another request; its expiry is
                    // GeoIPConstants._tooOldDuration from now.
                    _lookupCache.Set(tcsEtc.ipstr, tcsTask, DateTimeOffset.UtcNow + GeoIPConstants._tooOldDuration);

                    result[ip] = tcsTask;
                }

                var makeUnknown = new Func<string, GeoIPResult>(ip => new GeoIPResult(ip));
                // Completes every remaining task with an unknown result; it is called only on
                // paths where none of them has been completed yet, since SetResult throws on a
                // second completion.
                var pipeAllUnknown = new Action(() =>
                {
                    foreach (var kvp in remainderIPTaskCompletionSources)
                    {
                        kvp.Value.tcs.SetResult(makeUnknown(kvp.Value.ipstr));
                    }
                });

                findr.ContinueWith(findr2 =>
                {
                    if (findr2.IsCompleted)
                    {
                        if (findr2.IsFaulted && findr2.Exception != null)
                        {
                            findr2.Exception.Handle(x => true);
                            pipeAllUnknown();
                            return;
                        }
                        else if (!findr2.IsCanceled)
                        {
                            var data = findr2.Result;
                            // A missing body, a missing location map, or any ResultStatus other
                            // than Success turns every fetched address into an unknown result.
                            if (data == null || data.GeographicLocations == null || data.ResultStatus != PlainStatus.Success)
                            {
                                pipeAllUnknown();
                                return;
                            }

                            // Each remaining task is completed here, either with location data or
                            // as unknown, so no caller is left waiting on an address the server
                            // left out of its answer.
                            foreach (var kvp in remainderIPTaskCompletionSources)
                            {
                                var ipstr = kvp.Value.ipstr;
                                var tcs = kvp.Value.tcs;

                                GeographicLocation_v1 ngi;
                                if (data.GeographicLocations.TryGetValue(ipstr, out ngi) && ngi != null)
                                {
                                    var ngiResult = new GeoIPResult(ipstr, ngi.CountryCode, ngi.CountryName);
                                    tcs.SetResult(ngiResult);
                                    if (store != null)
                                    {
                                        // The task is completed before storing, so a store failure
                                        // is only logged and does not change the result callers
                                        // see.
                                        try
                                        {
                                            store.StoreResult(ipstr, ngiResult);
                                        }
                                        catch (Exception ex)
                                        {
                                            wLog2.Log(string.Format("Storing location for {0} failed: {1}", ipstr, ex.Message), 0);
                                        }
                                    }
                                }
                                else
                                {
                                    tcs.SetResult(makeUnknown(ipstr));
                                }
                            }
                        }
                        else if (findr2.IsCanceled)
                        {
                            // A cancelled request is treated like a failure: any exception is
                            // marked observed and all fetched addresses become unknown.
                            if (findr2.Exception != null)
                            {
                                findr2.Exception.Handle(x => true);
                            }
                            pipeAllUnknown();
                            return;
                        }
                    }
                    else
                    {
                        pipeAllUnknown();
                        return;
                    }
                });
            }
            // Returned at once; tasks for fetched addresses complete later in the continuation
            // above.
            return result;
        }
    }
}
