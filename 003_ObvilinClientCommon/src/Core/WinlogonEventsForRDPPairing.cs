namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal enum ClosestEventOutcome
    {
        None,
        Single,
        Many
    }

    /// <summary>
    /// The unused logon audit events near a pairing time, closest first.
    /// </summary>
    internal class ClosestEventResult
    {
        public ClosestEventResult(IList<AuditEvent2008> events)
        {
            Events = events;
            Outcome = events.Count == 0 ? ClosestEventOutcome.None : events.Count == 1 ? ClosestEventOutcome.Single : ClosestEventOutcome.Many;
        }

        public ClosestEventOutcome Outcome { get; private set; }
        public IList<AuditEvent2008> Events { get; private set; }
    }

    /// <summary>
    /// Holds the IP-less logon audit events (4624 success, 4625 failure) until an RDP session is
    /// paired with them. Events older than two minutes are dropped; a used event is removed.
    /// </summary>
    internal class WinlogonEventsForRDPPairing
    {
        private static readonly TimeSpan keepFor = TimeSpan.FromMinutes(2);
        // An outcome known at a moment is paired with events written around it; a connection
        // start with the events written in the seconds after it.
        private static readonly TimeSpan definiteBefore = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan definiteAfter = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan createdBefore = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan createdAfter = TimeSpan.FromSeconds(5);

        private readonly List<AuditEvent2008> _events = new List<AuditEvent2008>();

        public void AddEvent(AuditEvent2008 auditEvent)
        {
            var oldest = DateTime.UtcNow - keepFor;
            lock (_events)
            {
                _events.RemoveAll(e => e.TimeCreated.ToUniversalTime() < oldest);
                _events.Add(auditEvent);
            }
        }

        public void MarkEventAsUsed(AuditEvent2008 auditEvent)
        {
            if (auditEvent == null)
                return;
            lock (_events)
            {
                _events.Remove(auditEvent);
            }
        }

        /// <summary>
        /// useCreated tells that timestamp is the connection start rather than the moment the
        /// outcome became known.
        /// </summary>
        public ClosestEventResult GetClosestEvent(DateTime timestamp, bool successful, bool useCreated)
        {
            var at = timestamp.ToUniversalTime();
            var from = at - (useCreated ? createdBefore : definiteBefore);
            var to = at + (useCreated ? createdAfter : definiteAfter);
            lock (_events)
            {
                var candidates = _events
                    .Where(e => (e.ID == 4624) == successful)
                    .Select(e => new { e, utc = e.TimeCreated.ToUniversalTime() })
                    .Where(a => a.utc >= from && a.utc <= to)
                    .OrderBy(a => (a.utc - at).Duration())
                    .Select(a => a.e)
                    .ToList();
                return new ClosestEventResult(candidates);
            }
        }
    }
}
