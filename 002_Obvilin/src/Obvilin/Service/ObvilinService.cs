/*
 * Hosts the engine as a Windows service. OnStart sets up logging, the exception handlers, a
 * background watcher for an uninstall signal, the service event hub and the Universe. It then runs
 * the engine once the Universe reports it is ready to run. The static _reallyStarted flag is set
 * only when the engine's run task completes with true, and it gates both status replies and
 * logging into the Universe. OnStop signals the watcher to end, broadcasts a going-down event, and
 * waits a bounded time for the stop email. After that it keeps requesting extra time for as long
 * as the Universe asks for it.
 */
namespace Obvilin.Service
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;
    using Obvilin.Client;
    using Obvilin.Client.Core;
    using Obvilin.Client.LocalDatabase;
    using Obvilin.Client.Repository;
    using System.Reflection;
    using Obvilin.ClientCommon.Core;
    using Constants = Obvilin.Client.Core.Constants;
    using Program = Obvilin.Client.Program;
    using Obvilin.ClientCommon;

    public class ObvilinService : ServiceBase
    {
        public  ObvilinService()
        {
            ServiceName = "ObvilinService";
        }

        /// <summary>
        /// OnStop sets this manual-reset handle so that the uninstall watcher task returns.
        /// </summary>
        private EventWaitHandle _shutdownInitiatedWaitHandle;
        private ObvilinServiceEventTransportHub _obvilinServiceEventTransportHub;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Creates a named global event that members of the built-in Administrators group may wait
        /// on and set. A long-running task then waits on that event and on the shutdown handle at
        /// the same time.
        /// </summary>
        private void RunCleanUpWhenUninstallingLoop()
        {
            this._shutdownInitiatedWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            Task.Factory.StartNew(() =>
                {
                    var account = new
                        SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var rule = new EventWaitHandleAccessRule(account,
                        EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow);
                    var sec = new EventWaitHandleSecurity();
                    sec.AddAccessRule(rule);
                    bool createdNew;
                    EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset,
                        "Global\\com.Obvilin.ObvilinService.CleanUpBeforeUninstall", out createdNew, sec);
                    
                    WaitHandle[] handles = { ewh, this._shutdownInitiatedWaitHandle };
                    int handleIndex = WaitHandle.WaitTimeout;
                    //Loading the Obvilin Client exe for uninstalltion does not work when the service is stopped. It does weird internal steps for loading assemblies, involving cross-domain and the trick we use to get the process-level cancellation doesn't work with this. So instead we let the exe do the cleanup here when the service is running
                    while ((handleIndex = WaitHandle.WaitAny(handles, TimeSpan.FromSeconds(30))) == WaitHandle.WaitTimeout)
                    {
                    }
                    if (handleIndex != WaitHandle.WaitTimeout)
                    {
                        if (handleIndex == 0)
                        {
                            // The event is manual-reset, so it stays signalled until it is reset
                            // here.
                            ewh.Reset();
                            wLog2.Log("got uninstall signal", LogType.Error);

                            // Starts the client executable with /performUninstallActions without
                            // waiting for it to finish, then stops this service.
                            Process.Start(Obvilin.Client.Core.Utilities.GetFullPathToFileNextToProgram("Obvilin.Client.exe"), "/performUninstallActions");
                            wLog2.Log("did uninstall actions", LogType.Error);


                            this.Stop();
                        }
                        else
                        {
                            return;
                        }
                    }
                }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Set only after the engine's run task returns true. StatusInquiry replies and the
        /// LogFromService calls check it.
        /// </summary>
        internal static bool _reallyStarted = false;

        Universe _universe;
        DateTime? _shutdownOrderedFromUserActionUTC = null;
        protected override void OnStart(string[] args)
        {
            this._cancellationTokenSource = new CancellationTokenSource();
            // The token source given to the engine is cancelled later if the engine's run fails or
            // returns false.
            var obvilinEngine = new ObvilinEngine(this._cancellationTokenSource.Token, new ObvilinEngine.OnEnd(this.OnEnd));
            obvilinEngine.EnsurewLogStarted(null);
            wLog2.Log("Startup logging: in OnStart");
            Program.DeepLog("in OnStart");
            base.OnStart(args);
            wLog2.Log("Startup logging: after base OnStart");
            Program.DeepLog("after base OnStart");

            this.RunCleanUpWhenUninstallingLoop();
            wLog2.Log("Startup logging: after starting CleanUpWhenUninstallingLoop");

            // These handlers are registered after the uninstall watcher has started. Exceptions
            // that occur before this point are not reported through them.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            SerializedTaskQueue.LogExceptionsHandler = LogExceptionsHandler;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Passing /askDebug as a start argument prompts to attach a debugger.
            if (args.Contains("/askDebug"))
            {
                Debugger.Launch();
            }

            this._obvilinServiceEventTransportHub = new ObvilinServiceEventTransportHub();

            var account = new
                SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var rule = new EventWaitHandleAccessRule(account,
              EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow);
            var sec = new EventWaitHandleSecurity();
            sec.AddAccessRule(rule);

            wLog2.Log("Startup logging: before ServiceEventHub");
            var events = new ServiceEventHub(this._obvilinServiceEventTransportHub);
            // StatusInquiry gets a StartedServiceEvent reply only after the engine has really
            // started. Before that, the inquiry gets no answer.
            events.SubscribeToEvent(s =>
            {
                if (ObvilinService._reallyStarted)
                {
                    events.SendEvent(new StartedServiceEvent());
                }
            }, "StatusInquiry");
            // Records the UTC time of a user's stop request. OnStop includes it in its message.
            events.SubscribeToEvent(s =>
    {
        this._shutdownOrderedFromUserActionUTC = DateTime.UtcNow;
    }, "UserActionToStopService");

            wLog2.Log("Startup logging: after ServiceEventHub");
            // With /setReadyWH, the service opens the named Started event, which must already
            // exist, and sets it. OpenExisting throws if no such event exists.
            if (args.Contains("/setReadyWH"))
            {
                wLog2.Log("Startup logging: set ready WH");
                var ewh = EventWaitHandle.OpenExisting("Global\\com.Obvilin.ObvilinService.Started", EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify);
                ewh.Set();
                wLog2.Log("Startup logging: set ready WH is done");
            }
            var repositoryFactory = new RepositoryFactory(() => new ObvilinLocalDBContext());
            ObvilinLocalDBContext.StartKeepAlive();
            wLog2.Log("Startup logging: before adopting settings files");
            var settingsFileAdoption = SettingsFile.AdoptStandardSettingsFiles(repositoryFactory);
            var firewallInstructions = new FirewallInstructions(new FirewallBanInstructionRepository(repositoryFactory));
            var eventMailer = new EventMailer();
            var serverCom = new ServerCommunication(Constants.SERVICE_URL);
            var allowListRepository = new WhitelistRepository(repositoryFactory);
            var archiveDataRepository = new Obvilin.Client.Repository.ArchiveDataRepository(repositoryFactory);
            wLog2.Log("Startup logging: before creating universe");
            // The same event hub object fills both event parameters of the Universe.
            var universe = new Universe(allowListRepository.Whitelist, new PardonHandler(), firewallInstructions, repositoryFactory, events, events, eventMailer, serverCom, archiveDataRepository);
            allowListRepository.SetUniverse(universe);
            wLog2.Log("Startup logging: before version update broadcaster");
            var vub = new VersionUpdateBroadcaster(universe);
            universe.VersionUpdateDetector = vub;
            universe.LoadExportableSettingsGroupModels();
            wLog2.Log("Startup logging: before waiting for ready to run");
            this._universe = universe;
            // ContinueWith has no continuation options here, so the engine runs even if
            // ReadyToRunTask faulted or was cancelled.
            _universe.ReadyToRunTask.ContinueWith(t =>
            {
                wLog2.Log("Startup logging: ready to run; running");
                var obvilinEngineTask = obvilinEngine.RunAsync(universe);
                obvilinEngineTask.ContinueWith(t2 =>
                {
                    // The expiration timer is scheduled whatever the outcome of the engine task.
                    // When it fires, it logs the warning, stops the service once the log has
                    // flushed, and writes an error entry to the event log.
                    Program.ScheduleExpirationTimer(() =>
                    {
                        string uninstallationWarning = Program.GetHasExpiredMessage();

                        wLog2.Log(uninstallationWarning, LogType.Warning);
                        wLog2.FlushAsync().ContinueWith(t3 => this.Stop());
                        WriteToEventLog.Write(uninstallationWarning, EventLogEntryType.Error, Constants.EXPIRED_FAIL_EID);
                    });

                    // The short-circuit means t2.Result is read only after the task ran to
                    // completion. A faulted or cancelled task, or a result of false, cancels the
                    // engine token and stops the service.
                    if (t2.Status != TaskStatus.RanToCompletion || !t2.Result)
                    {
                        this._cancellationTokenSource.Cancel();
                        this.Stop();
                    }
                    else
                    {
                        ObvilinService._reallyStarted = true;
                    }
                });
            });
        }

        /// <summary>
        /// Writes a cancellation record, with its context and stack trace, to the same logs the
        /// exception handler uses.
        /// </summary>
        private void LogCancellationsHandler(string context, StackTrace stackTrace)
        {
            string msg = string.Format("Cancellation triggered for context {0}; stack trace: {1}", context, stackTrace);
            wLog2.Log(msg, LogType.Error);
            if (this._universe != null && ObvilinService._reallyStarted)
            {
                this._universe.LogFromService(msg);
            }
            Program.DeepLog(msg);
        }
        /// <summary>
        /// Logs the unwrapped exception to wLog2 and the deep log. It also logs to the Universe
        /// once the service has really started. It always returns false to its caller.
        /// </summary>
        private bool LogExceptionsHandler(string context, Exception exception)
        {
            var exceptionToLog = this.PickExceptionToLog(exception);

            wLog2.Log(string.Format("Context: {1}; Exception: {0}", exceptionToLog, context), LogType.Error);
            if (this._universe != null && ObvilinService._reallyStarted)
            {
                this._universe.LogFromService(string.Format("Context: {1}; Exception: {0}", exceptionToLog, context));
            }
            Program.DeepLog(string.Format("Context: {1}; Exception: {0}", exceptionToLog, context));
            return false;
        }

        /// <summary>
        /// Recursively unwraps an AggregateException to the first non-aggregate exception. For
        /// example, Aggregate(Aggregate(IOException, X), Y) yields the IOException. An
        /// AggregateException with no inner exceptions yields null.
        /// </summary>
        private Exception PickExceptionToLog(Exception exc)
        {

            if (exc is AggregateException)
            {
                var innerExceptions = (exc as AggregateException).InnerExceptions;
                return
                    innerExceptions.Select(innerException => this.PickExceptionToLog(innerException))
                        .FirstOrDefault();
            }
            else
            {
                return exc;
            }
        }

        /// <summary>
        /// Marks the exception observed, logs each inner exception, then the picked one.
        /// </summary>
        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Marking the exception observed stops the runtime from applying its
            // unobserved-exception escalation policy to it.
            unobservedTaskExceptionEventArgs.SetObserved();

            
            wLog2.Log(string.Format("Task Exception: {0}", unobservedTaskExceptionEventArgs.Exception), LogType.Error);
            var exceptions = new List<Exception>();
            var exception = unobservedTaskExceptionEventArgs.Exception;
            if (exception != null && exception.InnerExceptions != null && exception.InnerExceptions.Any())
            {
                exceptions.AddRange(exception.InnerExceptions);
            }
            foreach (var ex in exceptions)
            {
                wLog2.Log(string.Format("Exception: {0}", ex), LogType.Error);
                if (this._universe != null && ObvilinService._reallyStarted)
                {
                    this._universe.LogFromService(string.Format("Exception: {0}", ex));
                }
                Program.DeepLog(string.Format("Exceptions: {0}", ex));
            }
            var finex = this.PickExceptionToLog(exception);
            wLog2.Log(string.Format("{0}", finex), LogType.Error);
        }

        /// <summary>
        /// Logs the crashing exception to the deep log and wLog2, then blocks the thread for 9
        /// seconds before returning.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            Program.DeepLog(string.Format("Exceptions: {0}", unhandledExceptionEventArgs.ExceptionObject));
            wLog2.Log(string.Format("Exceptions: {0}", unhandledExceptionEventArgs.ExceptionObject), LogType.Error);
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(9));
        }

        /// <summary>
        /// Only forwards to the base implementation; custom command numbers have no handling of
        /// their own.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
        }

        void OnEnd()
        {

        }

        /// <summary>
        /// Receives version-available notifications and republishes each one as a
        /// VersionUpdateServiceEvent through the Universe's service event publisher.
        /// </summary>
        private class VersionUpdateBroadcaster : IVersionUpdateDetector
        {
            readonly Universe _universe;

            public VersionUpdateBroadcaster(Universe universe)
            {
                if (universe == null) throw new ArgumentNullException("universe");

                _universe = universe;
            }

            public void VersionAvailable(string version)
            {
                _universe.ServiceEventsPublisher.SendEvent(new VersionUpdateServiceEvent(version));
            }
        }

        protected override void OnStop()
        {
            Program.DeepLog("service told to stop");
            _universe.LogFromService("Told to stop");
            // Setting this handle first lets the uninstall watcher task exit.
            this._shutdownInitiatedWaitHandle.Set();
            var svcEvtPublisher = this._universe.ServiceEventsPublisher;
            // includingToSelf also delivers the event to loopback subscribers inside this process.
            svcEvtPublisher.SendEvent(new GoingDownServiceEvent(), includingToSelf: true);
            string byinterface = this._shutdownOrderedFromUserActionUTC.HasValue ? string.Format(" (stop ordered by user in interface at {0})", this._shutdownOrderedFromUserActionUTC.Value.ToLocalTime()) : "";
            string shutdownmsg = "Obvilin on " + Environment.UserDomainName + "\\" + Environment.MachineName + " stopped" + byinterface;
            string shutdownmailmsg = shutdownmsg + Environment.NewLine + "Obvilin Version: " + Assembly.GetExecutingAssembly().GetName().Version;
            WriteToEventLog.Write(shutdownmsg + Environment.NewLine + shutdownmailmsg, EventLogEntryType.Warning, Constants.OBVILIN_STOP_EID);
            var mailTask = this._universe.EventMailer.MailOnEvent(shutdownmsg, shutdownmailmsg, MailSenderType.StartStop, wait:true); //must happen outside of a provider call to avoid a lock situation with the shutdown wait below!
            if (mailTask != null)
            {
                // Each pass asks the service control manager for 5 more seconds, then waits up to
                // 5 seconds for the email. The loop ends when the email is done or once more than
                // 45 seconds have passed, which is roughly ten passes at most.
                var maxWaitInSecs = TimeSpan.FromSeconds(45);

                var whenStartedWaitForMail = Stopwatch.StartNew();
                var fiveSeconds = TimeSpan.FromSeconds(5);
                do
                {
                    base.RequestAdditionalTime((int)fiveSeconds.TotalMilliseconds);
                    var hasMailed = mailTask.Wait(fiveSeconds);
                    if (hasMailed)
                    {
                        break;
                    }
                } while (whenStartedWaitForMail.Elapsed <= maxWaitInSecs);
            }
            TimeSpan extraTimeRequired;
            // Repeats for as long as the Universe reports nonzero extra time. Each round requests
            // that much time from the service control manager and sleeps for the same amount.
            while ((extraTimeRequired = this._universe.GetAllowedExtraTime()) != TimeSpan.Zero)
            {
                base.RequestAdditionalTime((int) extraTimeRequired.TotalMilliseconds);
                Thread.Sleep(extraTimeRequired);
            }
            base.OnStop();
        }
    }
}
