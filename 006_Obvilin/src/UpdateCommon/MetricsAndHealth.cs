/*
 * MessagePack payloads for upgrade status reports: a metrics-and-health snapshot, an envelope
 * mapping string keys to raw byte blobs, and per-phase timings. ReconstructedUpgradeStatus is a
 * plain, unserialized class that gathers those pieces with a string state dictionary and derives
 * StartDate and ToVersion from that dictionary when constructed. The Key attributes fix each
 * property's position in the serialized form, so changing an index changes the wire format.
 */
using MessagePack;
using Obvilin.Service.Shared;
using Obvilin.Console.Common;
using System.Collections.Generic;

namespace Obvilin.UpdateCommon
{
    [MessagePackObject]
    public class MetricsAndHealth
    {
        public MetricsAndHealth(IReadOnlyList<BlipMetric> metrics, HealthCheckStatus? healthCheckStatus)
        {
            Metrics = metrics;
            HealthCheckStatus = healthCheckStatus;
        }

        /// <summary>
        /// Position 0 in the serialized array; the constructor parameters match the keyed
        /// properties, which the read-only getters need for deserialization.
        /// </summary>
        [Key(0)]
        public IReadOnlyList<BlipMetric> Metrics { get; }

        /// <summary>
        /// Nullable, so a snapshot can carry metrics without any health check result.
        /// </summary>
        [Key(1)]
        public HealthCheckStatus? HealthCheckStatus { get; }
    }

    [MessagePackObject]
    public class CombinedUpgradeStatusEnvelope
    {
        public CombinedUpgradeStatusEnvelope(Dictionary<string, byte[]> data)
        {
            Data = data;
        }

        /// <summary>
        /// Values are opaque byte arrays, so each entry must be decoded separately by whatever
        /// produced it.
        /// </summary>
        [Key(0)]
        public Dictionary<string, byte[]> Data { get; }
    }

    public class ReconstructedUpgradeStatus
    {
        public string StatusID { get; }
        public string Phase { get; }
        public List<PhaseTimingHistory> PhaseTimingHistories { get; }
        public string FromVersionWithTag { get; }
        public string ExeFileToUpgradeTo { get; }
        public MetricsAndHealth PreMetrics { get; }
        public MetricsAndHealth PostMetrics { get; }
        public MetricsAndHealth PostRollbackMetrics { get; }
        public Dictionary<string, string> State { get; }

        /// <summary>
        /// The state dictionary must not be null, because the derived properties below read from
        /// it.
        /// </summary>
        public ReconstructedUpgradeStatus(string statusID, string phase, List<PhaseTimingHistory> phaseTimingHistories, string fromVersionWithTag, string exeFileToUpgradeTo, MetricsAndHealth preMetrics, MetricsAndHealth postMetrics, MetricsAndHealth postRollbackMetrics, Dictionary<string, string> state)
        {
            StatusID = statusID;
            Phase = phase;
            PhaseTimingHistories = phaseTimingHistories;
            FromVersionWithTag = fromVersionWithTag;
            ExeFileToUpgradeTo = exeFileToUpgradeTo;

            PreMetrics = preMetrics;
            PostMetrics = postMetrics;
            PostRollbackMetrics = postRollbackMetrics;

            State = state;

            // A missing StartTime falls back to the current UTC time formatted as "O", which
            // always parses. RoundtripKind keeps the kind, so a value ending in "Z" comes back as
            // UTC.
            if (System.DateTime.TryParse(State.GetValueOrDefault("StartTime", System.DateTime.UtcNow.ToString("O")), null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var dt))
            {
                StartDate = dt;
            }
            else
            {
                // Reached only when StartTime exists but cannot be parsed.
                StartDate = System.DateTime.UtcNow;
            }

            // "?" marks a state that never recorded a target version.
            ToVersion = State.GetValueOrDefault("ToVersion", "?");
        }

        public string ToVersion { get; }

        public System.DateTime StartDate { get; }
    }

    [MessagePackObject]
    public class PhaseTimingHistory
    {
        public PhaseTimingHistory(string phase, long timingMilliseconds)
        {
            Phase = phase;
            TimingMilliseconds = timingMilliseconds;
        }

        [Key(0)]
        public string Phase { get; }

        [Key(1)]
        public long TimingMilliseconds { get; }
    }
}
