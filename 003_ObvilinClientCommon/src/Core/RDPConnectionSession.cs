namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Net;

    /// <summary>
    /// One RDP connection under correlation: its address, when it started, and the verdict with
    /// the time it became definite. TouchedUTC tells stale sessions apart.
    /// </summary>
    internal class RDPConnectionSession
    {
        public RDPConnectionSession(IPAddress ipAddress, Guid correlationID, DateTime started)
        {
            IPAddress = ipAddress;
            CorrelationID = correlationID;
            Started = started;
            Verdict = RDPConnectionVerdict.Unknown;
            TouchedUTC = DateTime.UtcNow;
        }

        public IPAddress IPAddress { get; private set; }
        public Guid CorrelationID { get; private set; }
        public DateTime Started { get; private set; }
        public RDPConnectionVerdict Verdict { get; private set; }
        public DateTime? DefiniteOn { get; private set; }
        public DateTime TouchedUTC { get; private set; }

        public void SetKnownFailed(DateTime timestamp)
        {
            SetVerdict(RDPConnectionVerdict.KnownFailed, timestamp);
        }

        public void SetFailedOrCancelled(DateTime timestamp)
        {
            SetVerdict(RDPConnectionVerdict.FailedOrCancelled, timestamp);
        }

        public void SetKnownSucceeded(DateTime timestamp)
        {
            SetVerdict(RDPConnectionVerdict.PossibleSucceeded, timestamp);
        }

        private void SetVerdict(RDPConnectionVerdict verdict, DateTime timestamp)
        {
            Verdict = verdict;
            DefiniteOn = timestamp;
            TouchedUTC = DateTime.UtcNow;
        }

        public override string ToString()
        {
            return String.Format("{0} from {1} started {2:o}, {3} on {4:o}", CorrelationID, IPAddress, Started, Verdict, DefiniteOn);
        }
    }

    /// <summary>
    /// A session waiting to be paired with logon audit events; not handled before NotBefore (local
    /// time).
    /// </summary>
    internal class PairingJob
    {
        public PairingJob(RDPConnectionSession session, DateTime notBefore)
        {
            Session = session;
            NotBefore = notBefore;
        }

        public RDPConnectionSession Session { get; private set; }
        public DateTime NotBefore { get; private set; }

        public override string ToString()
        {
            return String.Format("{0} not before {1:o}", Session, NotBefore);
        }
    }
}
