/*
 * Supplies three shared retry schedules, each an iterator that yields the wait before every
 * further attempt. ReliableHttpClient copies one schedule into a queue for each send, so N yielded
 * delays allow N+1 attempts. The instances hold no state, and each GetRetries call starts a fresh
 * sequence.
 */
namespace Obvilin.Backend.Client
{
    using System;
    using System.Collections.Generic;

    internal static class DefaultReliableRetries
    {
        internal static IRetryPolicy Insistent { get; } = new InsistentPolicy();

        private class InsistentPolicy : IRetryPolicy
        {
            /// <summary>
            /// Yields 32 delays (8 of 2 s, 12 of 4.5 s, 8 of 7.4 s and 4 of 9.2 s), so
            /// 16+54+59.2+36.8 = 166 s of waiting in total across 33 attempts.
            /// </summary>
            public IEnumerable<TimeSpan> GetRetries()
            {
                for (int i = 0; i < 8; i++)
                {
                    yield return TimeSpan.FromSeconds(2);
                }
                for (int i = 0; i < 12; i++)
                {
                    yield return TimeSpan.FromSeconds(4.5);
                }
                for (int i = 0; i < 8; i++)
                {
                    yield return TimeSpan.FromSeconds(7.4);
                }
                for (int i = 0; i < 4; i++)
                {
                    yield return TimeSpan.FromSeconds(9.2);
                }
            }
        }

        internal static IRetryPolicy LowLatency { get; } = new LowLatencyPolicy();

        private class LowLatencyPolicy : IRetryPolicy
        {
            /// <summary>
            /// Yields five waits of 0.3 s, giving six attempts over about 1.5 s of waiting.
            /// </summary>
            public IEnumerable<TimeSpan> GetRetries()
            {
                for (int i = 0; i < 5; i++)
                {
                    yield return TimeSpan.FromSeconds(0.3);
                }
            }
        }

        internal static IRetryPolicy LowLatencyInsistent { get; } = new LowLatencyInsistentPolicy();

        private class LowLatencyInsistentPolicy : IRetryPolicy
        {
            /// <summary>
            /// Has the same 8/12/8/4 shape as Insistent with shorter steps: 3.2+16.8+27.2+18.8 = 66
            /// s over 32 delays.
            /// </summary>
            public IEnumerable<TimeSpan> GetRetries()
            {
                for (int i = 0; i < 8; i++)
                {
                    yield return TimeSpan.FromSeconds(0.4);
                }
                for (int i = 0; i < 12; i++)
                {
                    yield return TimeSpan.FromSeconds(1.4);
                }
                for (int i = 0; i < 8; i++)
                {
                    yield return TimeSpan.FromSeconds(3.4);
                }
                for (int i = 0; i < 4; i++)
                {
                    yield return TimeSpan.FromSeconds(4.7);
                }
            }
        }
    }
}
