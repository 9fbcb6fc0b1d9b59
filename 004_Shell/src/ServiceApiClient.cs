using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Holds the token endpoint set by SetEndpoint; both request methods throw
/// InvalidOperationException until it is set.
/// </summary>
internal sealed class ServiceApiClient
{
    private TokenHolder? tokenHolder;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IReadOnlyList<TimeSpan> retryDelays = GetRetryDelays().ToArray();

    public ServiceApiClient(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public void SetEndpoint(TokenHolder tokenHolder)
    {
        this.tokenHolder = tokenHolder;
    }

    /// <summary>
    /// Yields 32 delays: 8 of 0.4s, 12 of 1.4s, 8 of 3.4s, 4 of 4.7s, about 64.4 seconds of waiting
    /// in all.
    /// </summary>
    public static IEnumerable<TimeSpan> GetRetryDelays()
    {
        for (var i = 0; i < 8; i++)
        {
            yield return TimeSpan.FromSeconds(0.4);
        }

        for (var i = 0; i < 12; i++)
        {
            yield return TimeSpan.FromSeconds(1.4);
        }

        for (var i = 0; i < 8; i++)
        {
            yield return TimeSpan.FromSeconds(3.4);
        }

        for (var i = 0; i < 4; i++)
        {
            yield return TimeSpan.FromSeconds(4.7);
        }
    }

    public async Task<ServiceRecord?> FetchRecordAsync(bool useSingleDelay)
    {
        if (tokenHolder is null)
        {
            throw new InvalidOperationException(StringTable.Lookup(-274451373));
        }

        // With useSingleDelay there is exactly one attempt, followed by a 1 ms pause if it fails.
        IEnumerable<TimeSpan> delays = useSingleDelay
            ? new[] { TimeSpan.FromMilliseconds(1d) }
            : retryDelays;

        // Each delay is one attempt; a failure waits that delay before the next, so 32 attempts
        // run in the stepped case and the last failure still waits 4.7s before giving up.
        foreach (var delay in delays)
        {
            try
            {
                // A new client is created on each attempt, so no handler state carries over
                // between retries.
                var json = await httpClientFactory.CreateClient().GetStringAsync(tokenHolder.GetToken() + StringTable.Lookup(-274451359));
                return JsonConvert.DeserializeObject<ServiceRecord>(json);
            }
            catch
            {
                await Task.Delay(delay);
            }
        }

        // Null means every attempt failed; a body deserializing to null also returns null, but
        // without further retries.
        return null;
    }

    public async Task PostReportAsync(string bucketId, string writeKey, byte[] payload)
    {
        if (tokenHolder is null)
        {
            throw new InvalidOperationException(StringTable.Lookup(-274451373));
        }

        var client = httpClientFactory.CreateClient();
        // The payload is sent as Base64 inside the JSON body as NewValue.
        var newValue = Convert.ToBase64String(payload);
        var request = new BucketUpdateRequest
        {
            BucketId = bucketId,
            WriteKey = writeKey,
            NewValue = newValue
        };
        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, StringTable.Lookup(-274351056));
        // The response is neither checked nor retried, so a failed status code is not reported to
        // the caller.
        await client.PostAsync(tokenHolder.GetToken() + StringTable.Lookup(-274451328), content);
    }
}
