/*
 * Serializable record of one phase name and its duration in milliseconds; MessagePack keys 0 and 1
 * fix the field order.
 */
using System;
using MessagePack;

namespace Obvilin.Console.Common
{
    [MessagePackObject]
    public class PhaseTimingHistory
    {
        public PhaseTimingHistory(string phase, long timingMilliseconds)
        {
            this.Phase = phase;
            this.TimingMilliseconds = timingMilliseconds;
        }
        [Key(0)]
        public string Phase { get; }
        [Key(1)]
        public long TimingMilliseconds { get; }
    }
}
