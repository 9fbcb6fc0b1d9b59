/*
 * Tracks and controls the Windows service ObvilinService for the client: it installs the service
 * if needed, starts and stops it, and turns its status into CurrentServiceState changes, an
 * IsRunning stream and the ChangedState event. Init must run first. It creates the global start
 * wait handle, a disabled polling timer, a WMI watcher that forwards status changes, and the
 * transport hub, then reports the current status. When the service reaches Running,
 * ReactToHavingBeenStarted may wait for the start handle, then builds a new ServiceEventHub,
 * redirects the outward hub to it and starts polling. Polling stops once the hub's "Started" event
 * arrives.
 */
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Obvilin.Client.Core {
	internal static class CurrentService {
		/// <summary>
		/// Auto-reset and named in the Global namespace, so it is shared across sessions;
		/// ReactToHavingBeenStarted waits on it after StartService has started the service.
		/// </summary>
		static EventWaitHandle _startEventWaitHandle = null;
		static ServiceEventHub _currentClientEventHub = null;
		/// <summary>
		/// Handed out as CurrentClientEventHub; it stays the same object while MoveToNewHub points
		/// it at each newly built ServiceEventHub.
		/// </summary>
		static DelegatingServiceEventHub _outwardsEventHub = new DelegatingServiceEventHub();

		private static ObvilinClientServiceEventTransportHub _obvilinClientServiceEventTransportHub;
		private static Timer _statusInquiryTimer;

		internal static void Init() {
			bool createdNew;
			SecurityIdentifier everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

			{
				// Grants the Everyone SID Modify and Synchronize, enough to signal and wait on the
				// handle from another account or session.
				EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(everyoneSID, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
				EventWaitHandleSecurity eventSecurity = new EventWaitHandleSecurity();

				eventSecurity.AddAccessRule(rule);

				_startEventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\com.Obvilin.ObvilinService.Started", out createdNew, eventSecurity);
			}

			// A due time and period of -1 leave the timer disabled until ReactToHavingBeenStarted
			// calls Change.
			_statusInquiryTimer = new Timer(StartStatusInquiry, null, -1, -1);

			ServiceController controller = EnsureInstalled();

			// WMI checks every second (WITHIN 1) for changes to the Win32_Service instance named
			// ObvilinService.
			_managementEventWatcher = new ManagementEventWatcher("SELECT * FROM __InstanceModificationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Service' " +
								   " AND TargetInstance.Name = 'ObvilinService'");
			_managementEventWatcher.EventArrived += ServiceStatusChanged;
			_managementEventWatcher.Start();

			// Must exist before the status report below, because a Running status leads to
			// ReactToHavingBeenStarted and polling, and both use this hub.
			_obvilinClientServiceEventTransportHub = new ObvilinClientServiceEventTransportHub();
			// Reports the status found at startup, since the watcher only fires on later changes.
			HandleServiceStatusChanged(controller.Status);
		}

		/// <summary>
		/// Clears the field after disposing, so a second call does nothing.
		/// </summary>
		internal static void CancelServiceWatcher() {
			if (_managementEventWatcher != null) {
				_managementEventWatcher.Dispose();
				_managementEventWatcher = null;
			}
		}

		private static ManagementEventWatcher _managementEventWatcher;

		private static void ServiceStatusChanged(object sender, EventArrivedEventArgs eventArrivedEventArgs) {
			string state = ((ManagementBaseObject)eventArrivedEventArgs.NewEvent.GetPropertyValue("TargetInstance")).GetPropertyValue("State") as string;
			ServiceControllerStatus status;
			Dictionary<string, ServiceControllerStatus> zzz = new Dictionary<string, ServiceControllerStatus>() {
				{ "Stopped", ServiceControllerStatus.Stopped },
				{ "Start Pending", ServiceControllerStatus.StartPending },
				{ "Stop Pending", ServiceControllerStatus.StopPending },
				{ "Running", ServiceControllerStatus.Running },
				{ "Continue Pending", ServiceControllerStatus.ContinuePending },
				{ "Pause Pending", ServiceControllerStatus.PausePending },
				{ "Paused", ServiceControllerStatus.Paused },
			};

			// Any state text not in the table is treated as Stopped.
			if (!zzz.TryGetValue(state, out status)) {
				status = ServiceControllerStatus.Stopped;
			}

			HandleServiceStatusChanged(status);
		}

		/// <summary>
		/// For Running, ReactToHavingBeenStarted runs on the calling thread and can block it for up
		/// to 45 seconds.
		/// </summary>
		private static void HandleServiceStatusChanged(ServiceControllerStatus scs) {
			wLog2.Log(string.Format("Service state changed to {0}", scs), LogEntryType.Informational);
			Console.WriteLine("service state changed to {0}", scs);

			switch (scs) {
				case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
				case System.ServiceProcess.ServiceControllerStatus.PausePending:
				case System.ServiceProcess.ServiceControllerStatus.Paused:
					// Ignore...
					break;

				case System.ServiceProcess.ServiceControllerStatus.Running:
					SendChangedState(Client.Core.CurrentServiceState.Started);
					ReactToHavingBeenStarted();
					break;
				case System.ServiceProcess.ServiceControllerStatus.StartPending:
					SendChangedState(Client.Core.CurrentServiceState.Starting);
					break;
				case System.ServiceProcess.ServiceControllerStatus.Stopped:
					SendChangedState(Client.Core.CurrentServiceState.Stopped);
					break;
				case System.ServiceProcess.ServiceControllerStatus.StopPending:
					SendChangedState(Client.Core.CurrentServiceState.Stopping);
					break;

				default: throw new ArgumentOutOfRangeException("scs");
			}
		}

		public static IServiceEventHub CurrentClientEventHub {
			get { return _outwardsEventHub; }
		}

		public delegate void ChangedStateEventHandler(CurrentServiceState state);

		public static event ChangedStateEventHandler ChangedState;

		public static CurrentServiceState CurrentServiceState {
			get { return _currentServiceState; }
		}

		private static CurrentServiceState _currentServiceState;
		public static bool AskToDebugWhenLaunching { get; set; }
		/// <summary>
		/// With AskToDebugWhenLaunching set this yields {"/askDebug", "/setReadyWH"}; otherwise it
		/// returns the shared {"/setReadyWH"} array itself.
		/// </summary>
		private static string[] CurrentStartArgs {
			get {
				return AskToDebugWhenLaunching
					? new string[] { "/askDebug" }.Concat(_defaultStartArgs).ToArray()
					: _defaultStartArgs;
			}
		}

		private static readonly string[] _defaultStartArgs = new string[] { "/setReadyWH" };


		/// <returns>Null unless the service was stopped</returns>
		public static Task StartService() {
			ServiceController controller = EnsureInstalled();

			if (controller.Status == ServiceControllerStatus.Stopped) {
				// The flag is set before Start so that the Running notification that follows makes
				// ReactToHavingBeenStarted wait on the start handle.
				return Task.Factory.StartNew(() => { _lastStartedWantsWaitHandle = true; controller.Start(CurrentStartArgs); });
			} else if (controller.Status == ServiceControllerStatus.Running) {
				HandleAlreadyRunning();
				return null;
			}

			// unhandled status...
			Debug.Assert(false, controller.Status.ToString());
			return null;
		}

		#region Polling

		// We're using polling because polling is easier than debugging the other approaches...
		private static void StartStatusInquiry(object state) {
			// Runs 200 ms after ReactToHavingBeenStarted enables the timer, then every 9 seconds,
			// until SendChangedStateHasStarted disables it.
			_obvilinClientServiceEventTransportHub.SendEvent(new StatusInquiryServiceEvent());
			Console.WriteLine("StatusInquiry");
		}

		#endregion

		internal static IObservable<bool> IsRunning {
			// The BehaviorSubject replays its latest value, initially false, to new subscribers,
			// and DistinctUntilChanged drops repeats, so two Started reports in a row emit true
			// only once.
			get { return _isRunningSubject.AsObservable().DistinctUntilChanged(); }
		}

		private static BehaviorSubject<bool> _isRunningSubject = new BehaviorSubject<bool>(false);

		private static void ReactToHavingBeenStarted() {
			// Only a start issued by StartService waits, for up to 45 seconds. A service found
			// running already counts as started at once. On a timeout the old hub stays in place
			// and polling stays off.
			bool successfulStarting = _lastStartedWantsWaitHandle
				? _startEventWaitHandle.WaitOne(TimeSpan.FromSeconds(45))
				: true;
			// Cleared so that a later Running status with no new StartService call does not wait
			// again.
			_lastStartedWantsWaitHandle = false;
			if (successfulStarting) {
				// let's move over to the new hub
				ServiceEventHub newHub = new ServiceEventHub(_obvilinClientServiceEventTransportHub);
				// The service's "Started" event marks a full start and ends polling.
				newHub.SubscribeToEvent(_ => SendChangedStateHasStarted(), "Started");

				_currentClientEventHub = newHub;
				_outwardsEventHub.MoveToNewHub(_currentClientEventHub);

				_statusInquiryTimer.Change(200, 9000);
			}
		}

		private static void HandleAlreadyRunning() {
			// OK, so we believe that the service already is running and has completed starting.
			SendChangedState(Client.Core.CurrentServiceState.Started);
		}

		private static void SendChangedState(CurrentServiceState starting) {
			// Only Started pushes true to IsRunning; every other known state pushes false.
			switch (starting) {
				case Client.Core.CurrentServiceState.Started: _isRunningSubject.OnNext(true); break;

				case Client.Core.CurrentServiceState.Unknown:
				case Client.Core.CurrentServiceState.Starting:
				case Client.Core.CurrentServiceState.Stopping:
				case Client.Core.CurrentServiceState.Stopped: _isRunningSubject.OnNext(false); break;

				default: throw new ArgumentOutOfRangeException("starting");
			}

			// Compares with the state before it is overwritten: any previous state other than
			// Started clears HasStartedFully, while Started followed by Started keeps it.
			if (_currentServiceState != Core.CurrentServiceState.Started) {
				// then we have no reason to believe we just STARTED STARTED fully
				_hasStartedFully = false;
			}

			_currentServiceState = starting;

			ChangedStateEventHandler handler = ChangedState;
			if (handler != null) {
				// The handler is copied to a local so the null check and the call see the same
				// delegate; the call is passed, with a label, to the queue that
				// SendChangedStateHasStarted also uses.
				_serializedChangedState.RunBrief("Changed state to " + starting, () => handler(starting));
			}
		}

		private static void SendChangedStateHasStarted() {
			// Reached only through the "Started" subscription; it sets the state directly and
			// pushes nothing to IsRunning.
			_hasStartedFully = true;
			_statusInquiryTimer.Change(-1, -1);
			_currentServiceState = Client.Core.CurrentServiceState.Started;

			ChangedStateEventHandler handler = ChangedState;
			if (handler != null) {
				_serializedChangedState.RunBrief("Changed state to has started", () => handler(Client.Core.CurrentServiceState.Started));
			}
		}

		public static bool HasStartedFully { get { return _hasStartedFully; } }

		private static readonly SerializedTaskQueue _serializedChangedState = new SerializedTaskQueue();

		private static bool _hasStartedFully = false;
		private static bool _lastStartedWantsWaitHandle = false;

		private static ServiceController EnsureInstalled() {
			ServiceController controller = null;

			try {
				ObvilinInstallHelper.EnsureServicePathCorrect();
				controller = new ServiceController("ObvilinService");
				// Reading Status throws when the service cannot be found, which sends control to
				// the install branch.
				ServiceControllerStatus status = controller.Status; // test
			} catch {
				try {
					// After installing, the controller is built and tested again; a failure in
					// either step shows an error box and requests shutdown.
					ObvilinInstallHelper.InstallObvilinService();

					try {
						controller = new ServiceController("ObvilinService");
						ServiceControllerStatus status = controller.Status; // test
					} catch {
						MessageBox.Show("Fatal error in installation of service 'ObvilinService'." + Environment.NewLine + "Please manually run 'Service_install.bat'", "Failed installation of service 'ObvilinService'", MessageBoxButton.OK, MessageBoxImage.Error);
						Application.Current.Shutdown();
					}
				} catch {
					MessageBox.Show("Could not install service 'ObvilinService'." + Environment.NewLine + "Please manually run 'Service_install.bat'", "Failed installation of service 'ObvilinService'", MessageBoxButton.OK, MessageBoxImage.Error);
					Application.Current.Shutdown();
				}
			}

			// Shutdown is only requested, so the method still returns here, and controller may be
			// null or name a service whose status cannot be read.
			return controller;
		}

		/// <returns>Null unless the service was running</returns>
		public static Task StopService() {
			ServiceController controller = EnsureInstalled();

			if (controller.Status == ServiceControllerStatus.Running) {
				// A Stopped service returns null; a pending or paused status asserts in debug
				// builds and returns null.
				return Task.Factory.StartNew(() => { controller.Stop(); });
			} else if (controller.Status == ServiceControllerStatus.Stopped) {
				// No need to do anything, we're already stopped!
				return null;
			}

			// unhandled status...
			Debug.Assert(false, controller.Status.ToString());
			return null;
		}
	}
}
