/*
 * Starts asynchronous GeoIP lookups through the service host's query manager, for one address or
 * for many.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obvilin.ClientCommon;

public sealed class GeoIPLookup
{
    public static Task<GeoIPResult> LookupGeoIP(IPAddress ipAddress, ClientServiceHost serviceHost)
    {
        return serviceHost.GetGeoIPQueryManager().GetForIPAsync(ipAddress);
    }

    /// <summary>
    /// Each lookup starts at once and is not awaited; if the same address appears twice,
    /// ToDictionary throws.
    /// </summary>
    public static Dictionary<IPAddress, Task<GeoIPResult>> LookupGeoIPBatch(IPAddress[] ipAddresses, ClientServiceHost serviceHost)
    {
        return ipAddresses.ToDictionary(ipAddress => ipAddress, ipAddress => serviceHost.GetGeoIPQueryManager().GetForIPAsync(ipAddress));
    }
}
