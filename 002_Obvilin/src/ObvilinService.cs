/*
 * Runs the Windows service. It builds the client host and its collaborators, reports shutdowns and
 * relays a named event that launches another process. OnStart installs process-wide exception
 * handlers and wires an EventPublisher over the transport hub. It then builds the repositories and
 * a ClientServiceHost, starts a background listener thread, and once the host initializes it runs
 * the worker loop. A fault or a false start result stops the service. The static isStarted flag
 * decides whether exceptions are also reported through the host. OnStop relies on _universe and
 * _evSvcStopped having been set by OnStart.
 */
using Obvilin.Client;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

public sealed class ObvilinService : ServiceBase
{
	/// <summary>
	/// Manual-reset event set by OnStop; the listener thread waits on it together with the named
	/// event so it knows when to exit.
	/// </summary>
	private EventWaitHandle _evSvcStopped;
	private Obvilin.Service.ObvilinServiceEventTransportHub _hub;
	private CancellationTokenSource _shutdownCancellationTokenSource;

	private ClientServiceHost _universe;
	/// <summary>
	/// UTC time of the latest GoApplicationEvent; OnStop includes it in its report only when it has
	/// a value.
	/// </summary>
	private DateTime? _time;
	/// <summary>
	/// Static, so the first OnStart creates it and any later start in the same process reuses it.
	/// </summary>
	private static RepositoryFactory _repositoryFactory;

	public ObvilinService()
		: base()
	{
		ServiceName = "ObvilinService";
	}

