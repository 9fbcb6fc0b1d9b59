/*
 * Turns the results of registered detector engines into firewall ban instructions and queues the
 * newly reportable addresses for blacklist reporting. Refreshes are requested by detector
 * activity, whitelist changes, setup completion and network changes, and are submitted to the same
 * SerializedTaskQueue as the once-a-minute expiry job, which shares the surviving-instruction and
 * reported-address state with them. Until RunLoopOnceToStartEngineAsync is called, refresh
 * requests only hand back a task that completes after the first full refresh. Pardons and expired
 * bans are passed back to observation-based detectors so they can reconsider. Cancelling the token
 * unhooks the events and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Client.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.Client
{
    public class Reactor
    {
        /// <summary>
        /// Shared by refresh jobs, the repeating activity task and the minute job, so all reads and
        /// writes of the mutable fields below go through it.
        /// </summary>
        private readonly SerializedTaskQueue _serializedTaskQueue = new SerializedTaskQueue();
        private readonly Universe _universe;
        private readonly CancellationToken _cancellationToken;
        private readonly IFirewallInstructionsWrite _firewallInstructionsWrite;
        private readonly IWhitelist _whitelist;
        private readonly Subject<IPAddress[]> _pardonUpdateSubject = new Subject<IPAddress[]>();
        /// <summary>
        /// Filled only by AddDetector; iterated by refresh jobs, pardon callbacks, expiry tasks and
        /// Cancelled.
        /// </summary>
        private readonly List<IDetectorEngine> _detectorsNew = new List<IDetectorEngine>(); 
        private IDisposable _eventSubscriber;
        private Timer _timer;
        private ObvilinLicense _obvilinLicense;
        /// <summary>
        /// The instruction set from the last refresh that was written out; the minute job removes
        /// entries whose end time has passed.
        /// </summary>
        private BanInstruction[] _survivingInstructions = new BanInstruction[ 0 ];
        /// <summary>
        /// Addresses recorded as reported, used to send only new ones to the blacklist.
        /// </summary>
        private IPAddress[] _previouslyReported = new IPAddress[ 0 ];
        private RepeatingTask _repeatingTaskDetectorActivity;
        private ActionBlock<BlacklistReportJob> _blacklistReporter;
        /// <summary>
        /// Counts refreshes skipped because a later job was queued; it is reset only when the limit
        /// forces a refresh through.
        /// </summary>
        private int _counterStoppedToAllowLaterRequest;
        private bool _reactorHasFullyStarted;
        /// <summary>
        /// Handed to every refresh requested before start-up and completed by the first refresh
        /// that writes instructions.
        /// </summary>
        private TaskCompletionSource<bool> _taskRefreshInstructionsWhenHasNotFullyStartedYet = new TaskCompletionSource<bool>();


        public Reactor(
            Universe universe,
            CancellationToken cancellationToken)
        {
            _firewallInstructionsWrite = universe.FirewallInstructions;
            _whitelist = universe.Whitelist;

            _universe = universe;
            _cancellationToken = cancellationToken;

            _whitelist.WhitelistChanged += WhitelistOnWhitelistChanged;
            _obvilinLicense = new ObvilinLicense(universe);


            // Reports run on up to five workers, so a refresh job only posts a job and never waits
            // for the license call.
            _blacklistReporter = new ActionBlock<BlacklistReportJob>(
                ReportToBlacklist, 
                new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 5 });
            
            // Detector activity only marks this task as needing to run; the refresh itself is
            // started by the task on its 0.06-second period.
            _repeatingTaskDetectorActivity = new RepeatingTask(
                name: "Refreshing instructions every 0.06 seconds when triggered",
                period: TimeSpan.FromSeconds( 0.06 ),
                action: () => RefreshInstructions(),
                serializedTaskQueue: _serializedTaskQueue );

            // Assigns the handler's single callback rather than adding to an event.
            _universe.PardonHandler.PardonsUpdated = PardonsUpdated;
            // Seeding from the stored list keeps addresses already recorded as reported from being
            // posted again by the first refresh.
            _previouslyReported = universe.FirewallInstructions.ReportedAddresses;
            
            // Created unarmed; RescheduleTimer arms it as a one-shot each time.
            _timer = new Timer(MinuteElapsed);
            RescheduleTimer();

            // If the token is already cancelled, Register runs Cancelled at once.
            _cancellationToken.Register( Cancelled );
        }

        /// <summary>
        /// Runs on an ActionBlock worker; only the addresses are sent, the job's instructions are
        /// not used here.
        /// </summary>
        void ReportToBlacklist(BlacklistReportJob blacklistReportJob)
        {
            _obvilinLicense.ReportToBlacklist(blacklistReportJob.ReportableAddresses);
        }

        /// <summary>
        /// Copies both sequences to arrays on construction, so the job holds a fixed snapshot.
        /// </summary>
        private class BlacklistReportJob
        {
            public BanInstruction[] Instructions { get { return _instructions; } }
            public IPAddress[] ReportableAddresses { get { return _reportableAddresses; } }

            private IPAddress[] _reportableAddresses;
            private BanInstruction[] _instructions;

            public BlacklistReportJob( IEnumerable<IPAddress> reportableAddresses, IEnumerable<BanInstruction> instructions )
            {
                _reportableAddresses = reportableAddresses.ToArray();
                _instructions = instructions.ToArray();
            }
        }

        public Subject<IPAddress[]> PardonUpdateSubject
        {
            get { return _pardonUpdateSubject; }
        }

        /// <summary>
        /// Called by the pardon handler outside the task queue; detectors reconsider first, then
        /// subscribers of PardonUpdateSubject receive the same list.
        /// </summary>
        private void PardonsUpdated( IPAddress[] allIPAddresses )
        {
            foreach ( var detectorNew in _detectorsNew.OfType<IDetectorEngineObservationBasedGeneric>() )
            {
                detectorNew.ReconsiderAfterPardons( allIPAddresses );
            }

            _pardonUpdateSubject.OnNext( allIPAddresses );
        }

        private void RescheduleTimer()
        {
            // After cancellation the timer has been disposed and set to null, so it must not be
            // armed again.
            if (_cancellationToken.IsCancellationRequested) return;

            // Fires 0.9 s past the next minute boundary so ends rounded to whole minutes have
            // passed. Example: at 12:00:45 this gives 60 - 45 + 0.9 = 15.9 s, firing at
            // 12:01:00.9; milliseconds are ignored, so from 12:00:45.7 it fires at 12:01:01.6.
            double secondsUntilNextMinuteInSeconds = 60 - DateTime.Now.Second + .9;
            // A period of -1 ms disables repetition; each tick re-arms the timer itself.
            _timer.Change(
                           TimeSpan.FromSeconds(secondsUntilNextMinuteInSeconds),
                           TimeSpan.FromMilliseconds(-1)); // do not repeat
        }
     
        private void MinuteElapsed(object state)
        {
            // Runs inside the queue so pruning _survivingInstructions cannot interleave with a
            // refresh job replacing it.
            _serializedTaskQueue.RunBrief( "Reactor minute elapsed", 
                () =>
                    {
                        // An end time equal to now also counts as expired.
                        var justExpired = _survivingInstructions.Where( bi => bi.GetEndDateUTC() <= DateTime.UtcNow ).ToArray();
                        _survivingInstructions = _survivingInstructions.Except( justExpired ).ToArray();

                        // Re-armed before detectors are notified, so a slow detector cannot delay
                        // the next tick.
                        RescheduleTimer();

                        if (justExpired.Any())
                        {
                            // Detectors are told on a separate task to keep the queue job brief;
                            // the token stops the task from starting once cancelled.
                            Task.Factory.StartNew(
                                ()=>{
                                        foreach ( var detectorNew in _detectorsNew.OfType<IDetectorEngineObservationBasedGeneric>() )
                                        {
                                            detectorNew.ReconsiderAfterExpiredBan( justExpired );
                                        }
                                    }
                                    , _cancellationToken);
                        }
                    }, CancellationToken.None);
        }

        /// <summary>
        /// Whitelist edits change how ranges are split by CreateRemovingWhitelist, so instructions
        /// are rebuilt.
        /// </summary>
        private void WhitelistOnWhitelistChanged(object sender, EventArgs eventArgs)
        {
            RefreshInstructions();
        }

        private void Cancelled()
        {
            foreach (var detectorNew in _detectorsNew)
            {
                detectorNew.Activity -= detectorNew_Activity;
            }

            _whitelist.WhitelistChanged -= WhitelistOnWhitelistChanged;

            // Stops any pending tick before the timer is disposed.
            _timer.Change(-1, -1);
            _timer.Dispose();
            _timer = null;

            if (_eventSubscriber != null)
                _eventSubscriber.Dispose();
            _eventSubscriber = null;
        }
        
        /// <summary>
        /// No duplicate check: adding the same engine twice subscribes its Activity handler twice.
        /// </summary>
        public void AddDetector( IDetectorEngine detectorEngine )
        {
            _detectorsNew.Add( detectorEngine );
            detectorEngine.Activity += detectorNew_Activity;
        }
        
        void detectorNew_Activity(object sender, DetectorActivityEventArgs e)
        {
            wLog2.Log( "$##3½ Detector activity (needs to run)", 0 );
            _repeatingTaskDetectorActivity.SetNeedsToRun();
        }
         
        /// <summary>
        /// Marks the reactor started and runs the first refresh with preemption disabled, so it
        /// cannot be skipped for a later queued job.
        /// </summary>
        internal Task RunLoopOnceToStartEngineAsync()
        {
            _reactorHasFullyStarted = true;
            bool noPreemption = true;
            return RefreshInstructions( noPreemption );
        }

        private Task RefreshInstructions( bool noPreemption = false )
        {
            // Before start-up nothing is computed; every caller gets the same pending task.
            if (!_reactorHasFullyStarted)
            {
                wLog2.Log( "$##3½ Not refreshing instructions; reactor has not fully started yet", 5 );
                return _taskRefreshInstructionsWhenHasNotFullyStartedYet.Task;
            }

            return _serializedTaskQueue.RunLongRunning(
                context: "Refresh instructions",
                action: () =>
                    {
                        // Lazy: GetInstructions on each detector runs only when the query is
                        // materialised further down.
                        var allResults = _detectorsNew.SelectMany( d => d.GetInstructions() );

                        // Grouping by the range's string form merges results for the same range
                        // even when they are different objects.
                        var chunked = 
                            from result in allResults
                            group result by result.IPRange.ToString() into gr
                            select new {
                                gr,
                                ipRange = gr.First().IPRange
                            };

                        var utcNow = DateTime.UtcNow;
                        
                        // Moves to the next whole minute, keeping sub-second parts: 12:03:20
                        // becomes 12:04:00, and an exact 12:03:00 moves a full minute to 12:04:00.
                        Func<DateTime, DateTime> roundUpToNearestMinute =
                            dt =>
                                {
                                    int secondsInNext = 60 - dt.Second;
                                    return dt.AddSeconds( secondsInNext );
                                };

                        var stopwatch = Stopwatch.StartNew();
                        // One ban per distinct range: the latest end time among the detectors'
                        // results for it, rounded up to a whole minute. Any result flagged
                        // blacklist or reportable marks the whole range, and the conditions of all
                        // results are merged. Ranges whose rounded end is already past are
                        // dropped, and the rest are split around whitelisted ranges by
                        // CreateRemovingWhitelist.
                        var preliminary = from a in chunked
                                          let maxDate = roundUpToNearestMinute((DateTime) a.gr.Max(result => result.GetEndDateUTC()))
                                          let both = new {a, maxDate}
                                          let anyBlacklist = a.gr.Any( r => r.IsFromBlacklist() )
                                          let bothAndBlacklist = new {both, anyBlacklist}
                                          let anyReportable = a.gr.Any( r => r.IsReportable() )
                                          let bothAndBlAndReportable = new {bothAndBlacklist, anyReportable}
                                          let allConditions = from bi in bothAndBlAndReportable.bothAndBlacklist.both.a.gr
                                                              from bc in bi.GetConditions()
                                                              select bc
                                          let allTogether = new {bothAndBlAndReportable, allConditions = allConditions.ToArray()}
                                          where allTogether.bothAndBlAndReportable.bothAndBlacklist.both.maxDate > utcNow
                                          let insts = BanInstruction.CreateRemovingWhitelist(
                                                            allTogether.bothAndBlAndReportable.bothAndBlacklist.both.a.ipRange,
                                                            allTogether.bothAndBlAndReportable.bothAndBlacklist.both.maxDate,
                                                            allTogether.bothAndBlAndReportable.anyReportable,
                                                            allTogether.bothAndBlAndReportable.bothAndBlacklist.anyBlacklist,
                                                            _whitelist,
                                                            allTogether.allConditions)
                                          from inst in insts
                                          select inst;

                        // Materialises the whole query, which is when detectors and the whitelist
                        // are consulted.
                        var finishedList = preliminary.ToArray();
                        // Sorted by range with IPRangeComparer.Instance.
                        var instructions = finishedList.OrderBy(bi => bi.IPRange, IPRangeComparer.Instance).ToArray();

                        // now that the instructions are assembled, those that are reportable are those whose range is identical to IP.
                        var reportable = instructions.Where( bi => bi.IsReportable() && bi.IPRange.CoversSingleAddress && bi.IsRecentlyObserved( utcNow ) ).ToArray();
                        // Only single-address ranges are reportable, so the range's first address
                        // is the address itself.
                        var reportableIPAddresses = reportable.Select( bi => bi.IPRange.FirstAddress).ToArray();
                        var newlyReportableToGlobalIPAddresses = reportableIPAddresses.Where(a => IsReportableToGlobalBlacklist(a)).ToArray();

                        // Example: previously {A, B}, now {B, C} gives {C}; Except also drops
                        // duplicates.
                        var newReportable = newlyReportableToGlobalIPAddresses.Except( _previouslyReported ).ToArray();


                        // This is to avoid an obvious situation where _serializedTaskQueue had already accepted another job that had even fresher data
                        if (noPreemption == false) 
                            if (_serializedTaskQueue.IsLatestScheduledJob == false)
                                if (++_counterStoppedToAllowLaterRequest < 15)
                                {
                                    // Up to 14 skips are allowed before the counter forces a run;
                                    // a skipped run leaves all state unchanged and does not
                                    // complete the start-up task.
                                    wLog2.Log( "$##4 Ban instructions assembled but not processed because of a later request being scheduled; " + 
                                               "counter = " + _counterStoppedToAllowLaterRequest + "; " + 
                                               "UTC=" + DateTime.UtcNow, 0 );
                                    return;
                                }
                                else
                                {
                                    wLog2.Log( "$##4 Ban instructions assembled; later request detected; counter over threshold, " + 
                                               "going ahead with current request anyway; UTC=" + DateTime.UtcNow, 0 );
                                    // The 15th skip since the last reset goes ahead and restarts
                                    // the count.
                                    _counterStoppedToAllowLaterRequest = 0;
                                }


                        // Stores the full current set, so an address that drops out and later
                        // returns counts as new again.
                        _previouslyReported = newlyReportableToGlobalIPAddresses;
                        
                        _survivingInstructions = instructions.ToArray();
            
                        string msg = string.Format( "$##4 Ban instructions assembled; UTC={1} [{0}]", 
                            string.Join(";", instructions.Select( bi => bi.IPRange.ToString() )), 
                            DateTime.UtcNow );
                        wLog2.Log( msg, 0);

                        _universe.LogFromService(
                            string.Format( "set ban instructions ({0}) ({1})", 
                                instructions.Length,
                                string.Join(";", instructions.Select(bi => bi.IPRange.ToString()))));
                        
                        // The callback passed here starts a separate task that publishes a
                        // database-change service event.
                        _firewallInstructionsWrite.SetBanInstructions(
                            instructions,
                            () =>
                                {
                                    Task.Factory.StartNew(
                                        () =>
                                            {
                                                wLog2.Log( "$##& Right before DatabaseChangeFirewallInstructions (async started)", 5 );
                                                _universe.ServiceEventsPublisher.SendEvent( new DatabaseChangeServiceEvent( "DatabaseChangeFirewallInstructions" ), false );
                                                wLog2.Log( "$##& Right after DatabaseChangeFirewallInstructions", 5 );
                                            } );
                                }
                        );


                        // Posted even when no address is new; the job carries the full instruction
                        // list along with the new addresses.
                        var blacklistReportJob = new BlacklistReportJob(newReportable, instructions);
                        _blacklistReporter.Post( blacklistReportJob );

                        // TrySetResult makes every refresh after the first a no-op here.
                        _taskRefreshInstructionsWhenHasNotFullyStartedYet.TrySetResult( true );
                    }
                );
        }

        /// <summary>
        /// Excludes internal and reserved addresses from global reporting.
        /// </summary>
        private bool IsReportableToGlobalBlacklist( IPAddress ipAddress )
        {
            return !SpecialIPAddresses.IsInternalOrReserved( ipAddress );
        }

        /// <summary>
        /// Requests a refresh once setup has finished; before start-up this only returns the
        /// pending start-up task.
        /// </summary>
        internal void SetupDone()
        {
            RefreshInstructions();
        }

        /// <summary>
        /// A network change triggers a full instruction rebuild.
        /// </summary>
        internal void NetworkChange()
        {
            _universe.LogFromService( "Network change; refresh" );
            RefreshInstructions();
        }
    }
}
