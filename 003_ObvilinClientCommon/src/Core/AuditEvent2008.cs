namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Logon success (4624) or failure (4625) parsed from the XML of a Security event record. The
    /// values are kept as the record writes them: "-" stands for a missing address or name.
    /// </summary>
    public class AuditEvent2008
    {
        /// <summary>
        /// Throws on malformed XML or a missing System part, as SQLFailureEvent2008 does.
        /// </summary>
        public AuditEvent2008(string xmlEventRecord)
        {
            var doc = XElement.Parse(xmlEventRecord);
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";
            var systemElement = doc.Element(ns + "System");
            ID = int.Parse(systemElement.Element(ns + "EventID").Value);
            // The SystemTime attribute is ISO-8601 UTC; DateTime.Parse returns it as local time.
            TimeCreated = DateTime.Parse(systemElement.Element(ns + "TimeCreated").Attribute("SystemTime").Value);
            var data = doc.Element(ns + "EventData").Elements(ns + "Data")
                .Where(d => d.Attribute("Name") != null)
                .ToDictionary(d => d.Attribute("Name").Value, d => d.Value);
            TargetUserName = data.GetOrDefault("TargetUserName");
            TargetDomainName = data.GetOrDefault("TargetDomainName");
            Status = data.GetOrDefault("Status");
            SubStatus = data.GetOrDefault("SubStatus");
            WorkstationName = data.GetOrDefault("WorkstationName");
            IPAddress = data.GetOrDefault("IpAddress");
            IPPort = data.GetOrDefault("IpPort");
            int logonType;
            LogonType = int.TryParse(data.GetOrDefault("LogonType"), out logonType) ? logonType : 0;
        }

        public int ID { get; private set; }
        public DateTime TimeCreated { get; private set; }
        public string TargetUserName { get; private set; }
        public string TargetDomainName { get; private set; }
        public string Status { get; private set; }
        public string SubStatus { get; private set; }
        public int LogonType { get; private set; }
        public string WorkstationName { get; private set; }
        public string IPAddress { get; private set; }
        public string IPPort { get; private set; }

        /// <summary>
        /// Gives an event that came without a source address the address of the RDP connection it
        /// was paired with.
        /// </summary>
        public void PatchWithRDPActivity(AuditEventNotedRDPActivity activity)
        {
            IPAddress = activity.IPAddress.ToString();
        }

        public override string ToString()
        {
            return String.Format("{0} {1}\\{2} from {3}:{4} logon type {5} at {6:o}", ID, TargetDomainName, TargetUserName, IPAddress, IPPort, LogonType, TimeCreated);
        }
    }
}
