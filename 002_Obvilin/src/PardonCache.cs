/*
 * Caches trace-route lookups per address in a MemoryCache created on first use. FetchCached
 * returns the stored task if it is still running, or if it finished with a result younger than 24
 * hours. Otherwise it starts a new trace route, wraps the outcome in CachedAddresses and stores
 * the new task for 24 hours. Failed or cancelled lookups become entries with null values and are
 * cached just like successes.
 */
#region Using Directives

using System;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;

#endregion

#region PardonCache
internal sealed class PardonCache
{
  public static Task<CachedAddresses> FetchCached(string ip)
  {
    // Racing first callers may each run CreateCache, but only one instance is kept in the field.
    LazyInitializer.EnsureInitialized(ref cache, CreateCache);

    var key = ip;

    var item = cache.GetCacheItem(key);

    if (item != null)
    {
      var itemValue = (Task<CachedAddresses>)item.Value;
      if (itemValue.IsCompleted)
      {
        if (!itemValue.Result.IsExpired())
        {
          return itemValue;
        }
      }
      else
      {
        // Returning the pending task lets concurrent callers share one lookup instead of each
        // starting another.
        return itemValue;
      }
    }

    var traceRouteTask = Obvilin.Client.Core.TraceRoute.GetTraceRouteAsync(ip, ip);
    var newItem = traceRouteTask.ContinueWith(
      t =>
      {
        if (t.Status == TaskStatus.RanToCompletion)
        {
          return new CachedAddresses(t.Result.ToArray(), ip);
        }

        if (t.IsFaulted)
        {
          // Handle with a predicate that always returns true marks the fault as observed, so it is
          // not rethrown as unobserved.
          t.Exception.Handle(e => true);
        }

        return new CachedAddresses(null, ip);
      });
    // The cache's absolute expiry and IsExpired use the same lifetime. IsExpired counts from when
    // the continuation built the result, so it can run slightly later than the cache's own timer.
    cache.Set(ip, newItem, DateTimeOffset.UtcNow + CACHE_ENTRY_LIFETIME);
    return newItem;
  }

  private static readonly TimeSpan CACHE_ENTRY_LIFETIME = new TimeSpan(24, 0, 0);

  private static MemoryCache cache;

  private static MemoryCache CreateCache()
  {
    var newCache = new MemoryCache("GeoIPAndOSLookupCache");
    return newCache;
  }
  
  public sealed class CachedAddresses
  {
    private readonly string[] values;

    private readonly DateTime lookupTimeStamp;

    private readonly string key;

    #region public CachedAddresses(string[] values, string key)
    public CachedAddresses(string[] values, string key)
    {
      this.values = values;
      this.key = key;
      this.lookupTimeStamp = DateTime.UtcNow;
    }
    #endregion

    public bool IsExpired()
    {
      // An entry becomes expired once strictly more than 24 hours have passed since it was
      // constructed.
      return (DateTime.UtcNow - this.lookupTimeStamp) > PardonCache.CACHE_ENTRY_LIFETIME;
    }

    public string GetKey()
    {
      return this.key;
    }

    public string[] GetValues()
    {
      return this.values;
    }
  }
}
#endregion
