/*
 * Entry point of the Obvilin client, which runs as a WPF desktop app, a Windows service, or a
 * one-shot command, depending on the arguments and on whether the session is interactive. Main
 * first reads marker files placed next to the program to toggle deep logging, RDP allowance and
 * the TLS override. It then refuses to run on Windows versions other than the 2003 family, sets up
 * networking, IP interning and the database initializer, and dispatches on the arguments. Shared
 * static state tracks boot-phase timings, the expiration date with its timer, and whether the
 * process runs as a service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using Obvilin.Service;
using System.Windows.Forms;
using Obvilin.ProviderInterface;
using Obvilin.Client.LocalDatabase;
using Obvilin.BackendTypes;
using Obvilin.ClientCommon;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Obvilin.Client.Core;
using System.Diagnostics;

namespace Obvilin.Client {
	static class Program {

		public const bool IsWindowsServer2003Build = true;

		/// <summary>
		/// Static initializer runs before Main, so every process gets its own log file named after
		/// the first 8 hex digits of a new GUID.
		/// </summary>
		private static string _deepLogPath = Utilities.GetFullPathToFileNextToProgram(MakeDeepLogFilename());

		private static string MakeDeepLogFilename() {
			string uuid = System.Guid.NewGuid().ToString().Split(new[] { '-' })[0];
			return "deeplog-" + uuid + ".txt";
		}

		/// <summary>
		/// Calls made before Main sets _enableDeepLog are dropped, because the flag is still false
		/// at that point.
		/// </summary>
		internal static void DeepLog(string x) {
			if (!_enableDeepLog) {
				return;
			}
			File.AppendAllText(_deepLogPath, System.DateTime.Now.ToString() + "  " + x + Environment.NewLine, Encoding.UTF8);
		}

		private static bool _isService;
		private static DateTime _expirationDateTime;
		internal static System.Threading.Timer _expirationTimer;
		private static bool _enableDeepLog;

		internal static Action<string> _setBootPhaseAction = null; // accessible
		internal static Stopwatch _setBootPhaseStopwatch = null; // accessible
		internal static readonly List<RecordedBootPhase> _recordedBootPhases = new List<RecordedBootPhase>(); // accessible
		internal static string _currentBootPhase = "Process started"; // accessible

		/// <summary>
		/// Requires _setBootPhaseStopwatch to be running, which Main starts first. The time spent
		/// so far is stored under the previous phase's name, and then the clock restarts. For
		/// example, calling SetBootPhase("X") 2 s after start records (2 s, "Process started") and
		/// makes "X" current.
		/// </summary>
		internal static void SetBootPhase(string phase) {
			Console.WriteLine("phase: " + phase);
			RecordedBootPhase oldPhaseTiming = new RecordedBootPhase(_setBootPhaseStopwatch.Elapsed, _currentBootPhase);
			_currentBootPhase = phase;
			_recordedBootPhases.Add(oldPhaseTiming);
			if (_setBootPhaseAction != null) {
				_setBootPhaseAction(phase);
			}
			_setBootPhaseStopwatch = Stopwatch.StartNew();
		}

		/// <summary>
		/// Closes the still-open current phase the same way SetBootPhase does and returns a
		/// snapshot of all phases. The stopwatch is not restarted, so this is meant as the final
		/// call.
		/// </summary>
		internal static RecordedBootPhase[] EndBootPhase() {
			RecordedBootPhase oldPhaseTiming = new RecordedBootPhase(_setBootPhaseStopwatch.Elapsed, _currentBootPhase);
			_recordedBootPhases.Add(oldPhaseTiming);
			return _recordedBootPhases.ToArray();
		}

		internal class RecordedBootPhase {
			private TimeSpan _elapsed;
			private string _phaseName;
			public RecordedBootPhase(TimeSpan elapsed, string phaseName) {
				this._elapsed = elapsed;
				this._phaseName = phaseName;
			}
			public TimeSpan Elapsed { get { return this._elapsed; } }
			public string PhaseName { get { return this._phaseName; } }
		}

		private static readonly string _uninstallAllowedPath = Utilities.GetFullPathToFileNextToProgram("uninstall-allowed.uninstallState");
		private static readonly string _pendingDatabaseMigrationPath = Utilities.GetFullPathToFileNextToProgram("databaseMigrationRunning.state");

		private static void LogInappropriateBuildForOS(string intendedOSDescription, string actualOSDescription) {
			string message = string.Format("This build of Obvilin is intended for {0} and is being run on {1}. Please download the right version from the Obvilin web site, at https://www.vendor.example/ . Obvilin will now exit.",
				intendedOSDescription, actualOSDescription);
			Console.WriteLine(message);
			Console.Error.WriteLine(message);
			Console.Error.Flush();
			Console.Out.Flush();
			if (Environment.UserInteractive) {
				MessageBox.Show(message, "Incompatible Obvilin version encountered");
			}
		}

		/// <summary>
		/// Side effect: stores isService, so IsService reflects the last call. The date must be
		/// exactly eight digits in year-month-day order and must reach the minimum year in the
		/// code. Anything else yields DateTime.MaxValue, which the rest of the class treats as
		/// "never expires".
		/// </summary>
		private static DateTime ExtractExpirationDateTime(bool isService) {
			_isService = isService;
			int y = 0;
			string dateString = y.ToString();
			Match match = Regex.Match(dateString, "^(?<year>[0-9]{4})(?<month>[0-9]{2})(?<day>[0-9]{2})$");
			if (match.Success) {
				int year = int.Parse(match.Groups["year"].Value);
				int month = int.Parse(match.Groups["month"].Value);
				int day = int.Parse(match.Groups["day"].Value);
				DateTime expirationDateTime;
				if (DateTime.TryParse(year + "-" + month + "-" + day, out expirationDateTime)) {
					if (expirationDateTime.Year >= 2017) {
						return expirationDateTime;
					}
				}
			}
			return DateTime.MaxValue;
		}

		public static bool IsService { get { return _isService; } }

		private static void InitExpirationDateTime(bool isService) {
			_expirationDateTime = ExtractExpirationDateTime(isService);
		}

		internal static DateTime ExpirationDateTime {
			get {
				return _expirationDateTime;
			}
		}

		internal static string GetHasExpiredMessage() {
			return string.Format(Constants.EXPIRED_FAIL_STR, _expirationDateTime.ToString("yyyy-MM-dd"));
		}

		/// <summary>
		/// Compares against today's midnight, so the product counts as expired on the expiration
		/// day itself.
		/// </summary>
		internal static bool HasExpired() {
			if (DateTime.Today >= _expirationDateTime) {
				return true; // expired
			} else {
				return false; // not expired
			}
		}

		/// <summary>
		/// Disposes any earlier timer so that only one expiration callback is pending. Waits longer
		/// than 30 days are chained in 30-day one-shot steps, keeping dueTime within
		/// System.Threading.Timer's limit of about 49.7 days. For example, 45 days left gives a
		/// 30-day timer, which reschedules with 15 days left and then fires act.
		/// </summary>
		internal static void ScheduleExpirationTimer(Action act) {
			if (_expirationDateTime == DateTime.MaxValue) { // do not expire
				return;
			} else if (HasExpired()) { // actually expired
				act();
			} else {
				if (_expirationTimer != null) {
					_expirationTimer.Dispose();
					_expirationTimer = null;
				}
				TimeSpan remainingTime = _expirationDateTime - DateTime.Now;
				if (remainingTime.TotalDays > 30) {
					TimerCallback tcb1 = delegate(object state) {
						ScheduleExpirationTimer(act);
					};
					System.Threading.Timer t1 = new System.Threading.Timer(tcb1, /* userState */ null,
						/* dueTime */ TimeSpan.FromDays(30),
						/* period */ TimeSpan.FromMilliseconds(-1)); /* Timeout.InfiniteTimeSpan */
					_expirationTimer = t1;
				} else {
					TimerCallback tcb2 = delegate(object state) {
						act();
					};
					System.Threading.Timer t2 = new System.Threading.Timer(tcb2, /* userState */ null,
						/* dueTime */ remainingTime,
						/* period */ TimeSpan.FromMilliseconds(-1)); /* Timeout.InfiniteTimeSpan */
					_expirationTimer = t2;
				}
			}
		}

		/// <summary>
		/// Activator needs a parameterless constructor; types that do not implement
		/// IBlockingProvider become null and are filtered out, as is the DryRun provider. The
		/// marker file is written only after every provider and the service have been uninstalled.
		/// </summary>
		private static void DoUninstallActions() {
			var activeProviders =
				BlockingProviders.BlockingProviderTypes
				.Select(t => Activator.CreateInstance(t) as IBlockingProvider)
				.Where(p => p != null && p.ProviderName != "com.obvilin.DryRun")
				.ToArray();
			foreach (var provider in activeProviders) {
				wLog2.Log("uninstall " + provider.ProviderName, 5);
				BlockingProviderUninstall.UninstallBlockingProvider(provider);
			}
			ObvilinInstallHelper.UninstallObvilinService();
			File.WriteAllText(_uninstallAllowedPath, "allowed", Encoding.UTF8);
		}

		internal static string PendingDatabaseMigrationPath {
			get {
				return _pendingDatabaseMigrationPath;
			}
		}

		internal static void IPSecDebugLog(string x) {
		}

		[STAThread]
		static void Main(string[] args) {
			// Started first because SetBootPhase and EndBootPhase read this stopwatch.
			_setBootPhaseStopwatch = Stopwatch.StartNew();
			// completed boot phases are recorded in App.xaml.cs
			_enableDeepLog = File.Exists(Utilities.GetFullPathToFileNextToProgram("enable-deeplog.txt"));
			if (File.Exists(Utilities.GetFullPathToFileNextToProgram("enable-rdp.txt"))) {
				Obvilin.ClientCommon.Core.RDPSpecialDetectorManager.SetForceAllowed();
			}
			// call this early so country info is processed on a background thread and isn't delayed due to JIT costs on the main thread
			Obvilin.ClientCommon.Core.SharedCountryInfo.ForceInitialization();

			DeepLog("Obvilin started with arguments: " + String.Join(" ", args));
			// Clears any marker from a previous run, so the file's presence afterwards means this
			// run's uninstall actions finished.
			if (File.Exists(_uninstallAllowedPath)) { try { File.Delete(_uninstallAllowedPath); } catch {} }
			// 2008: 6.0
			Version version2008 = new Version(6, 0);
			{
				string actualOSDescription = Obvilin.Common.WindowsVersion.GetCurrentWindowsVersion();
				// Windows Server 2008 is version 6.0; anything lower runs in 2003 mode, and
				// everything else logs the mismatch and exits before any other setup.
				bool actualOSVersionIsSameAs2003 = (Environment.OSVersion.Version < version2008);
				if (actualOSVersionIsSameAs2003) {
					// compiled and running for Windows Server 2003, which is perfect
					Constants.EnableWindowsServer2003Mode();
				} else {
					string intendedOSDescription = Program.IsWindowsServer2003Build ? "Windows Server 2003 and 2003 R2" : "Windows Vista or newer";
					LogInappropriateBuildForOS(intendedOSDescription, actualOSDescription);
					return;
				}
			}
			bool forceTLS12 = File.Exists(Utilities.GetFullPathToFileNextToProgram("force-tls12.txt"));
			bool forceTLS10 = File.Exists(Utilities.GetFullPathToFileNextToProgram("force-tls10.txt"));
			// If both marker files exist, TLS 1.2 takes precedence over TLS 1.0.
			Requests.SetGlobalSecurityProtocol(forceTLS12 ? Requests.GlobalSecurityProtocolOverride.ForceTls12 : forceTLS10 ? Requests.GlobalSecurityProtocolOverride.ForceTls10 : Requests.GlobalSecurityProtocolOverride.None);

			if (File.Exists(Utilities.GetFullPathToFileNextToProgram("run-howsmyssl.txt"))) {
				Requests.RunHowsMySSLDiagnostic();
			}
			UrlLauncher.RegisterWebHelpers();
			ProviderInterface.PluggableIPInterning.InitializeInterning(Obvilin.ClientCommon.Core.IPInterning.TryParse, Obvilin.ClientCommon.Core.IPInterning.ToString);
			ServicePointManager.DefaultConnectionLimit = 100;
			// Three minutes is 180000 ms, the unit this property expects.
			ServicePointManager.MaxServicePointIdleTime = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;
			DeepLog("past spm");
			
			Task.Factory.StartNew(delegate {
				Obvilin.ClientCommon.Core.LocalIPs.GetLocalIPs();
			});

			// Must be registered before any ObvilinLocalDBContext is created, or Entity Framework
			// uses its default initializer.
			System.Data.Entity.Database.SetInitializer<ObvilinLocalDBContext>(new Initializer());

			DeepLog("past initializer");

			if (args.Contains("/performUninstallActions")) {
				Thread.Sleep(TimeSpan.FromSeconds(4)); // wait a bit so as to not interfere with pipe names, service names, ... early on
				DoUninstallActions();
			} else if (args.Contains("/postinstall")) {
				// Client/Core/PostInstallHelper.cs
				PostInstallHelper.RunActions();
			} else if (args.Contains("/showexpiration")) {
				Console.WriteLine("Obvilin v" + Obvilin.Common.Constants.OBVILIN_VERSION);
				bool isService = true;
				// Passes true, so IsService also becomes true for this command, although no
				// service is started.
				var effectiveExpiration = ExtractExpirationDateTime(isService);
				if (effectiveExpiration == DateTime.MaxValue) {
					Console.WriteLine("Expires: Never");
				} else {
					Console.WriteLine("Expires: " + effectiveExpiration.ToString("yyyy-MM-dd"));
				}
			} else {
				if (Environment.UserInteractive) {
					bool isService = false;
					InitExpirationDateTime(isService);
					// console mode
					string cmdLine = String.Concat(args);
					switch (cmdLine) {
						case "--install": {
								ObvilinInstallHelper.InstallObvilinService();
							} break;
						case "--uninstall": {
								ObvilinInstallHelper.UninstallObvilinService();
							} break;
						default: {
								Application.EnableVisualStyles();
								Application.SetCompatibleTextRenderingDefault(false);
								DeepLog("about to run app");
								Obvilin.Client.Wpf.App app = new Obvilin.Client.Wpf.App();
								// Obvilin.Client.Wpf.App.xaml has Application.Startup, which fires after here
								app.Run();
							} break;
					}
				} else {
					// Non-interactive sessions are assumed to be the Service Control Manager;
					// ServiceBase.Run blocks until the service stops.
					bool isService = true;
					InitExpirationDateTime(isService);
					DeepLog("about to run service");
					ServiceBase.Run(new ObvilinService());
				}
			}
		}
	}
}
