/*
 * A data record for one firewall instruction: an IP range from StartIPAddress to EndIPAddress,
 * when the ban ends and when the instruction was generated, three flags, a conditions string held
 * as XML text, and an optional link to a ContinuousBlock. The link is kept twice, as a nullable ID
 * and as an object reference, and setting one does not update the other.
 */
using System;

namespace Obvilin.Client.LocalDatabase
{
    public class FirewallBanInstruction
    {
        private Guid firewallBanInstructionID;
        private string startIPAddress;
        private string endIPAddress;
        /// <summary>
        /// The setter does not check DateTime.Kind, so a local time stored here is kept as it is.
        /// </summary>
        private DateTime blockEndTimeUTC;
        private DateTime generatedUTC;
        private bool reportable;
        private bool fromBlacklist;
        private bool meansEmptyFirewall;
        /// <summary>
        /// Raw text; this class does not parse or check the XML.
        /// </summary>
        private string conditionsXML;
        /// <summary>
        /// Null means the instruction is linked to no ContinuousBlock.
        /// </summary>
        private Guid? continuousBlockID;
        private ContinuousBlock continuousBlock;

        public FirewallBanInstruction()
        {
        }

        // FirewallBanInstructionID
        public Guid FirewallBanInstructionID { get { return firewallBanInstructionID; } set { firewallBanInstructionID = value; } }
        // StartIPAddress
        public string StartIPAddress { get { return startIPAddress; } set { startIPAddress = value; } }
        // EndIPAddress
        public string EndIPAddress { get { return endIPAddress; } set { endIPAddress = value; } }
        // BlockEndTimeUTC
        public DateTime BlockEndTimeUTC { get { return blockEndTimeUTC; } set { blockEndTimeUTC = value; } }
        // GeneratedUTC
        public DateTime GeneratedUTC { get { return generatedUTC; } set { generatedUTC = value; } }
        // Reportable
        public bool Reportable { get { return reportable; } set { reportable = value; } }
        // FromBlacklist
        public bool FromBlacklist { get { return fromBlacklist; } set { fromBlacklist = value; } }
        // MeansEmptyFirewall
        public bool MeansEmptyFirewall { get { return meansEmptyFirewall; } set { meansEmptyFirewall = value; } }
        // ConditionsXML
        public string ConditionsXML { get { return conditionsXML; } set { conditionsXML = value; } }
        // ContinuousBlockID
        public Guid? ContinuousBlockID { get { return continuousBlockID; } set { continuousBlockID = value; } }

        /// <summary>
        /// Virtual so a runtime proxy can override it and load the referenced block lazily; it may
        /// be null even when ContinuousBlockID has a value.
        /// </summary>
        public virtual ContinuousBlock ContinuousBlock { get { return continuousBlock; } set { continuousBlock = value; } }
    }
}
