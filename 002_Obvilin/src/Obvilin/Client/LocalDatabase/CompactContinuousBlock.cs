/*
 * A plain data record for one IP address range, from IPAddressBegin to IPAddressEnd, with an ID, a
 * link to another block, several timestamps, two flags and a conditions string held as XML text.
 * Every property is a bare get/set over a private field, with no checks and no derived values, so
 * callers must keep the fields consistent with each other.
 */
using System;

namespace Obvilin.Client.LocalDatabase
{
    public class CompactContinuousBlock
    {
        private Guid compactContinuousBlockID;
        private string ipAddressBegin;
        private string ipAddressEnd;
        /// <summary>
        /// Holds the ID of another block, or null when none is set; nothing here checks that the ID
        /// exists or differs from this block's own ID.
        /// </summary>
        private Guid? continuedByCompactContinuousBlockID;
        private Guid blockLineage;
        private DateTime lineageCreatedTimestamp;
        private DateTime instanceCreatedTimestamp;
        private DateTime updatedTimestamp;
        /// <summary>
        /// Nullable, unlike BlockEndTimestamp below, so "no value" can be stored as null and not
        /// confused with DateTime.MinValue.
        /// </summary>
        private DateTime? endedTimestamp;
        private DateTime blockEndTimestamp;
        private bool isReportable;
        private bool isBlacklist;
        /// <summary>
        /// Kept as raw text; this class neither parses nor checks the XML.
        /// </summary>
        private string currentConditionsXML;

        /// <summary>
        /// Leaves every field at its default: Guid.Empty for the IDs, null for the strings,
        /// DateTime.MinValue for the non-nullable timestamps, null for the nullable ones, and false
        /// for both flags.
        /// </summary>
        public CompactContinuousBlock()
        {
        }

        public Guid CompactContinuousBlockID { get { return compactContinuousBlockID; } set { compactContinuousBlockID = value; } }
        public string IPAddressBegin { get { return ipAddressBegin; } set { ipAddressBegin = value; } }
        public string IPAddressEnd { get { return ipAddressEnd; } set { ipAddressEnd = value; } }
        public Guid? ContinuedByCompactContinuousBlockID { get { return continuedByCompactContinuousBlockID; } set { continuedByCompactContinuousBlockID = value; } }
        public Guid BlockLineage { get { return blockLineage; } set { blockLineage = value; } }
        public DateTime LineageCreatedTimestamp { get { return lineageCreatedTimestamp; } set { lineageCreatedTimestamp = value; } }
        public DateTime InstanceCreatedTimestamp { get { return instanceCreatedTimestamp; } set { instanceCreatedTimestamp = value; } }
        public DateTime UpdatedTimestamp { get { return updatedTimestamp; } set { updatedTimestamp = value; } }
        public DateTime? EndedTimestamp { get { return endedTimestamp; } set { endedTimestamp = value; } }
        public DateTime BlockEndTimestamp { get { return blockEndTimestamp; } set { blockEndTimestamp = value; } }
        public bool IsReportable { get { return isReportable; } set { isReportable = value; } }
        public bool IsBlacklist { get { return isBlacklist; } set { isBlacklist = value; } }
        public string CurrentConditionsXML { get { return currentConditionsXML; } set { currentConditionsXML = value; } }
    }
}
