using System;
using System.Collections.Generic;

/// <summary>
/// Each schedule is one shared, stateless instance. Every GetDelays call starts a fresh iterator,
/// so callers never share progress.
/// </summary>
internal static class BackoffSchedules {
    private static readonly IDelaySchedule longDelays = new LongDelayPolicy();

    private static readonly IDelaySchedule shortDelays = new ShortDelayPolicy();

    private static readonly IDelaySchedule moderateDelays = new ModerateDelayPolicy();

    internal static IDelaySchedule GetLongDelays()
    {
        return longDelays;
    }

    internal static IDelaySchedule GetShortDelays()
    {
        return shortDelays;
    }

    internal static IDelaySchedule GetModerateDelays()
    {
        return moderateDelays;
    }

    /// <summary>
    /// 32 delays in four steps totalling 66 s: 8×0.4 = 3.2, 12×1.4 = 16.8, 8×3.4 = 27.2, 4×4.7 =
    /// 18.8.
    /// </summary>
    private sealed class ModerateDelayPolicy : IDelaySchedule {
        public ModerateDelayPolicy() {
        }

        /// <summary>
        /// The sequence is finite, so a retry loop driven by it stops after the 32nd delay.
        /// </summary>
        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int i = 0; i < 8; i++) {
                yield return TimeSpan.FromSeconds(0.4);
            }
            for (int i = 0; i < 12; i++) {
                yield return TimeSpan.FromSeconds(1.4);
            }
            for (int i = 0; i < 8; i++) {
                yield return TimeSpan.FromSeconds(3.4);
            }
            for (int i = 0; i < 4; i++) {
                yield return TimeSpan.FromSeconds(4.7);
            }
        }
    }

    /// <summary>
    /// Five delays of 0.3 s, 1.5 s in all, for fast and brief retrying.
    /// </summary>
    private sealed class ShortDelayPolicy : IDelaySchedule {
        public ShortDelayPolicy() {
        }

        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int i = 0; i < 5; i++) {
                yield return TimeSpan.FromSeconds(0.3);
            }
        }
    }

    /// <summary>
    /// The same 8/12/8/4 shape as the moderate schedule with longer steps: 16 + 54 + 59.2 + 36.8 =
    /// 166 s over 32 delays.
    /// </summary>
    private sealed class LongDelayPolicy : IDelaySchedule {
        public LongDelayPolicy() {
        }

        public IEnumerable<TimeSpan> GetDelays()
        {
            for (int i = 0; i < 8; i++) {
                yield return TimeSpan.FromSeconds(2);
            }
            for (int i = 0; i < 12; i++) {
                yield return TimeSpan.FromSeconds(4.5);
            }
            for (int i = 0; i < 8; i++) {
                yield return TimeSpan.FromSeconds(7.4);
            }
            for (int i = 0; i < 4; i++) {
                yield return TimeSpan.FromSeconds(9.2);
            }
        }
    }
}
