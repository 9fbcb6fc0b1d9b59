/*
 * Extension methods that wrap an HttpClient in a ReliableHttpClient with an explicit policy, the
 * Insistent default, or a delay sequence given as a lambda.
 */
namespace Obvilin.Backend.Client
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Microsoft.Extensions.Logging;

    internal static class HttpClientExtensions
    {
        public static ReliableHttpClient Reliable(this HttpClient httpClient, IRetryPolicy retryPolicy, ILogger logger)
        {
            return new ReliableHttpClient(httpClient, retryPolicy, logger);
        }

        /// <summary>
        /// Without a policy, the 32-delay Insistent schedule applies.
        /// </summary>
        public static ReliableHttpClient Reliable(this HttpClient httpClient, ILogger logger)
        {
            return new ReliableHttpClient(httpClient, DefaultReliableRetries.Insistent, logger);
        }

        /// <summary>
        /// The lambda is adapted into a policy and invoked anew on each GetRetries call, so each
        /// send can get a fresh sequence.
        /// </summary>
        public static ReliableHttpClient Reliable(this HttpClient httpClient, Func<IEnumerable<TimeSpan>> retryPolicyInline, ILogger logger)
        {
            return new ReliableHttpClient(httpClient, new AdHocRetryPolicy(retryPolicyInline), logger);
        }

        private class AdHocRetryPolicy : IRetryPolicy
        {
            private readonly Func<IEnumerable<TimeSpan>> _retryPolicy;

            public AdHocRetryPolicy(Func<IEnumerable<TimeSpan>> retryPolicy)
            {
                _retryPolicy = retryPolicy;
            }

            public IEnumerable<TimeSpan> GetRetries()
            {
                return _retryPolicy();
            }
        }
    }
}
