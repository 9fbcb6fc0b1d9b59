using System;

namespace Obvilin.ProviderInterface
{
    /// <summary>
    /// How long observations are kept for rule matching, and how far back queries look.
    /// </summary>
    public static class ObservationDuration
    {
        public static readonly TimeSpan ObservationDurationForConsiderationCacheMatching = TimeSpan.FromDays(30);
        public static readonly TimeSpan ObservationDurationForConsiderationForQuerying = TimeSpan.FromDays(30);
    }
}
