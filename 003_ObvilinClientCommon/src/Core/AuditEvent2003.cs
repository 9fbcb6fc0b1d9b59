namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Logon success (528, 540) or failure (529 to 537, 539) read from a classic Security log
    /// entry on Windows 2003.
    /// </summary>
    public class AuditEvent2003
    {
        public long ID { get; private set; }
        public bool Success { get; private set; }
        public DateTime TimeCreated { get; private set; }
        public string TargetUserName { get; private set; }
        public string TargetDomainName { get; private set; }
        public int LogonType { get; private set; }
        public string WorkstationName { get; private set; }
        public string IPAddress { get; private set; }
        public string IPPort { get; private set; }

        /// <summary>
        /// Returns null for other events and for entries with too few replacement strings.
        /// </summary>
        public static AuditEvent2003 Make(EventLogEntry entry)
        {
            try
            {
                int id = Windows2003EventUtilities.GetEventID(entry);
                bool success = id == 528 || id == 540;
                if (!success && (id < 529 || id > 539 || id == 538))
                    return null;
                var data = entry.ReplacementStrings;
                // Successes carry a logon ID after the domain; 537 carries two status codes after
                // the workstation.
                int shift = success ? 1 : 0;
                int addressShift = success ? 2 : id == 537 ? 2 : 0;
                return new AuditEvent2003
                {
                    ID = id,
                    Success = success,
                    TimeCreated = entry.TimeGenerated,
                    TargetUserName = data[0],
                    TargetDomainName = data[1],
                    LogonType = int.Parse(data[2 + shift]),
                    WorkstationName = data[5 + shift],
                    IPAddress = data[11 + addressShift],
                    IPPort = data[12 + addressShift]
                };
            }
            catch
            {
            }

            return null;
        }
    }
}
