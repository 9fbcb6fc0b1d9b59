/*
 * Pairs RDP login detections with Windows logon audit events and reports each pairing outcome to
 * an IRDPCorrelatorResponse. Detections arrive through the shared detector's login observable once
 * Start has run. Each one becomes a connection session held as a pairing job that is not due until
 * one second after it is reported. A repeating task on a serialized queue scans the jobs, takes
 * each due one out and looks up the closest audit event near the session's time. The verdict and
 * the number of matching events decide which response method is called. AddEvent feeds audit
 * events into the same pairing store.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Log;
using Obvilin.Log.SystemDescription;
using Obvilin.RepeatingTaskImport;
using Obvilin.PersistantData;

namespace Obvilin.ClientCommon.Core {
    class RDPCorrelator2008NetworkTraffic : IRDPCorrelator {
        const bool _useTimer = false;

        int _stateCounter;
        readonly IRDPCorrelatorResponse _correlatorResponse;
        /// <summary>
        /// Period given to the repeating task that drives pairing passes.
        /// </summary>
        static readonly TimeSpan pairingInterval = TimeSpan.FromMilliseconds(800);
        /// <summary>
        /// Minus one millisecond is Timeout.Infinite, so passing it as the period to Timer.Change
        /// makes the pairing timer fire once per Change call.
        /// </summary>
        static readonly TimeSpan noRepeatInterval = TimeSpan.FromMilliseconds(-1);
        Timer _pairingTimer;
        /// <summary>
        /// Pending jobs keyed by session correlation ID. The concurrent dictionary lets the login
        /// callback add jobs while a pairing pass removes them.
        /// </summary>
        readonly ConcurrentDictionary<Guid, PairingJob> _pairingJobs = new ConcurrentDictionary<Guid, PairingJob>();
        readonly WinlogonEventsForRDPPairing _forPairing = new WinlogonEventsForRDPPairing();
        readonly RepeatingTask _pairingRepeatingTask;
        SerializedTaskQueue _serializedTaskQueue;
        /// <summary>
        /// Starts true, so a pairing pass does nothing until Start clears it. It is set again when
        /// the start token is cancelled.
        /// </summary>
        Boolean _cancelled = true;


        public RDPCorrelator2008NetworkTraffic(IRDPCorrelatorResponse correlatorResponse)
        {
            _correlatorResponse = correlatorResponse;
            _serializedTaskQueue = new SerializedTaskQueue();
            // The repeating task receives the same serialized queue that PairingLogicRepeatingTask
            // later runs its work on.
            _pairingRepeatingTask = new RepeatingTask("Pairing", pairingInterval, PairingLogicRepeatingTask, null, true, _serializedTaskQueue);
        }


        /// <summary>
        /// Subscribes to login detections and turns each one into a pairing job. The token only
        /// stops new detections and future passes; jobs that are already queued remain in the
        /// dictionary.
        /// </summary>
        public void Start(CancellationToken token)
        {
            _cancelled = false;

            var loginSubscription = RDPSpecialDetectorManager.Shared
                .LoginObservable
                .Subscribe(
                    ev => {
                        ReportRDPLoginDetected(ev.RDPLoginEventType, ev.IPAddress, ev.TimeStamp);
                    }
                );
            // Cancelling the token drops the subscription and sets the flag that makes
            // PairingLogic return true at once.
            token.Register(() => {
                loginSubscription.Dispose();
                _cancelled = true;
            });
        }


        /// <summary>
        /// Timer callback that re-arms the one-shot timer after every pass until PairingLogic
        /// reports cancellation by returning true.
        /// </summary>
        void TimerDoPairing(object unusedTimerState) {
            if (PairingLogic()) {
                // cancel timer
                return;
            }
            _pairingTimer.Change(pairingInterval, noRepeatInterval);
        }


        /// <summary>
        /// Runs one pairing pass as a brief item on the serialized queue. It discards the boolean
        /// result, and CancellationToken.None leaves stopping to the _cancelled flag.
        /// </summary>
        Task PairingLogicRepeatingTask() {
            var action = new Action(() => {
                PairingLogic();
            }); 

            var task = _serializedTaskQueue.RunBrief("PairLogicTask", action, CancellationToken.None);

            return task;
        }

        
        /// <summary>
        /// Builds a log string for a DateTime that shows its Kind plus whichever conversions differ
        /// from it. A Utc value gets only the Local form, a Local value gets only the UTC form, and
        /// an Unspecified value gets both. The result always ends with a space.
        /// </summary>
        private static string LoggableDate(DateTime dt) {
            var result = String.Format("{0} (Kind={1})", dt, dt.Kind);
            if (dt.Kind != DateTimeKind.Utc)
                result += String.Format(" [UTC is {0}]", dt.ToUniversalTime());

            if (dt.Kind != DateTimeKind.Local) 
                result += String.Format(" [Local is {0}]", dt.ToLocalTime());
            result += " ";
            return result;
        }


        /// <summary>
        /// Processes every due job once and returns true only when cancelled, either on entry or by
        /// the end of the pass.
        /// </summary>
        bool PairingLogic() {
            if (_cancelled) {
                return true;
            }

            // A snapshot lets the loop remove entries while the live dictionary keeps taking new
            // jobs.
            var pairingJobs = _pairingJobs.ToArray();

            var now = DateTime.Now;

            wLog2.Log($"Pairing jobs count: {pairingJobs.Length} now: {now}", 0);
            foreach (var pair in pairingJobs) {
                var job = pair.Value;
                wLog2.Log($"KAZS_DD Pairing job {pair.Key}:{pair.Value}",0);

                // NotBefore and now both come from DateTime.Now. A job reported at 10:00:00.000
                // has NotBefore 10:00:01.000, so a pass at 10:00:00.800 skips it and asks for
                // another run.
                if (job.NotBefore > now) {
                    wLog2.Log($"KAZS_DD Trigger repeatingTask",0);
                    _pairingRepeatingTask.SetNeedsToRun(); // we're not done yet
                    continue;
                }

                // The job is removed before pairing, so it is handled once. If a later default
                // branch throws, that job is gone and the rest of the snapshot waits for the next
                // pass.
                PairingJob discard;
                _pairingJobs.TryRemove(pair.Key, out discard);
                wLog2.Log($"KAZS_DD removed from dictionary",0);

                var session = job.Session;
                var dtutc = session.DefiniteOn.Value;
                var successful = session.Verdict == RDPConnectionVerdict.PossibleSucceeded;
                // The session time and its success flag select the candidate events. The outcome
                // reports whether zero, one or several events matched.
                var closestEvent = _forPairing.GetClosestEvent(dtutc, successful, false);
                wLog2.Log($"KAZS_DD search pair for session={session} on {LoggableDate(dtutc)} successful={(successful ? "true" : "false")}",0);
                {
                    AuditEvent2008 addedEvent = null;
                    // Each outcome has one branch per verdict. An Unknown verdict is only logged,
                    // so its job ends without any report to the response.
                    switch (closestEvent.Outcome) {
                        // With no matching event, each non-Unknown verdict is reported through its
                        // without-event method, and nothing is marked as used.
                        case ClosestEventOutcome.None:
                            switch (session.Verdict) {
                                case RDPConnectionVerdict.Unknown:
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} no event given",0);
                                    break;
                                case RDPConnectionVerdict.FailedOrCancelled:
                                    _correlatorResponse.NoteRejectedPossibleFailed(dtutc, session.IPAddress);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} reject possible failed",0);
                                    break;
                                case RDPConnectionVerdict.KnownFailed:
                                    _correlatorResponse.NoteKnownFailedLoginWithoutEvent(dtutc, session.IPAddress);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} reject known failed",0);
                                    break;
                                case RDPConnectionVerdict.PossibleSucceeded:
                                    _correlatorResponse.NotePossibleSuccessfulLoginWithoutEvent(dtutc, session.IPAddress);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} reject possible succeeded",0);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            break;
                        // With exactly one candidate, that event is passed to the response.
                        // Whatever event the response returns is then marked as used in the
                        // pairing store.
                        case ClosestEventOutcome.Single:
                            var singleEvent = closestEvent.Events[0];
                            switch (session.Verdict) {
                                case RDPConnectionVerdict.Unknown:
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} single event={singleEvent}",0);
                                    break;
                                case RDPConnectionVerdict.FailedOrCancelled:
                                    addedEvent =_correlatorResponse.NoteConfirmedPossibleFailedLoginWithEvent(dtutc, session.IPAddress, singleEvent);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} Confirmed possible failed for {singleEvent.TargetDomainName}/{singleEvent.TargetUserName} on: {session.IPAddress}",0);
                                    break;
                                case RDPConnectionVerdict.KnownFailed:
                                    addedEvent =_correlatorResponse.NoteKnownFailedLoginWithEvent(dtutc, session.IPAddress, singleEvent);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} Confirmed known failed for {singleEvent.TargetDomainName}/{singleEvent.TargetUserName} on: {session.IPAddress}",0);
                                    break;
                                case RDPConnectionVerdict.PossibleSucceeded:
                                    addedEvent =_correlatorResponse.NoteKnownSuccessfulLoginWithEvent(dtutc, session.IPAddress, singleEvent);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} Confirmed Succeeded for {singleEvent.TargetDomainName}/{singleEvent.TargetUserName} on: {session.IPAddress}",0);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            break;
                        // With several candidates, the full list goes to the response, and only
                        // the event it returns is marked as used.
                        case ClosestEventOutcome.Many:
                            switch (session.Verdict) {
                                case RDPConnectionVerdict.Unknown:
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict} multiple eventsC={string.Join(",", closestEvent.Events.Select(e => e.ToString()))}",0);
                                    break;
                                case RDPConnectionVerdict.FailedOrCancelled:
                                    addedEvent =_correlatorResponse.NoteConfirmedPossibleFailedLoginWithTooManyEvents(dtutc, session.IPAddress, closestEvent.Events);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict}",0);
                                    break;
                                case RDPConnectionVerdict.KnownFailed:
                                    addedEvent =_correlatorResponse.NoteKnownFailedLoginWithTooManyEvents(dtutc, session.IPAddress, closestEvent.Events);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict}",0);
                                    break;
                                case RDPConnectionVerdict.PossibleSucceeded:
                                    addedEvent =_correlatorResponse.NoteKnownSuccessfulLoginWithTooManyEvents(dtutc, session.IPAddress, closestEvent.Events);
                                    _forPairing.MarkEventAsUsed(addedEvent);
                                    wLog2.Log($"KAZS_DD final verdict={session.Verdict}",0);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            break;
                        // An outcome or verdict outside the handled values throws and ends the
                        // current pass.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

            }

            // Cancellation may arrive during the loop, so the flag is checked again. The timer,
            // when present, is disposed at that point.
            if (_cancelled) {
                if (_pairingTimer != null) {
                    _pairingTimer.Dispose();
                    _pairingTimer = null;
                }
                return true;
            }

            return false;
        }


        /// <summary>
        /// Stores an audit event for later matching and asks for a pairing pass. Jobs that are not
        /// yet due still wait for their NotBefore time.
        /// </summary>
        public void AddEvent(AuditEvent2008 auditEvent2008)
        {
            _forPairing.AddEvent(auditEvent2008);

            _pairingRepeatingTask.SetNeedsToRun();
        }


        /// <summary>
        /// Turns one detection into a session, sets the session's state from the event type and
        /// queues it for pairing. An event type outside the three handled ones throws before
        /// anything is queued.
        /// </summary>
        private void ReportRDPLoginDetected(RDPLoginEventType rdpLoginEventType, IPAddress ipAddress,
            DateTime timestamp) {
            // A fresh Guid is passed into each new session.
            var rnd = Guid.NewGuid();
            var session = new RDPConnectionSession(ipAddress, rnd, timestamp);
            switch (rdpLoginEventType) {
                case RDPLoginEventType.KnownFailure:
                    session.SetKnownFailed(timestamp);
                    break;
                case RDPLoginEventType.PossibleFailure:
                    session.SetFailedOrCancelled(timestamp);
                    break;
                case RDPLoginEventType.PossibleSuccess:
                    session.SetKnownSucceeded(timestamp);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("rdpLoginEventType", rdpLoginEventType, null);
            }

            wLog2.Log($"KAZS_DD ReportRDPLoginDetected: {timestamp}({timestamp.Kind}) from {ipAddress} type={rdpLoginEventType}",0);

            // The indexer overwrites any job already stored under the same correlation ID. The
            // one-second delay gives matching audit events time to arrive through AddEvent before
            // the job is paired.
            _pairingJobs[session.CorrelationID] = new PairingJob(session, DateTime.Now.AddSeconds(1));
            _pairingRepeatingTask.SetNeedsToRun();
        }
    }
}
