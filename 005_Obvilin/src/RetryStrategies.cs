/*
 * Provides three shared, fixed retry delay schedules as DelayPolicy instances: slow, medium and
 * fast. Each schedule is an iterator, so every GetDelays call starts a fresh finite sequence and
 * the static instances keep no progress between callers. The slow and medium schedules both yield
 * 32 delays in four rising steps, while the fast schedule yields only a few short ones.
 */
using System;
using System.Collections.Generic;

internal static class RetryStrategies
{
    /// <summary>
    /// Created once per type load and handed out by the getters below, so callers share these
    /// instances.
    /// </summary>
    static readonly DelayPolicy slowStrategy =
        new SlowRetryStrategy();
    static readonly DelayPolicy fastStrategy =
        new FastRetryStrategy();
    static readonly DelayPolicy mediumStrategy =
        new MediumRetryStrategy();
    internal static DelayPolicy
    GetSlowStrategy()
    {
        return slowStrategy;
    }
    internal static DelayPolicy
    GetFastStrategy()
    {
        return fastStrategy;
    }
    internal static DelayPolicy
    GetMediumStrategy()
    {
        return mediumStrategy;
    }
    private sealed class SlowRetryStrategy : DelayPolicy
    {
        public SlowRetryStrategy()
        {
        }
        /// <summary>
        /// Yields 8 × 2 s, 12 × 4.5 s, 8 × 7.4 s, then 4 × 9.2 s: 32 delays that add up to 166
        /// seconds before the sequence ends.
        /// </summary>
        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int numberOf_0 = 0; numberOf_0 < 8; numberOf_0++)
                yield return TimeSpan.FromSeconds(2.0);
            for (int numberOf_0 = 0; numberOf_0 < 12; numberOf_0++)
                yield return TimeSpan.FromSeconds(4.5);
            for (int numberOf_0 = 0; numberOf_0 < 8; numberOf_0++)
                yield return TimeSpan.FromSeconds(7.4);
            for (int numberOf_0 = 0; numberOf_0 < 4; numberOf_0++)
                yield return TimeSpan.FromSeconds(9.2);
        }
    }
    private sealed class MediumRetryStrategy : DelayPolicy
    {
        public MediumRetryStrategy()
        {
        }
        /// <summary>
        /// Yields 8 × 0.4 s, 12 × 1.4 s, 8 × 3.4 s, then 4 × 4.7 s: 32 delays that add up to 66
        /// seconds.
        /// </summary>
        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int numberOf_0 = 0; numberOf_0 < 8; numberOf_0++)
                yield return TimeSpan.FromSeconds(0.4);
            for (int numberOf_0 = 0; numberOf_0 < 12; numberOf_0++)
                yield return TimeSpan.FromSeconds(1.4);
            for (int numberOf_0 = 0; numberOf_0 < 8; numberOf_0++)
                yield return TimeSpan.FromSeconds(3.4);
            for (int numberOf_0 = 0; numberOf_0 < 4; numberOf_0++)
                yield return TimeSpan.FromSeconds(4.7);
        }
    }
    private sealed class FastRetryStrategy : DelayPolicy
    {
        public FastRetryStrategy()
        {
        }
        /// <summary>
        /// Yields five delays of 0.3 s each, 1.5 seconds in total.
        /// </summary>
        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int numberOfRRR = 0; numberOfRRR < 5; numberOfRRR++)
                yield return TimeSpan.FromSeconds(0.3);
        }
    }
}
