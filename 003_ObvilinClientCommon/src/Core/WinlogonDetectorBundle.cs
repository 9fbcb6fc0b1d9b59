/*
 * Turns Windows Security event-log logon records into WinlogonDetectorObservation values, hands
 * them to an IDetectorObservationListener, and formats and matches rules against those
 * observations. StartObserver picks one listener by OS version. Listener2008 watches events
 * 4624/4625 through an EventLogWatcher and routes RDP-type records without an IP through an
 * IRDPCorrelator, whose callbacks feed patched events back into the same pipeline. Listener2003
 * subscribes to the Security EventLog directly. Both pass IPv4-only observations through a
 * Coalescer, which suppresses repeated successful logon-type-3 records per IP while the flag
 * pushed through SetDetectorSettings is true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Obvilin.ClientCommon.Comparers;
using Obvilin.ClientCommon.Core.Net;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Detector entry point. The host calls SetDetectorSettings to feed the coalescing flag and
    /// StartObserver to begin listening; the other public members are formatting and matching
    /// helpers that keep no state between calls.
    /// </summary>
    [Detector]
    public class WinlogonDetectorBundle : IDetector<WinlogonDetectorBundle.WinlogonDetectorRule, WinlogonDetectorObservation>, ICanHaveDetectorSettings
    {
        /// <summary>
        /// Decides per observation whether a successful network logon (type 3) repeats one already
        /// recorded for the same IP within a fixed five-minute window. One instance is created per
        /// started listener, and all of its state lives in the fields below.
        /// </summary>
        private class Coalescer
        {
            /// <summary>
            /// Remembers the user\domain@workstation key last recorded for an IP and when that
            /// recording happened; firstSeen is not moved forward by suppressed repeats.
            /// </summary>
            private struct CoalesceEntry {
                public string key;
                public DateTime firstSeen;
                public CoalesceEntry(string key, DateTime firstSeen) {
                    this.key = key;
                    this.firstSeen = firstSeen;
                }
            }

            private const long logonTypeToCoalesce = 3;
            /// <summary>
            /// Holds the latest value pushed by the observable given to the constructor. Because
            /// the observable is a BehaviorSubject, this starts out as that subject's current
            /// value, which is false unless settings have been applied.
            /// </summary>
            private bool _isLogonType3CoalescingActive;
            private readonly TimeSpan _logonType3CoalescingPeriod = TimeSpan.FromMinutes(5);
            /// <summary>
            /// Keyed by observation IP. One entry per IP, so a different user logging on from the
            /// same IP replaces the entry instead of adding a second one.
            /// </summary>
            private readonly ConcurrentDictionary<string, CoalesceEntry> _logonType3lastKnownEntry = new ConcurrentDictionary<string, CoalesceEntry>();

            /// <summary>
            /// The subscription is never disposed, so it lasts as long as the source observable
            /// keeps the callback.
            /// </summary>
            public Coalescer(IObservable<bool> coalesce)
            {
                coalesce.Subscribe(v => _isLogonType3CoalescingActive = v);
            }

            /// <summary>
            /// Builds the identity compared between events from one IP, e.g. User "bob", DomainName
            /// "CORP", WorkstationName "WS1" gives "bob\CORP@WS1".
            /// </summary>
            private string GetCoalesceString(WinlogonDetectorObservation obs)
            {
                return String.Format("{0}\\{1}@{2}", obs.User, obs.DomainName, obs.WorkstationName);
            }

            /// <summary>
            /// Determine whether the observation ought to be recorded, or whether to coalesce it.
            /// </summary>
            /// <param name="observation">The incoming observation.</param>
            /// <returns>Returns Allow if the observation should be recorded, and Prevent if it should be coalesced.</returns>
            public Coalesce ShouldCoalesce(WinlogonDetectorObservation observation)
            {
                //no observations gets coalesced unless it is a successful LT3
                if (!observation.LogonType.HasValue || observation.LogonType.Value != logonTypeToCoalesce)
                {
                    // Any non-type-3 event from an IP clears that IP's entry, so the next
                    // successful type-3 logon from it is recorded again even inside the
                    // five-minute window.
                    if (_isLogonType3CoalescingActive)
                    {
                        //At this point, there is no need to keep it. So remove for memory resource conservation
                        CoalesceEntry lkn;
                        _logonType3lastKnownEntry.TryRemove(observation.IP, out lkn);
                    }

                    // Events with no logon type, or any type other than 3, are always recorded.
                    return Coalesce.AllowNew;
                }

                //failures are never coalesced (There is seperate logic in the RDP correlator to handle repeated failures)
                if (!observation.Success)
                    return Coalesce.AllowNew;

                // UTC is used so the window comparison is unaffected by local clock changes.
                var now = DateTime.UtcNow;
                //if logon type 3 coalescing is not active then other events still needs their last entry evaluted
                //this is to evaluate future events. So we cannot do any memory reduction above.
                if (!_isLogonType3CoalescingActive)
                {
                    // With coalescing off, nothing is stored, so entries left from an earlier
                    // active period stay until replaced or removed.
                    return Coalesce.AllowNew;
                }

                var coalesceString = GetCoalesceString(observation);
                // The null-key check treats a default CoalesceEntry as no prior entry for this IP.
                var lastFor = _logonType3lastKnownEntry.GetOrDefault(observation.IP);
                // Example: the first record for the key is at 12:00, so a repeat at 12:03 is
                // suppressed (12:05 > 12:03), while one at 12:06 is allowed and restarts the
                // window at 12:06. A different key from the same IP is allowed and replaces the
                // entry.
                if (lastFor.key != null && lastFor.key == coalesceString && lastFor.firstSeen + _logonType3CoalescingPeriod > now)
                {
                    wLog2.IfLogging(() => wLog2.Debug(String.Format("Coalesce: {0}", observation)));
                    return Coalesce.PreventNew;
                }

                // Only reached for recorded events, so suppressed repeats never extend the window.
                _logonType3lastKnownEntry[observation.IP] = new CoalesceEntry(coalesceString, now);
                return Coalesce.AllowNew;
            }
        }

        /// <summary>
        /// Listener used when the OS version is 5.2; it reads new Security log entries through the
        /// classic EventLog notification event.
        /// </summary>
        private class Listener2003
        {
            private EventLog _eventLog;
            private IDetectorObservationListener<WinlogonDetectorObservation> _listener;
            private WinlogonDetectorBundle.Coalescer _coalescer;

            public Listener2003()
            {
            }

            public bool CanRunInEnvironment
            {
                get
                {
                    var ver = Environment.OSVersion.Version;
                    // Matches major version 5, minor 2 only; every other version is left to
                    // Listener2008 or to no listener.
                    return ver.Major == 5 && ver.Minor == 2;
                }
            }

            /// <summary>
            /// The coalescer is asked first, and only an AllowNew verdict reaches the host
            /// listener.
            /// </summary>
            private void RecordObservationIfNotCoalesced(WinlogonDetectorObservation observation)
            {
                var coalesceVerdict = _coalescer.ShouldCoalesce(observation);
                if (coalesceVerdict == Coalesce.PreventNew)
                {
                    return;
                }

                _listener.RecordObservation(observation);
            }

            /// <summary>
            /// Runs on the EventLog notification thread for every new Security entry. Entries that
            /// AuditEvent2003.Make cannot turn into an audit event are ignored.
            /// </summary>
            private void EventLogOnEntryWritten(object sender, EntryWrittenEventArgs entryWrittenEventArgs)
            {
                var auditEvent = AuditEvent2003.Make(entryWrittenEventArgs.Entry);
                if (auditEvent == null)
                    return;

                var ipAddress = IPInterning.TryParse(auditEvent.IPAddress);
                // Only IPv4 sources are observed; a missing, unparsable or IPv6 address drops the
                // entry.
                if (ipAddress == null || ipAddress.AddressFamily != AddressFamily.InterNetwork)
                {
                    return;
                }

                var observation = new WinlogonDetectorObservation(auditEvent);
                RecordObservationIfNotCoalesced(observation);
            }

            /// <summary>
            /// The coalescer and listener must be stored before EnableRaisingEvents is set, since
            /// the handler uses both as soon as events flow.
            /// </summary>
            public void Start(IDetectorObservationListener<WinlogonDetectorObservation> observationListener, WinlogonDetectorBundle.Coalescer coalescer)
            {
                _coalescer = coalescer;
                _listener = observationListener;
                var cancellationToken = _listener.CancellationToken;
                _eventLog = new EventLog("Security");
                _eventLog.EntryWritten += EventLogOnEntryWritten;
                // On cancellation, notifications are switched off and the handler detached so no
                // further observations are recorded.
                cancellationToken.Register(() =>
                {
                    _eventLog.EnableRaisingEvents = false;
                    _eventLog.EntryWritten -= EventLogOnEntryWritten;
                });
                _eventLog.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Listener for OS major version 6 and above. It pulls logon events through an
        /// EventLogWatcher and, as IRDPCorrelatorResponse, receives the correlator's verdicts on
        /// RDP-type logons that carry no IP address.
        /// </summary>
        private class Listener2008 : IRDPCorrelatorResponse
        {
            public Listener2008()
            {
            }

            //We do non-RDP protocols like SMB here, because that discovery can be done simply by accumulation
            //of events, which don't need any special circumstances.
            private readonly EventLogQuery queryAudit = new EventLogQuery("Security", PathType.LogName, queryAuditXML);
            /// <summary>
            /// Serialises audit events, whether taken directly from the watcher or patched by
            /// correlator callbacks, into HandleAuditEvent one at a time.
            /// </summary>
            private ActionBlock<AuditEvent2008> _eventRecordSecurityBlock;
            /// <summary>
            /// Serialises bare RDP activity (a correlator verdict with no matching audit event)
            /// into HandleRDPActivityEvent. This block and the audit block can run at the same
            /// time, and both call the shared Coalescer.
            /// </summary>
            private ActionBlock<AuditEventNotedRDPActivity> _rdpActivityBlock;
            private IDetectorObservationListener<WinlogonDetectorObservation> _listener;
            private WinlogonDetectorBundle.Coalescer _coalescer;
            /// <summary>
            /// Stays null when MakeCorrelatorForOS finds no implementation, or before Start assigns
            /// it.
            /// </summary>
            private IRDPCorrelator _rdpCorrelator;
            private const string dtFormat = "s";
            /// <summary>
            /// XPath filter limited to the Security-Auditing provider and event IDs 4624 and 4625.
            /// </summary>
            private const string queryAuditXML = "<QueryList>"
                     + "<Query Id=\"0\" Path=\"Security\">"
                     + "<Select Path=\"Security\">"
                     + "*[System[(Provider[@Name='Microsoft-Windows-Security-Auditing'] and (EventID=4625 or EventID=4624))]]"
                     + "</Select>"
                     + "</Query>"
                     + "</QueryList>";

            public bool CanRunInEnvironment
            {
                get
                {
                    var ver = Environment.OSVersion.Version;
                    // Any major version of 6 or above qualifies, whether or not the machine is a
                    // server.
                    return ver.Major >= 6;  //since we now support always returning result, and maybe not being a server, let's just check OS
                }
            }

            private void RecordObservationIfNotCoalesced(WinlogonDetectorObservation observation)
            {
                var coalesceVerdict = _coalescer.ShouldCoalesce(observation);
                if (coalesceVerdict == Coalesce.PreventNew)
                {
                    return;
                }

                _listener.RecordObservation(observation);
            }

            /// <summary>
            /// Runs inside _eventRecordSecurityBlock. Events whose IPAddress does not parse to IPv4
            /// are dropped here, including uncorrelated ones that still carry "-".
            /// </summary>
            private void HandleAuditEvent(AuditEvent2008 ers)
            {
                //Was everything legit?
                var ipAddress = IPInterning.TryParse(ers.IPAddress);
                if (ipAddress == null || ipAddress.AddressFamily != AddressFamily.InterNetwork)
                {
                    return;
                }

                var observation = new WinlogonDetectorObservation(ers);
                wLog2.IfLogging(() => wLog2.Debug(String.Format("Got audit event from {0} at {1:s}", observation.IPAddress, DateTime.UtcNow)));
                RecordObservationIfNotCoalesced(observation);
            }

            /// <summary>
            /// Runs inside _rdpActivityBlock; these observations come only from correlator verdicts
            /// that had no usable audit event.
            /// </summary>
            private void HandleRDPActivityEvent(AuditEventNotedRDPActivity obj)
            {
                var observation = new WinlogonDetectorObservation(obj);
                wLog2.IfLogging(() => wLog2.Debug(String.Format("Got RDP Activity event from {0} at {1:s}", observation.IPAddress, DateTime.UtcNow)));
                RecordObservationIfNotCoalesced(observation);
            }

            /// <summary>
            /// Runs on the watcher's thread for each matching record. It only parses and routes,
            /// leaving observation work to the dataflow blocks so the callback returns quickly.
            /// </summary>
            private void OnWatcherAuditOnEventRecordWritten(object sender, EventRecordWrittenEventArgs args)
            {
                if (args == null)
                {
                    wLog2.Error("args == null");
                    return;
                }

                var er = args.EventRecord;

                if (er == null)
                {
                    wLog2.Error(String.Format("No event record: {0}", args.EventException));
                    return;
                }

                // Kept outside the try so the catch can log the raw XML when parsing, rather than
                // ToXml, failed.
                string xml = null;
                try
                {
                    xml = er.ToXml();
                    var ers = new AuditEvent2008(xml);
                    wLog2.IfLogging(() => wLog2.Debug(String.Format("Got audit event from {0} at {1:s}", ers.IPAddress, DateTime.UtcNow)));
                    // Logon types 3, 8 and 10 with IP "-" have no usable source in the record
                    // itself, so the correlator is asked to find the remote address. Without a
                    // correlator they fall through to the security block, where the "-" address is
                    // dropped unless IPInterning.TryParse turns it into an IPv4 address.
                    if (_rdpCorrelator != null && ers.IPAddress == "-" && (ers.LogonType == 3 || ers.LogonType == 8 || ers.LogonType == 10))
                        _rdpCorrelator.AddEvent(ers);
                    else
                        PostEventRecordSecurity(ers);
                }
                catch (Exception ex)
                {
                    // Parse failures are logged at debug level and the record is dropped; nothing
                    // is rethrown into the watcher.
                    if (xml == null)
                        wLog2.Debug(String.Format("record parsing error {0} at {1:s}", ex, DateTime.UtcNow));
                    else
                        wLog2.Debug(String.Format("record parsing error on xml = {0} at {1:s}", xml, DateTime.UtcNow));
                }
            }

            /// <summary>
            /// Entry point for correlator callbacks and the watcher; Post returns without waiting
            /// for the handler to run.
            /// </summary>
            internal void PostEventRecordSecurity(AuditEvent2008 ers)
            {
                _eventRecordSecurityBlock.Post(ers);
            }

            internal void PostRDPActivity(AuditEventNotedRDPActivity rdp)
            {
                _rdpActivityBlock.Post(rdp);
            }

            /// <summary>
            /// Chooses the RDP correlator by OS version. Major version above 6 gets none; 6.2 and
            /// 6.3 use the event-log correlator unless RDPSpecialDetectorManager.Shared.Enabled
            /// forces the network-traffic one; 6.0 and 6.1 always use network traffic.
            /// </summary>
            private IRDPCorrelator MakeCorrelatorForOS()
            {
                var ver = Environment.OSVersion.Version;
                if (ver.Major > 6)  //don't know how to do this (a.k.a. "until Microsoft explains")
                    return null;
                if (ver.Major == 6 && ver.Minor > 1) //Win8+, with Microsoft-Windows-RemoteDesktopServices-RdpCoreTS/Operational
                {
                    // check if RDP special enabled, then do not use event log implementation
                    if (RDPSpecialDetectorManager.Shared.Enabled)
                    {
                        // Both correlators get this listener so their verdicts come back through
                        // the Note* methods below.
                        return new RDPCorrelator2008NetworkTraffic(this);
                    }
                    return new RDPCorrelator2012EventLog(this);
                }
                if (ver.Major == 6) //FOR THIS WE NEED network traffic, since there is no good query on the Security log (msft pls)
                    return new RDPCorrelator2008NetworkTraffic(this);
                return null;    // oops - naughty OS
            }

            /// <summary>
            /// The dataflow blocks are created before the watcher is enabled because the watcher
            /// callback posts into them right away. Cancelling the listener's token stops the
            /// blocks, the watcher and the correlator.
            /// </summary>
            public void Start(IDetectorObservationListener<WinlogonDetectorObservation> observationListener, WinlogonDetectorBundle.Coalescer coalescer)
            {
                _coalescer = coalescer;
                _listener = observationListener;
                var cancellationToken = _listener.CancellationToken;
                // MaxDegreeOfParallelism = 1 makes each block handle one item at a time, so
                // HandleAuditEvent never overlaps with itself.
                _eventRecordSecurityBlock = new ActionBlock<AuditEvent2008>(HandleAuditEvent, new ExecutionDataflowBlockOptions() { MaxDegreeOfParallelism = 1, CancellationToken = _listener.CancellationToken });
                _rdpActivityBlock = new ActionBlock<AuditEventNotedRDPActivity>(HandleRDPActivityEvent, new ExecutionDataflowBlockOptions() { MaxDegreeOfParallelism = 1, CancellationToken = _listener.CancellationToken });
                var watcherAudit = new EventLogWatcher(queryAudit);
                watcherAudit.EventRecordWritten += OnWatcherAuditOnEventRecordWritten;
                cancellationToken.Register(() =>
                {
                    watcherAudit.Enabled = false;
                    watcherAudit.EventRecordWritten -= OnWatcherAuditOnEventRecordWritten;
                });
                watcherAudit.Enabled = true;

                // The correlator is set after the watcher starts, so records arriving in between
                // take the direct path in OnWatcherAuditOnEventRecordWritten.
                var correlator = MakeCorrelatorForOS();
                if (correlator != null)
                {
                    _rdpCorrelator = correlator;
                    _rdpCorrelator.Start(cancellationToken);
                }
            }

            #region correlator support section
            /// <summary>
            /// Rejected or possible outcomes only produce a debug line; no observation is recorded
            /// for them.
            /// </summary>
            public void NoteRejectedPossibleFailed(DateTime timestamp, IPAddress address)
            {
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP rejected possible fail from {1}", timestamp.ToString(dtFormat), address)));
            }

            /// <summary>
            /// A failure with no matching audit event becomes a bare RDP activity observation, so
            /// the attempt is still counted even though user details are unknown.
            /// </summary>
            public void NoteKnownFailedLoginWithoutEvent(DateTime timestamp, IPAddress address)
            {
                var wasSuccess = false;
                PostRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP known failed login no event from {1}", timestamp.ToString(dtFormat), address)));
            }

            /// <summary>
            /// A possible success without an event is only logged and never recorded.
            /// </summary>
            public void NotePossibleSuccessfulLoginWithoutEvent(DateTime timestamp, IPAddress address)
            {
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP possible success login no event from {1}", timestamp.ToString(dtFormat), address)));
            }

            /// <summary>
            /// The "WithEvent" callbacks patch the audit event with the correlated address, time
            /// and outcome, queue it through the normal audit path (so IPv4 filtering and
            /// coalescing still apply), and return the same patched event to the correlator.
            /// </summary>
            public AuditEvent2008 NoteConfirmedPossibleFailedLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008)
            {
                var wasSuccess = false;
                event2008.PatchWithRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP confirmed possible failed login from {1} with: {2}", timestamp.ToString(dtFormat), address, event2008)));
                PostEventRecordSecurity(event2008);
                return event2008;
            }

            public AuditEvent2008 NoteKnownFailedLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008)
            {
                var wasSuccess = false;
                event2008.PatchWithRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP known failed login from {1} with: {2}", timestamp.ToString(dtFormat), address, event2008)));
                PostEventRecordSecurity(event2008);
                return event2008;
            }

            public AuditEvent2008 NoteKnownSuccessfulLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008)
            {
                var wasSuccess = true;
                event2008.PatchWithRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP known success login from {1} with: {2}", timestamp.ToString(dtFormat), address, event2008)));
                PostEventRecordSecurity(event2008);
                return event2008;
            }

            /// <summary>
            /// Returns one event when the candidates can be taken as one user: a single candidate,
            /// or several that all share Domain\User, e.g. CORP\alice twice gives the first one. A
            /// null or empty list, or mixed users, gives null.
            /// </summary>
            private AuditEvent2008 PickOneIfAllMatchInUserDetails(IList<AuditEvent2008> eventCandidates)
            {
                if (eventCandidates == null)
                    return null;

                if (eventCandidates.Count == 1)
                    return eventCandidates[0];

                // Domain and user name are joined case-sensitively, so "CORP\Alice" and
                // "corp\alice" count as different users.
                var uniqueCandidateUsers = eventCandidates.Select(ae => ae.TargetDomainName + @"\" + ae.TargetUserName).Distinct().ToArray();
                if (uniqueCandidateUsers.Length == 1)
                    return eventCandidates[0];

                return null;
            }

            /// <summary>
            /// The "TooManyEvents" callbacks fall back to the matching single-event callback when
            /// PickOneIfAllMatchInUserDetails resolves one user. Otherwise they record only the
            /// bare RDP outcome and return null to the correlator.
            /// </summary>
            public AuditEvent2008 NoteConfirmedPossibleFailedLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates)
            {
                var ev = PickOneIfAllMatchInUserDetails(eventCandidates);
                if (ev != null)
                    return NoteConfirmedPossibleFailedLoginWithEvent(timestamp, address, ev);
                var wasSuccess = false;
                PostRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP confirmed possible failed login from {1} with too many events to determine: {2}", timestamp.ToString(dtFormat), address, String.Join("; ", eventCandidates.Select(a => String.Format("\t{0}", a))))));
                return null;
            }

            public AuditEvent2008 NoteKnownFailedLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates)
            {
                var ev = PickOneIfAllMatchInUserDetails(eventCandidates);
                if (ev != null)
                    return NoteKnownFailedLoginWithEvent(timestamp, address, ev);
                var wasSuccess = false;
                PostRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP known failed login from {1} with too many events to determine: {2}", timestamp.ToString(dtFormat), address, String.Join("; ", eventCandidates.Select(a => String.Format("\t{0}", a))))));
                return null;
            }

            public AuditEvent2008 NoteKnownSuccessfulLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates)
            {
                var ev = PickOneIfAllMatchInUserDetails(eventCandidates);
                if (ev != null)
                    return NoteKnownSuccessfulLoginWithEvent(timestamp, address, ev);
                var wasSuccess = true;
                PostRDPActivity(new AuditEventNotedRDPActivity(address, timestamp, wasSuccess));
                wLog2.IfLogging(() => wLog2.Debug(String.Format("[{0}] RDP known success login from {1} with too many events to determine: {2}", timestamp.ToString(dtFormat), address, String.Join("; ", eventCandidates.Select(a => String.Format("\t{0}", a))))));
                return null;
            }
            #endregion correlator support section
        }

        /// <summary>
        /// Filter part of a detector rule; the other rule fields come from BaseRule. Every filter
        /// left null or empty matches everything.
        /// </summary>
        public class WinlogonDetectorRule : BaseRule
        {
            [ExtraInfo("Status", "status")]
            public long? Status { get; set; }

            [ExtraInfo("Sub status", "subStatus")]
            public long? SubStatus { get; set; }

            private string[] _accounts;

            [ExtraInfo("Accounts", "accounts")]
            public string[] Accounts
            {
                get
                {
                    return _accounts;
                }

                set
                {
                    // Values are stored lowercased so RuleMatchesObservation can compare them with
                    // the lowercased observation account; every element must be non-null.
                    _accounts = value == null ? null : value.Select(str => str.ToLowerInvariant()).ToArray();
                }
            }

            private string[] _domains;

            [ExtraInfo("Domains", "domains")]
            public string[] Domains
            {
                get
                {
                    return _domains;
                }
                set
                {
                    // Lowercased on assignment for the same case-insensitive matching as Accounts.
                    _domains = value == null ? null : value.Select(str => str.ToLowerInvariant()).ToArray();
                }
            }

            /// <summary>
            /// Compared as exact numbers against the observation's logon type, with no
            /// normalisation.
            /// </summary>
            [ExtraInfo("Logon types", "logonTypes")]
            public long[] LogonTypes { get; set; }
        }

        /// <summary>
        /// Both listeners are built up front, but StartAppropriateListener starts at most one of
        /// them.
        /// </summary>
        private readonly Listener2003 _listener2003 = new Listener2003();
        private readonly Listener2008 _listener2008 = new Listener2008();

        /// <summary>
        /// Verdict from Coalescer.ShouldCoalesce: PreventNew suppresses the observation, AllowNew
        /// lets the listener record it.
        /// </summary>
        private enum Coalesce
        {
            PreventNew = 0,
            AllowNew = 1
        }

        /// <summary>
        /// Logon type numbers with a localized label; FormatWindowsLogonType checks this table,
        /// while GetLogonType repeats the same numbers in a switch.
        /// </summary>
        private static readonly Dictionary<long, string> _knownLogonTypes = new Dictionary<long, string>()
        {
            {2, labels.LogonDetector_LogonType2},
            {3, labels.LogonDetector_LogonType3},
            {4, labels.LogonDetector_LogonType4},
            {5, labels.LogonDetector_LogonType5},
            {7, labels.LogonDetector_LogonType7},
            {8, labels.LogonDetector_LogonType8},
            {9, labels.LogonDetector_LogonType9},
            {10, labels.LogonDetector_LogonType10},
            {11, labels.LogonDetector_LogonType11}
        };

        /// <summary>
        /// Starts false, so coalescing stays off until SetDetectorSettings pushes a value. Each
        /// Coalescer subscribes to it and receives its current value at once.
        /// </summary>
        private BehaviorSubject<bool> _coalesceWinlogonNetworkSuccess = new BehaviorSubject<bool>(false);

        public WinlogonDetectorBundle()
        {
        }

        /// <summary>
        /// Takes no action; the detector needs no files from the folder.
        /// </summary>
        public void UseLocation(string pathToDetectorFolder)
        {
        }

        /// <summary>
        /// Null gives an empty string, a known type gives the number, a tab and its label (e.g. 3
        /// gives "3\t" plus the type-3 label), and an unknown type such as 6 gives the number
        /// followed by the LogonTypeNum label.
        /// </summary>
        public static string FormatWindowsLogonType(long? logonType)
        {
            if (!logonType.HasValue)
                return String.Empty;
            var lt = logonType.Value;
            string whichLogonType;
            if(!_knownLogonTypes.TryGetValue(lt, out whichLogonType))
                return lt + labels.LogonDetector_LogonTypeNum;
            return lt + "\t" + whichLogonType;
        }

        public string UsageWarning
        {
            get
            {
                return null;
            }
        }

        public string FriendlyDetectorName
        {
            get
            {
                return labels.LogonDetector_TypeName;
            }
        }

        /// <summary>
        /// Returns one enabled rule with priority 1, a 30-minute window, an occurrence count of 5
        /// and a two-hour lockout. It sets no accounts, domains, logon types or status, so
        /// RuleMatchesObservation matches it against every observation.
        /// </summary>
        public WinlogonDetectorRule[] GetDefaultRules()
        {
            var failedLogonRateRule = new WinlogonDetectorRule
            {
                Name = labels.LogonDetector_Rule_Name,
                Priority = 1,
                IsEnabled = true,
                TriggerWindow = TimeSpan.FromMinutes(30),
                OccurrencesCount = 5,
                LockoutDuration = TimeSpan.FromHours(2)
            };

            return new[] { failedLogonRateRule };
        }

        public string DetectorType
        {
            get
            {
                return Constants.WinlogonDetector;
            }
        }

        public string ObservationType
        {
            get
            {
                return Constants.WinlogonObservation;
            }
        }

        /// <summary>
        /// Only fields that carry a value are emitted, so the array may hold zero to three pairs in
        /// the order domain, IP:port, logon type.
        /// </summary>
        public KeyValuePair<string, string>[] FormatObservationInfo(WinlogonDetectorObservation observation)
        {
            var toReturn = new List<KeyValuePair<string, string>>();
            var domain = observation.DomainName;
            if (!String.IsNullOrWhiteSpace(domain))
                toReturn.Add(new KeyValuePair<string, string>(labels.ObservationInfoDomain, domain));
            var ipPort = observation.IPPort;
            if (!String.IsNullOrWhiteSpace(ipPort))
                toReturn.Add(new KeyValuePair<string, string>(labels.ObservationInfoIPPort, ipPort));
            var logonType = observation.LogonType;
            if (logonType.HasValue)
                toReturn.Add(new KeyValuePair<string, string>(labels.ObservationInfoLogonType, logonType.Value.ToString()));
            return toReturn.ToArray();
        }

        public string UserOrOtherOriginDescription(WinlogonDetectorObservation observation)
        {
            return FormatCompositeAccountName(observation);
        }

        /// <summary>
        /// Unlike FormatObservationInfo, each of the three keys is always emitted, with a null
        /// value when the filter is unset, so the output always holds three pairs.
        /// </summary>
        public KeyValuePair<string, string>[] FormatRuleInfo(WinlogonDetectorRule rule)
        {
            var toReturn = new List<KeyValuePair<string, string>>();

            var logonTypes = rule.LogonTypes;
            if (logonTypes != null)
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Logon_Types, String.Join(", ", logonTypes.Select(lo => "" + lo))));
            else
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Logon_Types, null));

            var accounts = rule.Accounts;
            if (accounts != null)
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Accounts, String.Join(", ", accounts)));
            else
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Accounts, null));

            var domains = rule.Domains;
            if (domains != null)
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Domains, String.Join(", ", domains)));
            else
                toReturn.Add(new KeyValuePair<string, string>(labels.Rule_Info_Domains, null));

            return toReturn.ToArray();
        }

        /// <summary>
        /// The domain prefix is omitted when blank, e.g. "CORP" and "bob" give "CORP\bob" while an
        /// empty domain gives "bob".
        /// </summary>
        public string FormatCompositeAccountName(WinlogonDetectorObservation observation)
        {
            var domain = observation.DomainName;
            return (String.IsNullOrWhiteSpace(domain) ? String.Empty : domain + @"\") + observation.User;
        }

        /// <summary>
        /// Null gives the "any logon" label. A known type gives only its label with no number, and
        /// an unknown value such as 6 gives "6 – ".
        /// </summary>
        public static string GetLogonType(long? logonTypeNumber)
        {
            var logonType = !logonTypeNumber.HasValue ? labels.LogonDetector_Type_Any_Logon : "" + logonTypeNumber.Value + " – ";
            // GetValueOrDefault turns null into 0, which no case handles, so the "any logon" label
            // survives.
            switch (logonTypeNumber.GetValueOrDefault())
            {
                case 2:
                    logonType = labels.LogonDetector_LogonType2;
                    break;
                case 3:
                    logonType = labels.LogonDetector_LogonType3;
                    break;
                case 4:
                    logonType = labels.LogonDetector_LogonType4;
                    break;
                case 5:
                    logonType = labels.LogonDetector_LogonType5;
                    break;
                case 7:
                    logonType = labels.LogonDetector_LogonType7;
                    break;
                case 8:
                    logonType = labels.LogonDetector_LogonType8;
                    break;
                case 9:
                    logonType = labels.LogonDetector_LogonType9;
                    break;
                case 10:
                    logonType = labels.LogonDetector_LogonType10;
                    break;
                case 11:
                    logonType = labels.LogonDetector_LogonType11;
                    break;
            }

            return logonType;
        }

        public string GetAccessReportFormattedExtra(WinlogonDetectorObservation observation)
        {
            return GetLogonType(observation.LogonType);
        }

        /// <summary>
        /// A disabled rule never matches. Otherwise all five filters must pass. An empty or null
        /// domain, account or logon-type filter passes anything, but a non-empty filter fails when
        /// the observation lacks that value.
        /// </summary>
        public bool RuleMatchesObservation(WinlogonDetectorRule rule, WinlogonDetectorObservation observation)
        {
            if (!rule.IsEnabled)
                return false;
            var ruleDomains = rule.Domains;
            var obsDomain = observation.DomainName;
            var ruleAccounts = rule.Accounts;
            var obsAccount = observation.User;
            var ruleLogonTypes = rule.LogonTypes;
            var obsLogonType = observation.LogonType;
            var ruleStatus = rule.Status;
            var obsStatus = observation.Status;
            var ruleSubStatus = rule.SubStatus;
            var obsSubStatus = observation.SubStatus;
            // Rule domains were lowercased on assignment, so lowercasing the observation makes the
            // comparison case-insensitive, e.g. rule "Corp" matches observation "CORP".
            bool domainMatched = ruleDomains == null || !ruleDomains.Any() || (!String.IsNullOrWhiteSpace(obsDomain) && ruleDomains.Contains(obsDomain.ToLowerInvariant()));
            bool accountMatched = ruleAccounts == null || !ruleAccounts.Any() || (!String.IsNullOrWhiteSpace(obsAccount) && ruleAccounts.Contains(obsAccount.ToLowerInvariant()));
            bool logonTypeMatched = ruleLogonTypes == null || !ruleLogonTypes.Any() || (obsLogonType.HasValue && ruleLogonTypes.Contains(obsLogonType.Value));
            // Nullable comparison: a rule status of 0xC000006D matches only that exact observation
            // status, and a null observation status never matches a set rule status.
            bool statusMatched = !ruleStatus.HasValue || ruleStatus == obsStatus;
            bool substatusMatched = !ruleSubStatus.HasValue || ruleSubStatus == obsSubStatus;

            if (domainMatched && accountMatched && logonTypeMatched && statusMatched && substatusMatched)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Available when either listener accepts the OS version, which mirrors the choice made in
        /// StartAppropriateListener.
        /// </summary>
        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get
            {
                var available = _listener2008.CanRunInEnvironment || _listener2003.CanRunInEnvironment;
                if (!available)
                    return ProviderAvailabilityResult.IsUnavailableBecause("available only on Win2003 or later.");
                return ProviderAvailabilityResult.IsAvailable;
            }
        }

        /// <summary>
        /// Listener2008 is preferred. When neither listener accepts the OS version, nothing is
        /// started and no observations are produced. Each start gets a fresh Coalescer tied to the
        /// shared settings subject.
        /// </summary>
        public void StartAppropriateListener(IDetectorObservationListener<WinlogonDetectorObservation> listener)
        {
            if (_listener2008.CanRunInEnvironment)
                _listener2008.Start(listener, new Coalescer(_coalesceWinlogonNetworkSuccess));
            else if (_listener2003.CanRunInEnvironment)
                _listener2003.Start(listener, new Coalescer(_coalesceWinlogonNetworkSuccess));
        }

        private const bool _fakeDDOSTest = false;
        private System.Threading.Timer _fakeDDOSTimer = null;
        private Random _fakeDDOSRandom = new Random();
        private readonly static TimeSpan _fakeDDOSTestInterval = TimeSpan.FromMilliseconds(1400);

        private void StartFakeDDOSTest(IDetectorObservationListener<WinlogonDetectorObservation> listener)
        {
            _fakeDDOSTimer = new System.Threading.Timer(ProvideNewFakeDDOSEvent, listener, _fakeDDOSTestInterval, _fakeDDOSTestInterval);
        }

        private void ProvideNewFakeDDOSEvent(object state)
        {
            var listener = (IDetectorObservationListener<WinlogonDetectorObservation>)state;
            var machine = "OBVILIN-10";
            var now = DateTime.UtcNow;
            if (now.Minute % 3 != 0)
                return;
            var randomIps = new string[] { "10.12.3.4", "10.4.3.2" };
            var @in = String.Format("\"{0}\",\"1.0.0.{1}\",-,-,53740,32840,-,0,0,0,0,5,0,-,0,-,{2},{2},-,-,-,-,-,-,-", randomIps[_fakeDDOSRandom.Next(0, randomIps.Length)], _fakeDDOSRandom.Next(1, 8), _fakeDDOSRandom.Next(1, 250));
            var xmlstr = "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><Provider Name=\"Microsoft-Windows-Security-Auditing\" Guid=\"{54849625-5478-4994-A5BA-3E3B0328C30D}\" /><EventID>4624</EventID><Version>1</Version><Level>0</Level><Task>12544</Task><Opcode>0</Opcode><Keywords>0x8020000000000000</Keywords><TimeCreated SystemTime=\"" + DateTime.UtcNow.ToString("o") + "\" /><EventRecordID>2480535</EventRecordID><Correlation ActivityID=\"{65B1C7D4-AAD1-0001-E7C7-B165D1AAD101}\" /><Execution ProcessID=\"1120\" ThreadID=\"1408\" /><Channel>Security</Channel><Computer>" + machine + "</Computer><Security /></System><EventData>" + @in + "</EventData></Event>";
            var evt = new Obvilin.ClientCommon.Core.AuditEvent2008(xmlstr);
            listener.RecordObservation(new WinlogonDetectorObservation(evt));
        }

        /// <summary>
        /// Treats the later observation as a duplicate when the earlier timestamp is less than one
        /// second before it (or after it) and domain and user are equal by case-sensitive string
        /// equality. Example: earlier 12:00:00.5 and later 12:00:01.2 give 12:00:00.5 &gt;
        /// 12:00:00.2, so the later one is ignored.
        /// </summary>
        public bool IsIgnorableDuplicate(WinlogonDetectorObservation earlierObservation, WinlogonDetectorObservation laterObservation)
        {
            if (earlierObservation.UTCTimestamp > laterObservation.UTCTimestamp.AddSeconds(-1) &&
                earlierObservation.DomainName == laterObservation.DomainName && earlierObservation.User == laterObservation.User)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Successful anonymous logons are ignored, while failed ones still count. User must be
        /// non-null because Equals is called on it.
        /// </summary>
        public bool IsIgnorableOtherReason(WinlogonDetectorObservation observation)
        {
            if (observation.User.Equals("ANONYMOUS LOGON", StringComparison.OrdinalIgnoreCase) && observation.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts listening right away; call SetDetectorSettings first if coalescing should apply
        /// from the first event, since the flag otherwise starts false.
        /// </summary>
        public void StartObserver(IDetectorObservationListener<WinlogonDetectorObservation> observationListener)
        {
            StartAppropriateListener(observationListener);
        }

        public void SetDetectorSettings(IObservable<bool> coalesceWinlogonNetworkSuccess)
        {
            // The subject forwards every value from the given observable to each Coalescer
            // subscribed to it, including Coalescers created before this call.
            coalesceWinlogonNetworkSuccess.Subscribe(_coalesceWinlogonNetworkSuccess);
        }
    }
}
