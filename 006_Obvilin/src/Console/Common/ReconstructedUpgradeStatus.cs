/*
 * Holds one upgrade run's status ID, phase, phase timings and before, after and rollback metrics.
 * It derives StartDate and ToVersion from the State dictionary when constructed, so later changes
 * to State do not update them.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.Console.Common
{
    public class ReconstructedUpgradeStatus
    {
        public string StatusID { get; }
        public string Phase { get; }
        public List<PhaseTimingHistory> PhaseTimingHistories { get; }
        public string FromVersionWithTag { get; }
        public string MsiFileToUpgradeTo { get; }
        public MetricsAndHealth PreMetrics { get; }
        public MetricsAndHealth PostMetrics { get; }
        public MetricsAndHealth PostRollbackMetrics { get; }
        public Dictionary<string, string> State { get; }
        public DateTime StartDate { get; }
        public ReconstructedUpgradeStatus(string statusID, string phase, List<PhaseTimingHistory> phaseTimingHistories, string fromVersionWithTag, string msiFileToUpgradeTo, MetricsAndHealth preMetrics, MetricsAndHealth postMetrics, MetricsAndHealth postRollbackMetrics, Dictionary<string, string> state)
        {
            this.StatusID = statusID;
            this.Phase = phase;
            this.PhaseTimingHistories = phaseTimingHistories;
            this.FromVersionWithTag = fromVersionWithTag;
            this.MsiFileToUpgradeTo = msiFileToUpgradeTo;
            this.PreMetrics = preMetrics;
            this.PostMetrics = postMetrics;
            this.PostRollbackMetrics = postRollbackMetrics;
            this.State = state;
            // A missing StartTime falls back to the current UTC time written in round-trip "O"
            // format, which parses back as UTC. A value that is present but unparsable also falls
            // back to UtcNow. RoundtripKind keeps the kind the text states.
            if (DateTime.TryParse(State.GetValueOrDefault("StartTime", DateTime.UtcNow.ToString("O")), null, System.Globalization.DateTimeStyles.RoundtripKind, out var tempStartDate))
            {
                StartDate = tempStartDate;
            }
            else
            {
                StartDate = DateTime.UtcNow;
            }
            // Reports "?" when State has no ToVersion entry.
            ToVersion = State.GetValueOrDefault("ToVersion", "?");
        }
        public string ToVersion { get; }
    }
}
