/*
 * Shares traceroute results per target host through a named MemoryCache that holds tasks rather
 * than results. A pending task is returned as is, so concurrent callers await the same trace, and
 * a completed result younger than one day is reused. Otherwise a new trace is started and its
 * wrapping task is cached with a one-day absolute expiry.
 */
using System;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Reactive.Linq;
using Obvilin.ClientCommon;

namespace Obvilin.Client.Core
{
    class ReusableTraceRoute
    {
        private readonly static TimeSpan _tooOldDuration = new TimeSpan(1, 0, 0, 0);

        public class TraceRouteResult
        {
            private readonly string[] _steps;
            private readonly DateTime _calculatedUTC;
            private readonly string _endAddress;

            /// <summary>
            /// Age counts from construction, which happens in the continuation once the trace has
            /// ended.
            /// </summary>
            public bool IsOutOfDate => DateTime.UtcNow - _calculatedUTC > _tooOldDuration;

            public string EndAddress => _endAddress;
            public string[] Steps => _steps;
            public TraceRouteResult(string[] steps, string endAddress)
            {
                _steps = steps;
                _endAddress = endAddress;
                _calculatedUTC = DateTime.UtcNow;
            }
        }

        private static MemoryCache _lookupCache;

        private static MemoryCache InitLookupCache()
        {
            var ret = new MemoryCache("TraceRoute");
            return ret;
        }

        public static Task<TraceRouteResult> Lookup(string targetHost)
        {
            LazyInitializer.EnsureInitialized(ref _lookupCache, InitLookupCache);

            var key = targetHost;
            var entry = _lookupCache.GetCacheItem(key);
            if (entry != null)
            {
                var task = (Task<TraceRouteResult>)entry.Value;
                if (task.IsCompleted)
                {
                    if (!task.Result.IsOutOfDate)
                    {
                        return task;
                    }
                }
                else
                {
                    return task;
                }
            }

            // The host is also the stop address, so the early stop in TraceRoute only fires when
            // targetHost is written the same way the replying address is formatted.
            var newLookupTask = TraceRoute.GetTraceRouteAsync(targetHost, targetHost);
            var storeInCacheTask = newLookupTask
                .ContinueWith(_t =>
                {
                    if (_t.Status == TaskStatus.RanToCompletion) return new TraceRouteResult(_t.Result.ToArray(), targetHost);
                    if (_t.IsFaulted)
                    {
                        var e = _t.Exception;
                        // Marks every inner exception handled so the fault is observed. Failed or
                        // cancelled traces yield a result with null Steps instead of a faulted
                        // task.
                        e.Handle(_e => true);
                    }
                    return new TraceRouteResult(null, targetHost);
                }
                );
            _lookupCache.Set(targetHost, storeInCacheTask, DateTimeOffset.UtcNow + _tooOldDuration);
            return storeInCacheTask;
        }
    }
}
