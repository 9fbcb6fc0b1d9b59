namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Net;

    /// <summary>
    /// An RDP login the correlator noted from the connection alone, with no logon audit event to
    /// name the account.
    /// </summary>
    public class AuditEventNotedRDPActivity
    {
        public AuditEventNotedRDPActivity(IPAddress ipAddress, DateTime timestamp, bool wasSuccess)
        {
            IPAddress = ipAddress;
            Timestamp = timestamp;
            WasSuccess = wasSuccess;
        }

        public IPAddress IPAddress { get; private set; }
        public DateTime Timestamp { get; private set; }
        public bool WasSuccess { get; private set; }
    }
}
