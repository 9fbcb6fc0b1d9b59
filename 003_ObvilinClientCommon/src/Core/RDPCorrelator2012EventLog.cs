/*
 * Correlates Remote Desktop connection events from the RdpCoreTS operational log with separately
 * supplied audit logon events, and reports connection outcomes to an IRDPCorrelatorResponse. Start
 * enables an EventLogWatcher whose callback turns accepted-connection (131) and login-failed (140)
 * records into sessions, each keyed by a fresh GUID and given a pairing job that becomes due a few
 * seconds later. Audit events reach a WinlogonEventsForRDPPairing store through AddEvent. A
 * RepeatingTask that runs on a SerializedTaskQueue executes PairingLogic, which takes due jobs,
 * looks up the closest audit events by time and reports a verdict. Cancelling the token passed to
 * Start stops the watcher and makes PairingLogic do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obvilin.ClientCommon.Core
{
    // ReSharper disable InconsistentNaming
    class RDPCorrelator2012EventLog : IRDPCorrelator
    {
        private const string queryRDSXML = "<QueryList><Query Id=\"0\" Path=\"Microsoft-Windows-RemoteDesktopServices-RdpCoreTS/Operational\"><Select Path=\"Microsoft-Windows-RemoteDesktopServices-RdpCoreTS/Operational\">*[System[Provider[@Name='Microsoft-Windows-RemoteDesktopServices-RdpCoreTS']]]</Select></Query></QueryList>";

        private const bool _useTimer = false;

        // Tuning to your taste... :
        private static readonly TimeSpan pairingInterval = TimeSpan.FromMilliseconds(800);
        /// <summary>
        /// Passing -1 ms as the period to Timer.Change disables periodic signalling, so each Change
        /// call in TimerDoPairing schedules a single callback.
        /// </summary>
        private static readonly TimeSpan noRepeatInterval = TimeSpan.FromMilliseconds(-1);      // infinity
        private const int eventID131AcceptedConnectionFromClient = 131;
        private const int eventID140LoginFailed = 140;
        private const int eventID132ChannelHasBeenConnected = 132;
        private const int eventID102ServerHasTerminatedRDPConnection = 102;

        /// <summary>
        /// Counts sessions added through AddToStates; every 30th addition triggers a cleanup pass.
        /// </summary>
        private int _stateCounter;

        /// <summary>
        /// This is the query _watcherRDS subscribes to; its log path and filter text both come from
        /// Strings.
        /// </summary>
        private readonly EventLogQuery _queryRDS = new EventLogQuery(Strings.Get.path_Microsoft_Windows_RemoteDesktopServices_RdpCoreTS_Operational, PathType.LogName, Strings.Get.QueryString_RDS_RdpCoreTS);

        /// <summary>
        /// Sessions keyed by the GUID generated when their event was seen; the same GUID keys the
        /// session's job in _pairingJobs.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RDPConnectionSession> _correlationToState = new ConcurrentDictionary<Guid, RDPConnectionSession>();
        /// <summary>
        /// Jobs that are still waiting to be paired; PairingLogic removes each one once its
        /// NotBefore time has passed.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, PairingJob> _pairingJobs = new ConcurrentDictionary<Guid, PairingJob>();
        /// <summary>
        /// Collects audit events supplied through AddEvent and answers the closest-event lookups
        /// made by PairingLogic.
        /// </summary>
        private readonly WinlogonEventsForRDPPairing _forPairing = new WinlogonEventsForRDPPairing();
        /// <summary>
        /// Starts as true, so PairingLogic returns at once until Start clears it; token
        /// cancellation sets it back to true.
        /// </summary>
        private bool _cancelled = true;
        
        private EventLogWatcher _watcherRDS;

        private static Regex _ipFromClientIP = new Regex(@"^'?(?:::[Ff]{4}:)?(?<ipaddress>[^']+)'?$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Receives every reported verdict, and for paired outcomes it returns the audit event that
        /// is then marked as used.
        /// </summary>
        private readonly IRDPCorrelatorResponse _correlatorResponse;

        private Timer _pairingTimer;
        private readonly SerializedTaskQueue _serializedTaskQueue;
        private readonly RepeatingTask _pairingRepeatingTask;
        
        /// <summary>
        /// The repeating task gets the pairing interval (800 ms), the pairing callback and the same
        /// serialized queue that PairingLogicRepeatingTask later runs on. SetNeedsToRun calls
        /// elsewhere signal it that pairing work is pending.
        /// </summary>
        public RDPCorrelator2012EventLog(IRDPCorrelatorResponse correlatorResponse)
        {
            _correlatorResponse = correlatorResponse;
            _serializedTaskQueue = new SerializedTaskQueue();

            _pairingRepeatingTask = new RepeatingTask(Strings.Get.RepeatingTask_RDPCorrelator2012EventLog_pairing, pairingInterval,
                                                      PairingLogicRepeatingTask, null,
                                                      needsToRunInitially: true,
                                                      serializedTaskQueue: _serializedTaskQueue);
        }

        /// <summary>
        /// Stores or overwrites the session under its CorrelationID and requests a pairing run. On
        /// the 30th, 60th, 90th and later multiples of 30 additions, it drops sessions whose
        /// TouchedUTC is more than two minutes old. Interlocked keeps the count exact if watcher
        /// callbacks overlap.
        /// </summary>
        private void AddToStates(RDPConnectionSession newSession)
        {
            _correlationToState[newSession.CorrelationID] = newSession;
            _pairingRepeatingTask.SetNeedsToRun();

            int stateCounter = Interlocked.Increment(ref _stateCounter);
            if (stateCounter % 30 == 0)
            {
                // Clean up old/stale items to avoid possible memory leak...
                DateTime removeIfOlderThan = DateTime.UtcNow.AddMinutes(-2);
                ConcurrentDictionaryCleaning.CleanOutBasedOnValueCheck(_correlationToState,
                                                                      state => state.TouchedUTC < removeIfOlderThan,
                                                                      state => state.CorrelationID);
            }
        }

        /// <summary>
        /// The flag is cleared before the watcher is enabled, so pairing can proceed as soon as
        /// events arrive. If the token is already cancelled, Register runs the teardown callback
        /// immediately, which disables the watcher again.
        /// </summary>
        public void Start(CancellationToken token)
        {
            _cancelled = false;

            // Prepare for generic RDS messages

            _watcherRDS = new EventLogWatcher(_queryRDS);
            _watcherRDS.EventRecordWritten += WatcherRdsOnEventRecordWritten;
            _watcherRDS.Enabled = true;

            token.Register(() =>
                               {
                                   _cancelled = true;
                                   _watcherRDS.Enabled = false;
                                   _watcherRDS.EventRecordWritten -= WatcherRdsOnEventRecordWritten;
                               });
        }


        /// <summary>
        /// Returns null when the text does not match the pattern; otherwise it returns whatever
        /// IPInterning.TryParse gives for the captured address.
        /// </summary>
        private IPAddress TryParseClientIP(string clientIP)
        {
            Match m = _ipFromClientIP.Match(clientIP);

            if (m.Success)
                return IPInterning.TryParse(m.Groups["ipaddress"].Value);

            return null;
        }

        /// <summary>
        /// Handles one watcher notification. A record that is null or has no TimeCreated is
        /// dropped, and any attached exception is logged. Records with id 131 or 140 each create a
        /// session and a pairing job; all other ids are only logged.
        /// </summary>
        private void WatcherRdsOnEventRecordWritten(object sender, EventRecordWrittenEventArgs eventRecordWrittenEventArgs)
        {
            EventRecord eventRecord = eventRecordWrittenEventArgs.EventRecord;

            if (eventRecord == null || eventRecord.TimeCreated == null)
            {
                if (eventRecordWrittenEventArgs.EventException != null)
                    wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_WatcherRDS_event_exception, eventRecordWrittenEventArgs.EventException, DateTime.UtcNow), wLog2.EventKind.Error);
                return;
            }

            wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_WatcherRDS_event, eventRecord.Id, eventRecord.ActivityId, eventRecord.RelatedActivityId));

            if (eventRecord.Id == eventID131AcceptedConnectionFromClient)
            {
                // A fresh GUID per event, so two records from the same client become two
                // independent sessions.
                Guid guid = Guid.NewGuid();

                string xml = eventRecord.ToXml();
                XElement z = XElement.Parse(xml);

                XNamespace ns = XNamespace.Get(Strings.Get.XML_EventNamespace);
                // Builds a name-to-value map from the EventData Data elements. ToDictionary throws
                // if two elements share a name, and the indexer below throws KeyNotFoundException
                // if the client IP field is absent.
                Dictionary<string, string> eventData = z.Element(ns + Strings.Get.XML_EventElement_EventData).Elements(ns + Strings.Get.XML_EventElement_Data).ToDictionary(
                    xxe => xxe.Attribute(Strings.Get.XML_EventElement_EventData_Data_propertyname).Value,
                    xxe => xxe.Value);
                string clientIP = eventData[Strings.Get.clientIpKey];
                var ipAddress = TryParseClientIP(clientIP);
                // Only IPv4 and IPv6 addresses create a session; anything else ends handling
                // without a job.
                if (ipAddress == null || (ipAddress.AddressFamily != AddressFamily.InterNetwork && ipAddress.AddressFamily != AddressFamily.InterNetworkV6))
                    return;

                var session = new RDPConnectionSession(ipAddress, guid, eventRecord.TimeCreated.Value);
                AddToStates(session);
                // The job becomes due three seconds after the event is handled, measured in local
                // time just as PairingLogic measures it. For example, handling at 10:00:00 gives a
                // due time of 10:00:03, which leaves time for audit events to arrive through
                // AddEvent.
                _pairingJobs[guid] = new PairingJob(session, DateTime.Now.AddSeconds(3));

                _pairingRepeatingTask.SetNeedsToRun();
            }
            if (eventRecord.Id == eventID140LoginFailed)
            {
                Guid guid = Guid.NewGuid();

                string xml = eventRecord.ToXml();
                XElement z = XElement.Parse(xml);

                XNamespace ns = XNamespace.Get(Strings.Get.XML_EventNamespace);
                Dictionary<string, string> eventData = z.Element(ns + Strings.Get.XML_EventElement_EventData).Elements(ns + Strings.Get.XML_EventElement_Data).ToDictionary(
                    xxe => xxe.Attribute(Strings.Get.XML_EventElement_EventData_Data_propertyname).Value,
                    xxe => xxe.Value);
                // This address is read from a different field and parsed directly, without the
                // quote and mapped-prefix stripping that TryParseClientIP applies.
                string rdgClientIP = eventData[Strings.Get.rdgIpKey];
                var ipAddress = IPInterning.TryParse(rdgClientIP);
                if (ipAddress == null || (ipAddress.AddressFamily != AddressFamily.InterNetwork && ipAddress.AddressFamily != AddressFamily.InterNetworkV6))
                    return;

                var session = new RDPConnectionSession(ipAddress, guid, eventRecord.TimeCreated.Value);
                // Marks the session as a known failure at the event time, so PairingLogic will
                // take the KnownFailed branch for it.
                session.SetKnownFailed(eventRecord.TimeCreated.Value);
                AddToStates(session);
                // A shorter one-second wait than for 131, because the failure itself is already
                // known.
                _pairingJobs[guid] = new PairingJob(session, DateTime.Now.AddSeconds(1));

                _pairingRepeatingTask.SetNeedsToRun();
            }
        }


        /// <summary>
        /// Formats a time in round-trip form with its Kind, then appends its UTC or local
        /// conversion. A Local value gets only the UTC form, a Utc value only the local form, and
        /// an Unspecified value gets both. A trailing space separates the result from the following
        /// text.
        /// </summary>
        private static string LoggableDate(DateTime dt)
        {
            string b = string.Format("{0:O} ({1})", dt, dt.Kind);
            if (dt.Kind != DateTimeKind.Utc)
                b += string.Format(" / UTC {0:O}", dt.ToUniversalTime());
            if (dt.Kind != DateTimeKind.Local)
                b += string.Format(" / LOCAL {0:O}", dt.ToLocalTime());
            b += " ";
            return b;
        }
        
        // ReSharper disable once UnusedMember.Local
        private void TimerDoPairing(object unusedTimerState)
        {
            if (PairingLogic())
                return;
            _pairingTimer.Change(pairingInterval, noRepeatInterval);
        }

        /// <summary>
        /// Runs PairingLogic as brief work on the shared serialized queue; its boolean result is
        /// ignored here.
        /// </summary>
        private Task PairingLogicRepeatingTask()
        {
            return _serializedTaskQueue.RunBrief(Strings.Get.RepeatingTask_RDPCorrelator2012EventLog_pairing_code, () =>
                {
                    PairingLogic();
                });
        }

        /// <summary>
        /// Returns true only when cancelled; otherwise it processes jobs and returns false. It
        /// works on a ToArray snapshot, so jobs added during the loop wait for the next run.
        /// </summary>
        private bool PairingLogic()
        {
            if (_cancelled)
                return true;

            KeyValuePair<Guid, PairingJob>[] pairingJobs = _pairingJobs.ToArray();
            DateTime now = DateTime.Now;
            foreach (var pairingJobKVP in pairingJobs)
            {
                // waiting that log messages appear from the RDS audit log

                PairingJob job = pairingJobKVP.Value;

                wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_forjob, pairingJobKVP.Key, pairingJobKVP.Value)); });
                
                // A job that is not yet due stays in the dictionary, and another run is requested
                // so it is checked again later.
                if (job.NotBefore > now)
                {
                    wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_TooEarly)); });
                    _pairingRepeatingTask.SetNeedsToRun();
                    continue;
                }

                PairingJob removedJob;
                // The job is removed before pairing is attempted, so each job gets one attempt
                // whatever the outcome, including when a later branch throws.
                _pairingJobs.TryRemove(pairingJobKVP.Key, out removedJob);

                wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Removed_and_Continuing)); });

                RDPConnectionSession state = job.Session;

                // When DefiniteOn is unset, the session's Started time is used, and useCreated
                // tells GetClosestEvent which kind of timestamp it is matching against.
                bool useCreated = (state.DefiniteOn == null);
                DateTime timestamp = useCreated ? state.Started : state.DefiniteOn.Value;
                // Only a PossibleSucceeded session looks for a success event; every other verdict
                // searches for failures.
                bool lookingForSuccess = state.Verdict == RDPConnectionVerdict.PossibleSucceeded;

                var closestEvents = _forPairing.GetClosestEvent(timestamp, lookingForSuccess, useCreated);

                wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Asked, state, LoggableDate(timestamp), lookingForSuccess ? Strings.Get.PairingLookingForSuccess : Strings.Get.PairingLookingForFailure)); });

                AuditEvent2008 result;
                // The outer switch chooses by how many audit events matched, and the inner one by
                // the session's verdict. An Unknown verdict is only logged in all three cases, and
                // any unlisted enum value throws ArgumentOutOfRangeException out of PairingLogic.
                switch (closestEvents.Outcome)
                {
                    // No matching audit event: the outcome is reported by time and IP address
                    // alone, and nothing is marked as used.
                    case ClosestEventOutcome.None:
                        switch (state.Verdict)
                        {
                            case RDPConnectionVerdict.Unknown: wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown2, state)); }); break;
                            case RDPConnectionVerdict.FailedOrCancelled: _correlatorResponse.NoteRejectedPossibleFailed(timestamp, state.IPAddress); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_fail_no_event, state)); }); break;
                            case RDPConnectionVerdict.KnownFailed: _correlatorResponse.NoteKnownFailedLoginWithoutEvent(timestamp, state.IPAddress); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_failure, state)); }); break;
                            case RDPConnectionVerdict.PossibleSucceeded: _correlatorResponse.NotePossibleSuccessfulLoginWithoutEvent(timestamp, state.IPAddress); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_assumed_success_no_event, state)); }); break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                        break;
                    // Exactly one match: the reporting call returns the event it attributes the
                    // outcome to, and that returned event is marked as used in the store.
                    case ClosestEventOutcome.Single:
                        var closest = closestEvents.Events[0];
                        switch (state.Verdict)
                        {
                            case RDPConnectionVerdict.Unknown: wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown1, state, closest)); }); break;
                            case RDPConnectionVerdict.FailedOrCancelled: result = _correlatorResponse.NoteConfirmedPossibleFailedLoginWithEvent(timestamp, state.IPAddress, closest); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_single, state, closest.TargetDomainName, closest.TargetUserName)); }); break;
                            case RDPConnectionVerdict.KnownFailed: result = _correlatorResponse.NoteKnownFailedLoginWithEvent(timestamp, state.IPAddress, closest); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_single, state, closest.TargetDomainName, closest.TargetUserName)); }); break;
                            case RDPConnectionVerdict.PossibleSucceeded: result = _correlatorResponse.NoteKnownSuccessfulLoginWithEvent(timestamp, state.IPAddress, closest); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_single, state, closest.TargetDomainName, closest.TargetUserName)); }); break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                        break;
                    // Several matches: the full list goes to the response, and whatever event it
                    // returns is marked as used.
                    case ClosestEventOutcome.Many:
                        switch (state.Verdict)
                        {
                            case RDPConnectionVerdict.Unknown: wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3, state, string.Join(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3_separator, closestEvents.Events.Select(e => e.ToString())))); }); break;
                            case RDPConnectionVerdict.FailedOrCancelled: result = _correlatorResponse.NoteConfirmedPossibleFailedLoginWithTooManyEvents(timestamp, state.IPAddress, closestEvents.Events); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_with_many, state)); }); break;
                            case RDPConnectionVerdict.KnownFailed: result = _correlatorResponse.NoteKnownFailedLoginWithTooManyEvents(timestamp, state.IPAddress, closestEvents.Events); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_many, state)); }); break;
                            case RDPConnectionVerdict.PossibleSucceeded: result = _correlatorResponse.NoteKnownSuccessfulLoginWithTooManyEvents(timestamp, state.IPAddress, closestEvents.Events); _forPairing.MarkEventAsUsed(result); wLog2.IfLogging(() => { wLog2.Log(string.Format(Strings.Get.wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_many, state)); }); break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return false;
        }
        
        /// <summary>
        /// Stores the audit event and requests a pairing run, so any waiting jobs that are due can
        /// be matched against it.
        /// </summary>
        public void AddEvent(AuditEvent2008 auditEvent2008)
        {
            _forPairing.AddEvent(auditEvent2008);
            _pairingRepeatingTask.SetNeedsToRun();
        }
    }
    // ReSharper restore InconsistentNaming
}