	/// <summary>
	/// Set only after the worker loop reports success. Until then the handlers log locally but send
	/// nothing through the host.
	/// </summary>
	internal static bool isStarted = false;
	/// <summary>
	/// The stop event is created before the listener starts because the listener waits on it.
	/// LongRunning hints that the loop should get a dedicated thread.
	/// </summary>
	private void StartDelayedAndWaitIfStoppedDuringStart()
	{
		_evSvcStopped = new EventWaitHandle(false, EventResetMode.ManualReset);
		Task.Factory.StartNew(StartGoListener, TaskCreationOptions.LongRunning);
	}
	protected override void OnStart(string[] args)
	{
		_shutdownCancellationTokenSource = new CancellationTokenSource();
		// The worker loop receives the shutdown token that the failure paths below cancel.
		var workerLoop = new TaskRunner(_shutdownCancellationTokenSource.Token, OnWorkerLoopStopped);
		workerLoop.OnDisconnected(null);

		wLog2.Log("OnStart() -- setting up globals", 0);
		ClientProgram.WriteDebugLog("MARK2 OnStart() -- setting up globals");

		base.OnStart(args);
		wLog2.Log("base OnStart() -- done", 0);
		ClientProgram.WriteDebugLog("MARK2 base OnStart() -- done");

		// our outermost exception catch handling of last resort
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

		// Logs a SerializedTaskQueue exception reduced to its first innermost exception, together
		// with its source, to the local log, to the host once started, and to the debug log.
		SerializedTaskQueue.LogExceptionsHandler = (s, e) =>
			{
				var e2 = OnUnhandledAggregateException(e);
				wLog2.Log(String.Format("CATCHING SerializedTaskQueue exception: {0} at: {1}", e2, s), 5);

				if (_universe != null && isStarted)
				{
					_universe.SnitchMessageSimple(String.Format("CATCHING SerializedTaskQueue exception: {0} at: {1}", e2, s));
				}
				ClientProgram.WriteDebugLog(String.Format("CATCHING SerializedTaskQueue exception: {0} at: {1}", e2, s));
				return false;
			};

		// The exception is marked observed first. Each inner exception is logged, and also
		// reported once started. The first innermost exception is then logged.
		TaskScheduler.UnobservedTaskException += (x, e) =>
		{
			e.SetObserved();
			wLog2.Log(String.Format("UnobservedTaskException: {0}", e.Exception), 5);
			var all_exceptions = new List<Exception>();
			AggregateException aex = e.Exception;
			if (aex != null
				&& aex.InnerExceptions != null
				&& aex.InnerExceptions.Any())
			{
				all_exceptions.AddRange(aex.InnerExceptions);
			}
			foreach (Exception inner_exception in all_exceptions)
			{
				wLog2.Log(String.Format("{0}", inner_exception), 5);
				if (_universe != null && isStarted)
				{
					_universe.SnitchMessageSimple(String.Format("{0}", inner_exception));
				}
				ClientProgram.WriteDebugLog(String.Format("PUBLIC EXN INNER EXCEPTION: {0}", inner_exception));
			}
			Exception exception = OnUnhandledAggregateException(aex);
			wLog2.Log(String.Format("{0}", exception), 5);
		};

		// Passing /debug prompts for a debugger to be attached at startup.
		if (args.Contains("/debug"))
		{
			Debugger.Launch();
		}

		_hub = new Obvilin.Service.ObvilinServiceEventTransportHub();

		SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
		EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(
			sid, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow
		);
		EventWaitHandleSecurity ewhs = new EventWaitHandleSecurity();
		ewhs.AddAccessRule(rule);

		wLog2.Log("restore console XXX XXX XXX", 0);

		var eventBus = new EventPublisher(_hub);

		// Replies to each GoApplicationEvent with a StartedServiceEvent, but only once startup has
		// succeeded, so events that arrive earlier get no reply.
		eventBus.Subscribe(
				x =>
				{
					if (isStarted)
					{
						eventBus.Publish(new StartedServiceEvent(), false);
					}
				},
				"GoApplicationEvent",
				new string[0]
			);

		// Records when the latest GoApplicationEvent arrived, for the shutdown report.
		eventBus.Subscribe(
				x =>
				{
					_time = DateTime.UtcNow;
				},
				"GoApplicationEvent",
				new string[0]
			);

		wLog2.Log("SET WAITHANDLE COMPLETING OBVILIN SERVICE STARTUP TOWARDS GO MONO PYTHON WEBSERVER", 0);

		// On a restart, this signals the named event that the waiting side is blocked on.
		// OpenExisting throws if no event with that name exists.
		if (args.Contains("SvcRestart"))
		{
			wLog2.Log("waiting for second start to release main thread", 0);

			var sig_service_infinished = EventWaitHandle.OpenExisting("MyServiceFinishedStarting", EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify);

			sig_service_infinished.Set();

			wLog2.Log("done waiting for", 0);
		}

		// we set up the factory here to use the right context for our local database
		if (_repositoryFactory == null)
			_repositoryFactory = new RepositoryFactory(() => new ObvilinLocalDBContext());

		var obvilin_db_con = _repositoryFactory;
		ObvilinLocalDBContext.StartKeepAlive();

		wLog2.Log("entity framework warmup -- just ran", 0);

		SettingsDocument.SynchronizeSettings(obvilin_db_con);
		var banPublisher = new BanInstructionPublisher(new FirewallBanInstructionRepository(obvilin_db_con));
		var emailSender = new EmailSender();
		var endpoint = new ServerEndpoint(AppStatus.GetStatusLabel());
		var whitelist_repo = new WhitelistRepository(obvilin_db_con);
		var archive_repo = new ArchiveDataRepository(obvilin_db_con);
		wLog2.Log("entity framework warmup -- right before creating new Universe", 0);
		// eventBus is passed for two parameters, so the host sees a single object in both roles.
		var hostCore = new ClientServiceHost(
			whitelist_repo.Whitelist,
			new PardonStore(),
			banPublisher,
			obvilin_db_con,
			eventBus,
			eventBus,
			emailSender,
			endpoint,
			archive_repo
			);
		// The whitelist repository gets the host after construction, because the host needs the
		// whitelist before it can be built.
		whitelist_repo.SetUniverse(hostCore);

		wLog2.Log("entity framework warmup -- right before registering version update callback", 0);
		var w = new VersionUpdateForwarder(hostCore);
		hostCore.AddVersionServiceEventDelegate(w);
		hostCore.StartUploadsAndDownloads();
		wLog2.Log("entity framework warmup -- right after registering version update callback", 0);

		// From here on, the handlers above can report through the host once isStarted is also
		// true.
		_universe = hostCore;

		// The listener starts before host initialization completes, so the named event can be
		// handled while InitializeAsync is still running.
		StartDelayedAndWaitIfStoppedDuringStart();
		wLog2.Log(" ------- StartDelayedAndWaitIfStoppedDuringStart() called", 0);

		// Runs the worker loop. When the loop finishes, it schedules the expiry shutdown and then
		// either marks the service started or cancels the token and stops if the loop returned
		// false.
		Action onReady = () =>
		{
			wLog2.Log(StringResolver.GetString(2036310477), 0);
			Task<bool> started = workerLoop.RunAsync(hostCore);
			started.ContinueWith(t =>
			{
				ClientProgram.ScheduleExpiry(() =>
				{
					string text = ClientProgram.FormatExpiryText();
					wLog2.Log(text, 2);
					// Stop runs only after the log flush completes, so the expiry text is written
					// before shutdown begins.
					wLog2.FlushAsync().ContinueWith(f => Stop());
					EventLogWriter.WriteEventLog(text, EventLogEntryType.Error, AppStatus.MessageCode10);
				});
				if (!t.Result)
				{
					_shutdownCancellationTokenSource.Cancel();
					Stop();
				}
				else
				{
					isStarted = true;
				}
			});
		};
		// When InitializeAsync faults, the error is logged and the service stops instead of running onReady.
		_universe.InitializeAsync().ContinueWith(t =>
		{
			if (t.IsFaulted)
			{
				ReportErrorToEventLog(String.Format("{0}", t.Exception), new StackTrace());
				_shutdownCancellationTokenSource.Cancel();
				Stop();
				return;
			}
			onReady();
		});
	}
	/// <summary>
	/// Writes the message and the captured stack trace to the local log and the debug log, and
	/// sends it through the host once the service has started.
	/// </summary>
	private void ReportErrorToEventLog(string str_exn, StackTrace st)
	{
		string msg = string.Format("Obvilin.exe ERROR: {0} {1}", str_exn, st);
		wLog2.Log(msg, 5);
		if (_universe != null
			&& isStarted)
		{
			_universe.SnitchMessageSimple(msg);
		}
		ClientProgram.WriteDebugLog(msg);
	}
	/// <summary>
	/// Follows the first inner exception of each AggregateException down to a non-aggregate one. An
	/// aggregate with no inner exceptions gives null. For example, Aggregate(Aggregate(IOException,
	/// A), B) returns the IOException.
	/// </summary>
	private Exception OnUnhandledAggregateException(Exception exception)
	{
		if (exception is AggregateException)
		{
			return (exception as AggregateException).InnerExceptions.Select(
					e => OnUnhandledAggregateException(e)
			).FirstOrDefault();
		}
		return exception;
	}
	/// <summary>
	/// Logs the terminating exception to both logs, then blocks for nine seconds before returning.
	/// </summary>
	private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
	{
		ClientProgram.WriteDebugLog(String.Format("PUBLIC EXN INNER EXCEPTION: {0}", args.ExceptionObject));
		wLog2.Log(String.Format("PUBLIC EXN INNER EXCEPTION: {0}", args.ExceptionObject), 5);
		System.Threading.Thread.Sleep(TimeSpan.FromSeconds(9));
	}

