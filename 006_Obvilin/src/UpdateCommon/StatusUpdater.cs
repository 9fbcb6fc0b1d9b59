/*
 * A small client for a status-reporting HTTP server. SetParameters must be called first to supply
 * the server base address, or both calls throw InvalidOperationException. ClaimBucket fetches a
 * bucket id and write key. Report then posts base64-encoded bytes to that bucket as JSON along
 * with those credentials. Every call creates its own client from the injected factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Obvilin.UpdateCommon
{
    internal class StatusUpdaterParameters
    {
        public StatusUpdaterParameters(string endpointServer)
        {
            EndpointServer = endpointServer;
        }

        public string EndpointServer { get; }
    }

    [JsonObject]
    public class BucketUpdate
    {
        [JsonProperty("bucketID")]
        public string BucketID { get; set; }

        [JsonProperty("writeKey")]
        public string WriteKey { get; set; }

        [JsonProperty("newValue")]
        public string NewValue { get; set; }
    }

    [JsonObject]
    public class ClaimIDResponse
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("writeKey")]
        public string WriteKey { get; set; }
    }

    internal class StatusUpdater
    {
        private StatusUpdaterParameters _parameters;

        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Built once per instance from GetRetries, so every ClaimBucket call reuses the same
        /// 32-step schedule.
        /// </summary>
        private readonly IReadOnlyList<TimeSpan> _lowLatencyInsistentRetries = GetRetries().ToArray();

        public StatusUpdater(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public void SetParameters(StatusUpdaterParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// The delays get longer in four stages: 8×0.4 s + 12×1.4 s + 8×3.4 s + 4×4.7 s = 3.2 +
        /// 16.8 + 27.2 + 18.8 = 66 s of waiting over 32 entries.
        /// </summary>
        public static IEnumerable<TimeSpan> GetRetries()
        {
            for (int i = 0; i < 8; i++)
                yield return TimeSpan.FromSeconds(0.4);
            for (int i = 0; i < 12; i++)
                yield return TimeSpan.FromSeconds(1.4);
            for (int i = 0; i < 8; i++)
                yield return TimeSpan.FromSeconds(3.4);
            for (int i = 0; i < 4; i++)
                yield return TimeSpan.FromSeconds(4.7);
        }

        public async Task<ClaimIDResponse> ClaimBucket(bool noRetry = false)
        {
            if (_parameters == null)
                throw new InvalidOperationException("Status Updater parameters must be set first");

            // With noRetry there is exactly one attempt, followed by a 1 ms pause if it fails.
            IReadOnlyList<TimeSpan> retries = noRetry ? new[] { TimeSpan.FromMilliseconds(1) } : _lowLatencyInsistentRetries;

            // Each entry allows one request; its delay is waited only after that request fails,
            // including the final one.
            foreach (TimeSpan retry in retries)
            {
                try
                {
                    return JsonConvert.DeserializeObject<ClaimIDResponse>(
                        await _httpClientFactory.CreateClient().GetStringAsync(_parameters.EndpointServer + "/status-reporting/claim-id"));
                }
                catch
                {
                    await Task.Delay(retry);
                }
            }

            // Returns null once every attempt has failed, so callers must check for it.
            return null;
        }

        public async Task Report(string bucketID, string writeKey, byte[] data)
        {
            if (_parameters == null)
                throw new InvalidOperationException("Status Updater parameters must be set first");

            var client = _httpClientFactory.CreateClient();

            // Base64 lets arbitrary bytes travel in the JSON newValue string.
            string encodedData = Convert.ToBase64String(data);
            var contentString = JsonConvert.SerializeObject(new BucketUpdate { BucketID = bucketID, WriteKey = writeKey, NewValue = encodedData });
            var content = new StringContent(contentString, Encoding.UTF8, "application/json");
            // Only one attempt is made, and the response status is not inspected. A non-success
            // reply passes silently, while a transport exception reaches the caller.
            await client.PostAsync(_parameters.EndpointServer + "/status-reporting/update-bucket", content);
        }
    }
}
