using System;
using System.Globalization;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// A Windows logon seen by the Winlogon detector. User and domain are lower-cased and trimmed,
    /// the time is UTC.
    /// </summary>
    [Serializable]
    public class WinlogonDetectorObservation : BaseObservation
    {
        private const long RemoteInteractiveLogonType = 10;

        public WinlogonDetectorObservation()
        {
        }

        /// <summary>
        /// Event 4624 is a success, every other ID a failure.
        /// </summary>
        public WinlogonDetectorObservation(AuditEvent2008 ae)
        {
            IPAddress = IPInterning.TryParse(ae.IPAddress);
            Success = ae.ID == 4624;
            UTCTimestamp = ae.TimeCreated.ToUniversalTime();
            User = ae.TargetUserName.ToLowerInvariant().Trim();
            DomainName = ae.TargetDomainName.ToLowerInvariant().Trim();
            WorkstationName = ae.WorkstationName;
            IPPort = ae.IPPort;
            LogonType = ae.LogonType;
            Status = ParseStatus(ae.Status);
            SubStatus = ParseStatus(ae.SubStatus);
        }

        public WinlogonDetectorObservation(AuditEvent2003 ae)
        {
            IPAddress = IPInterning.TryParse(ae.IPAddress);
            Success = ae.Success;
            UTCTimestamp = ae.TimeCreated.ToUniversalTime();
            User = ae.TargetUserName.ToLowerInvariant().Trim();
            DomainName = ae.TargetDomainName.ToLowerInvariant().Trim();
            WorkstationName = ae.WorkstationName;
            IPPort = ae.IPPort;
            LogonType = ae.LogonType;
        }

        /// <summary>
        /// An RDP login known only from its connection: no account is known.
        /// </summary>
        public WinlogonDetectorObservation(AuditEventNotedRDPActivity activity)
        {
            IPAddress = activity.IPAddress;
            Success = activity.WasSuccess;
            UTCTimestamp = activity.Timestamp.ToUniversalTime();
            User = String.Empty;
            LogonType = RemoteInteractiveLogonType;
        }

        /// <summary>
        /// "0x" marks hexadecimal, read as a 32-bit value as the rule editor stores it
        /// ("0xC000006D" gives -1073741715); other text is decimal; "-" or none gives null.
        /// </summary>
        private static long? ParseStatus(string status)
        {
            int value;
            if (status != null && status.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(status.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) ? value : (long?)null;
            return int.TryParse(status, out value) ? value : (long?)null;
        }

        [ExtraInfo("Domain", "domain")]
        public string DomainName { get; set; }

        [ExtraInfo("Workstation", "workstation")]
        public string WorkstationName { get; set; }

        [ExtraInfo("IP port", "ipPort")]
        public string IPPort { get; set; }

        [ExtraInfo("Logon type", "logonType")]
        public long? LogonType { get; set; }

        [ExtraInfo("Status", "status")]
        public long? Status { get; set; }

        [ExtraInfo("Sub status", "subStatus")]
        public long? SubStatus { get; set; }

        public override string ToString()
        {
            return String.Format("{0}\\{1}@{2} from {3}, {4:u}, logon type {5}, {6}", DomainName, User, WorkstationName, IPAddress, UTCTimestamp, LogonType, Success ? "success" : "failure");
        }
    }
}