	protected override void OnCustomCommand(int command_id)
	{
		base.OnCustomCommand(command_id);
	}

	private void OnWorkerLoopStopped()
	{
	}

	/// <summary>
	/// Turns the host's INameSetter callback into a published VersionUpdateServiceEvent that
	/// carries the given URL.
	/// </summary>
	private sealed class VersionUpdateForwarder : INameSetter
	{
		private ClientServiceHost _universe;
		public VersionUpdateForwarder(ClientServiceHost universe)
		{
			if (universe == null) throw new ArgumentNullException("no universe instance");
			_universe = universe;
		}
		public void EmitUpdateMessage(string url_string)
		{
			_universe.GetEventPublisher().Publish(new VersionUpdateServiceEvent(url_string), false);
		}
	}
	protected override void OnStop()
	{
		ClientProgram.WriteDebugLog("MARK0 in OnStop() virtual method");
		_universe.SnitchMessageSimple(StringResolver.GetString(2036313169));

		// Set early, so the listener thread returns before the long waits below.
		_evSvcStopped.Set();

		_universe.GetEventPublisher().Publish(new GoingDownServiceEvent(), true);
		// Empty when no GoApplicationEvent was ever received.
		string _last = _time.HasValue
			? String.Format("The server used was last contact: {0}", _time.Value.ToLocalTime())
			: String.Empty
			;
		string normal_body =
			"An uncontrolled Obvilin shutdown was detected." + Environment.NewLine +
			"First server used was:" + Environment.UserDomainName + "\\" + Environment.MachineName + Environment.NewLine +
			_last;
		string verbose = normal_body + Environment.NewLine + "Encountered in environment version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		EventLogWriter.WriteEventLog(normal_body + Environment.NewLine + verbose, EventLogEntryType.Information, AppStatus.MessageCode2);
		// The short body serves as the subject and the verbose text as the body. The immediate
		// flag is true.
		var fut = _universe.GetEmailSender().SendEmailToAddresses(
			normal_body,
			verbose,
			CommandType.StartStop,
			null,
			true
		);
		// Waits in 5-second slices and asks the service control manager for 5 more seconds before
		// each one. It gives up once more than 45 seconds have passed, so a mail that never
		// completes holds shutdown for roughly 45 to 50 seconds.
		if (fut != null)
		{
			var waiting_timeout = TimeSpan.FromSeconds(45);
			var sw = Stopwatch.StartNew();
			var each_wait = TimeSpan.FromSeconds(5);
			while (true)
			{
				this.RequestAdditionalTime((int)each_wait.TotalMilliseconds);
				bool completed = fut.Wait(each_wait);
				if (completed)
				{
					break;
				}
				if (sw.Elapsed > waiting_timeout)
				{
					break;
				}
			}
		}

		TimeSpan extra_logging_delay;
		// Repeats until the host reports zero remaining time, requesting that much extra time
		// before each sleep.
		while ((extra_logging_delay = _universe.TimeToWaitToShutdown()) != TimeSpan.Zero)
		{
			this.RequestAdditionalTime((int)extra_logging_delay.TotalMilliseconds);
			Thread.Sleep(extra_logging_delay);
		}

		base.OnStop();
	}
	/// <summary>
	/// Waits on the named GoApplication event or the stop event, retrying every 30 seconds. If the
	/// named event fires, it resets it, starts a process from resolved path and argument strings,
	/// and stops the service. If the stop event fires, it simply returns.
	/// </summary>
	private void StartGoListener()
	{
		// Only administrators get Synchronize and Modify, so only their processes can open and
		// signal the named event.
		SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
		EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(
			sid, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow
		);
		var eSecurity = new EventWaitHandleSecurity();
		eSecurity.AddAccessRule(rule);

		bool bCreatedNew = false;
		var ev = new EventWaitHandle(false, EventResetMode.ManualReset, "GoApplication", out bCreatedNew, eSecurity);
		while (true)
		{
			// Index 0 is the named event and index 1 the stop event; if both are signalled,
			// WaitAny reports the lower index.
			var which_handle = WaitHandle.WaitAny(new WaitHandle[] { ev, _evSvcStopped }, TimeSpan.FromSeconds(30));

			if (which_handle == WaitHandle.WaitTimeout)
				continue;

			if (which_handle == 0)
			{
				ev.Reset();
				wLog2.Log("Received event to start Obvilin mono app.", 5);

				Process.Start(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036313345)), StringResolver.GetString(2036219754));

				wLog2.Log("I Started Obvilin Mono App", 5);
				Stop();
			}
			// else shutting down
			return;
		}
	}
}
