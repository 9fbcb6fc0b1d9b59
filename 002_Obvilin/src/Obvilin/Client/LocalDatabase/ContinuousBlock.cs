/*
 * A data record for an IP address range with its timestamps, the latest end time and flags, and
 * the FirewallBanInstruction objects linked to it. The properties only store values, so the
 * Latest* fields are not computed from the instructions collection and must be set by the caller.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.Client.LocalDatabase
{
    public class ContinuousBlock
    {
        private Guid continuousBlockID;
        private string ipAddressBegin;
        private string ipAddressEnd;
        private DateTime createdTimestamp;
        private DateTime updatedTimestamp;
        /// <summary>
        /// Nullable so an unset end can be stored as null rather than DateTime.MinValue.
        /// </summary>
        private DateTime? endedTimestamp;
        private DateTime latestBlockEndTimestamp;
        private bool latestIsReportable;
        private bool latestIsBlacklist;
        /// <summary>
        /// The constructor does not create this collection, so it stays null until it is assigned.
        /// </summary>
        private ICollection<FirewallBanInstruction> firewallBanInstructions;

        public ContinuousBlock()
        {
        }

        public Guid ContinuousBlockID { get { return continuousBlockID; } set { continuousBlockID = value; } }
        public string IPAddressBegin { get { return ipAddressBegin; } set { ipAddressBegin = value; } }
        public string IPAddressEnd { get { return ipAddressEnd; } set { ipAddressEnd = value; } }
        public DateTime CreatedTimestamp { get { return createdTimestamp; } set { createdTimestamp = value; } }
        public DateTime UpdatedTimestamp { get { return updatedTimestamp; } set { updatedTimestamp = value; } }
        public DateTime? EndedTimestamp { get { return endedTimestamp; } set { endedTimestamp = value; } }
        public DateTime LatestBlockEndTimestamp { get { return latestBlockEndTimestamp; } set { latestBlockEndTimestamp = value; } }
        public bool LatestIsReportable { get { return latestIsReportable; } set { latestIsReportable = value; } }
        public bool LatestIsBlacklist { get { return latestIsBlacklist; } set { latestIsBlacklist = value; } }

        /// <summary>
        /// Virtual so a runtime proxy, such as Entity Framework's, can override it and load the
        /// related instructions on first access.
        /// </summary>
        public virtual ICollection<FirewallBanInstruction> FirewallBanInstructions { get { return firewallBanInstructions; } set { firewallBanInstructions = value; } }

    }
}
