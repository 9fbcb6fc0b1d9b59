/*
 * Serves as the client's entry point and holds shared start-up state. Main reads flag files beside
 * the assembly, sets TLS, networking and database defaults, then picks one path from the arguments
 * and session type: uninstall and clear blocks, maintenance, printing the expiry date, installing
 * or removing the service, the desktop app, or running as a service. An expiry date is read once
 * per start into a static field, and ScheduleExpiry turns it into a chain of one-shot timers that
 * runs a caller's action when the date arrives. A step profiler pairs each logged message with the
 * time spent until the next one, and debug output goes to a freshly named file only when a flag
 * file exists at start.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

internal static class ClientProgram
{
	/// <summary>
	/// Until LoadExpiryDate runs this holds default(DateTime), for which IsExpired returns true.
	/// DateTime.MaxValue means no expiry date was found.
	/// </summary>
	private static System.DateTime expiryDate;

	/// <summary>
	/// Set as a side effect of every ReadExpiryDate call to its argument, and read back through
	/// IsForced.
	/// </summary>
	private static bool isForced;

	/// <summary>
	/// At most one pending timer is kept here; ScheduleExpiry disposes the previous one before
	/// creating another.
	/// </summary>
	internal static System.Threading.Timer expiryTimer;

	private static readonly string markerFilePath;

	private static readonly string stateFilePath;

	private static string debugLogPath;

	internal static System.Action<string> logSink;

	/// <summary>
	/// Must be started before LogMessage or GetLogEntries run, since both read Elapsed; Main starts
	/// it first thing.
	/// </summary>
	internal static System.Diagnostics.Stopwatch stopwatch;

	internal static readonly System.Collections.Generic.List<LogEntry> logEntries;

	/// <summary>
	/// Names the step currently being timed; its entry is written when the next message arrives.
	/// </summary>
	internal static string lastLogMessage;

	private static bool debugLogEnabled;

	static ClientProgram()
	{
		ClientProgram.logEntries = new System.Collections.Generic.List<LogEntry>();
		ClientProgram.lastLogMessage = StringResolver.GetString(2036219038);
		// The debug log name contains a new GUID fragment, so each process start writes to a
		// different file.
		ClientProgram.debugLogPath = EnvironmentInfo.ResolveAssemblyPath(ClientProgram.CreateDebugLogFileName());
		ClientProgram.markerFilePath = EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219060));
		ClientProgram.stateFilePath = EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219101));
		return;
	}

	private static string CreateDebugLogFileName()
	{
		System.Guid guid = System.Guid.NewGuid();
		char[] chrArray = new char[1];
		chrArray[0] = '-';
		string[] strArrays = guid.ToString().Split(chrArray);
		// Guid.ToString() gives five dash-separated hex groups, so strArrays[0] is the first eight
		// hex characters, placed between a resolved prefix and suffix.
		return string.Concat(StringResolver.GetString(2036219128), strArrays[0], StringResolver.GetString(2036219145));
	}

	internal static void WriteDebugLog(string message)
	{
		// debugLogEnabled is false until Main checks for the flag file, so calls made before that
		// are dropped.
		if (!ClientProgram.debugLogEnabled)
		{
			return;
		}

		System.IO.File.AppendAllText(ClientProgram.debugLogPath, System.DateTime.Now.ToString() + StringResolver.GetString(2036236625) + message + System.Environment.NewLine, System.Text.Encoding.UTF8);
		return;
	}

	internal static void ReservedStub(string format)
	{
		return;
	}

	/// <summary>
	/// Records the elapsed time of the previous step under the previous message, then makes
	/// nextAction the step being timed. The sink is optional, and the stopwatch is restarted on
	/// both paths so the next entry measures only the new step.
	/// </summary>
	internal static void LogMessage(string nextAction)
	{
		System.Console.WriteLine(StringResolver.GetString(2036219154) + nextAction);
		ClientProgram.LogEntry bProfileEntry = new ClientProgram.LogEntry(ClientProgram.stopwatch.Elapsed, ClientProgram.lastLogMessage);
		ClientProgram.lastLogMessage = nextAction;
		ClientProgram.logEntries.Add(bProfileEntry);
		if (ClientProgram.logSink == null)
		{
			ClientProgram.stopwatch = System.Diagnostics.Stopwatch.StartNew();
			return;
		}

		ClientProgram.logSink(nextAction);
		ClientProgram.stopwatch = System.Diagnostics.Stopwatch.StartNew();
		return;
	}

	internal static ClientProgram.LogEntry[] GetLogEntries()
	{
		// The unfinished current step is appended with its time so far, and each call adds another
		// such entry to the shared list.
		ClientProgram.LogEntry bProfileEntry = new ClientProgram.LogEntry(ClientProgram.stopwatch.Elapsed, ClientProgram.lastLogMessage);
		ClientProgram.logEntries.Add(bProfileEntry);
		return ClientProgram.logEntries.ToArray();
	}

	private static void ShowError(string message, string details)
	{
		string text = string.Format(StringResolver.GetString(2036219168), message, details);
		System.Console.WriteLine(text);
		System.Console.Error.WriteLine(text);
		System.Console.Error.Flush();
		System.Console.Out.Flush();
		// The message box appears only in an interactive session. When running as a service, the
		// text reaches only the console streams.
		if (System.Environment.UserInteractive)
		{
			System.Windows.Forms.MessageBox.Show(text, StringResolver.GetString(2036219361));
		}

		return;
	}

	private static System.DateTime ReadExpiryDate(bool fromFlags)
	{
		// Even the print-only command path passes through here, so isForced always reflects the
		// most recent read.
		ClientProgram.isForced = fromFlags;
		int source = 0;
		string sourceText = source.ToString();
		// The input is the text of the integer 0, matched against a resolved pattern. Only if
		// three named groups are captured does parsing go on.
		System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(sourceText, StringResolver.GetString(2036219409));
		if (match.Success)
		{
			int firstPart = int.Parse(match.Groups[StringResolver.GetString(2036255296)].Value);
			int secondPart = int.Parse(match.Groups[StringResolver.GetString(2036255317)].Value);
			int thirdPart = int.Parse(match.Groups[StringResolver.GetString(2036219477)].Value);
			// The three numbers are joined with a resolved separator and handed to
			// DateTime.TryParse, so the result depends on the current culture's date order.
			object[] parts = new object[5];
			parts[0] = firstPart;
			parts[1] = StringResolver.GetString(2036255052);
			parts[2] = secondPart;
			parts[3] = StringResolver.GetString(2036255052);
			parts[4] = thirdPart;
			System.DateTime parsedDate;
			if (System.DateTime.TryParse(string.Concat(parts), out parsedDate))
			{
				// Dates before 2017 are rejected in the same way as unparsable text, and both fall
				// through to MaxValue.
				if (!(parsedDate.Year < 2017))
				{
					return parsedDate;
				}
			}
		}

		return System.DateTime.MaxValue;
	}

	public static bool IsForced()
	{
		return ClientProgram.isForced;
	}

	private static void LoadExpiryDate(bool fromFlags)
	{
		ClientProgram.expiryDate = ClientProgram.ReadExpiryDate(fromFlags);
		return;
	}

	internal static System.DateTime GetExpiryDate()
	{
		return ClientProgram.expiryDate;
	}

	/// <summary>
	/// Returns a string with experation message and date of expiration.
	/// </summary>
	internal static string FormatExpiryText()
	{
		return string.Format(AppStatus.MessageText9, ClientProgram.GetExpiryDate().ToString(StringResolver.GetString(2036245821)));
	}

	/// <summary>
	/// Checks the expiry date. Returns true if the expiry date has been reached.
	/// </summary>
	internal static bool IsExpired()
	{
		// Compares against midnight today, so the expiry day itself counts as expired; for
		// example, an expiry of the 10th returns true from the 10th at 00:00.
		if (System.DateTime.Today < ClientProgram.expiryDate)
		{
			return false;
		}

		return true;
	}

	internal static void ScheduleExpiry(System.Action action)
	{
		// MaxValue means no expiry, so no timer is created and the action never runs.
		if (ClientProgram.expiryDate == System.DateTime.MaxValue)
		{
			return;
		}

		if (ClientProgram.IsExpired())
		{
			// An already reached date runs the action synchronously on the caller's thread.
			action();
			return;
		}

		if (ClientProgram.expiryTimer != null)
		{
			ClientProgram.expiryTimer.Dispose();
			ClientProgram.expiryTimer = null;
		}

		System.TimeSpan remaining = ClientProgram.expiryDate - System.DateTime.Now;
		// A Timer due time has to stay below about 49.7 days. Long waits are split so that each
		// timer fires after at most 30 days and re-enters this method, which recomputes the time
		// left. For example, 45 days left gives a 30-day hop, then a final 15-day timer; the -1 ms
		// period makes each timer fire once.
		if (remaining.TotalDays > 30.0)
		{
			ClientProgram.expiryTimer = new System.Threading.Timer(state => ClientProgram.ScheduleExpiry(action), null, System.TimeSpan.FromDays(30.0), System.TimeSpan.FromMilliseconds(-1.0));
		}
		else
		{
			ClientProgram.expiryTimer = new System.Threading.Timer(state => action(), null, remaining, System.TimeSpan.FromMilliseconds(-1.0));
		}

		return;
	}

	private static void UninstallAndClearBlocks()
	{
		System.Type[] providerTypes = BlockingProviderTypes.SupportedBlockingProviders;
		// Each supported type is created through its parameterless constructor. Types that do not
		// implement the interface become null, and IsUsableProvider drops them along with one
		// provider excluded by name.
		Obvilin.ProviderInterface.IBlockingProvider[] providers = providerTypes
			.Select<System.Type, Obvilin.ProviderInterface.IBlockingProvider>(ClientProgram.CreateProvider)
			.Where(ClientProgram.IsUsableProvider)
			.ToArray();
		int index = 0;
		while (index < providers.Length)
		{
			Obvilin.ProviderInterface.IBlockingProvider provider = providers[index];
			Obvilin.ClientCommon.wLog2.Log(StringResolver.GetString(2036219487) + provider.ProviderName, 5);
			BlockingProviderStore.ReplaceBlocksIfListed(provider);
			index++;
		}

		ServiceInstaller.UninstallService();
		// The marker file is written only after every provider and the service uninstall have
		// finished. Main deletes it at the next start.
		System.IO.File.WriteAllText(ClientProgram.markerFilePath, StringResolver.GetString(2036219502), System.Text.Encoding.UTF8);
		return;
	}

	internal static string GetStateFilePath()
	{
		return ClientProgram.stateFilePath;
	}

	[System.STAThread]
	private static void Main(string[] args)
	{
		ClientProgram.stopwatch = System.Diagnostics.Stopwatch.StartNew();
		// Flag files are checked only here, once per process; creating one later has no effect
		// until restart.
		ClientProgram.debugLogEnabled = System.IO.File.Exists(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219516)));
		if (System.IO.File.Exists(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219543))))
		{
			Obvilin.ClientCommon.Core.RDPSpecialDetectorManager.SetForceAllowed();
		}

		Obvilin.ClientCommon.Core.SharedCountryInfo.ForceInitialization();
		ClientProgram.WriteDebugLog(StringResolver.GetString(2036219554) + string.Join(StringResolver.GetString(2036259375), args));
		if (System.IO.File.Exists(ClientProgram.markerFilePath))
		{
			try
			{
				// A failed delete is ignored, so a marker locked by another process does not stop
				// start-up.
				System.IO.File.Delete(ClientProgram.markerFilePath);
			}
			catch { }
		}

		System.Version osVersion = System.Environment.OSVersion.Version;
		System.Version minimumVersion = new System.Version(6, 0);
		string windowsVersion = Obvilin.Common.WindowsVersion.GetCurrentWindowsVersion();
		// Below version 6.0 the error is shown and Main returns without any further set-up.
		if (osVersion < minimumVersion)
		{
			ClientProgram.ShowError(StringResolver.GetString(2036219594), windowsVersion);
		}
		else
		{
			bool strictFlagExists = System.IO.File.Exists(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219648)));
			bool compatibleFlagExists = System.IO.File.Exists(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219678)));
			// Strict takes precedence when both flag files exist.
			BackendClient.ApplyTlsProtocol(strictFlagExists ? BackendClient.TlsMode.Strict : compatibleFlagExists ? BackendClient.TlsMode.Compatible : BackendClient.TlsMode.Default);
			if (System.IO.File.Exists(EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036219700))))
			{
				BackendClient.FetchVersionAsync();
			}

			UrlLauncher.RegisterWebHelpers();
			Obvilin.ProviderInterface.PluggableIPInterning.InitializeInterning(Obvilin.ClientCommon.Core.IPInterning.TryParse, Obvilin.ClientCommon.Core.IPInterning.ToString);
			// Sets process-wide HTTP defaults: 100 connections per endpoint, and idle connections
			// kept for 180000 ms, i.e. three minutes.
			global::System.Net.ServicePointManager.DefaultConnectionLimit = 100;
			global::System.Net.ServicePointManager.MaxServicePointIdleTime = (int)System.TimeSpan.FromMinutes(3.0).TotalMilliseconds;
			ClientProgram.WriteDebugLog(StringResolver.GetString(2036219724));
			System.Threading.Tasks.TaskFactory taskFactory = System.Threading.Tasks.Task.Factory;
			// Local IPs are gathered on a pool thread that is not awaited, so later code may run
			// before it finishes.
			taskFactory.StartNew(new System.Action(ClientProgram.LoadLocalIPs));
			System.Data.Entity.Database.SetInitializer<Obvilin.Client.LocalDatabase.ObvilinLocalDBContext>(new Obvilin.Client.LocalDatabase.Initializer());
			ClientProgram.WriteDebugLog(StringResolver.GetString(2036219741));
			// Argument switches are matched anywhere in args and take priority over the
			// interactive/service choice. The uninstall switch first waits four seconds.
			if (global::System.Linq.Enumerable.Contains<string>(args, StringResolver.GetString(2036219754)))
			{
				System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(4.0));
				ClientProgram.UninstallAndClearBlocks();
			}
			else if (global::System.Linq.Enumerable.Contains<string>(args, StringResolver.GetString(2036219787)))
			{
				MaintenanceRunner.bhm();
			}
			else if (global::System.Linq.Enumerable.Contains<string>(args, StringResolver.GetString(2036219812)))
			{
				System.Console.WriteLine(StringResolver.GetString(2036219826));
				System.DateTime readDate = ClientProgram.ReadExpiryDate(true);
				if (readDate == System.DateTime.MaxValue)
				{
					System.Console.WriteLine(StringResolver.GetString(2036219850));
				}
				else
				{
					System.Console.WriteLine(StringResolver.GetString(2036219873) + readDate.ToString(StringResolver.GetString(2036245821)));
				}
			}
			else if (System.Environment.UserInteractive)
			{
				ClientProgram.LoadExpiryDate(false);
				// Unlike the switches above, the whole argument list is concatenated and compared
				// exactly, so extra arguments fall through to the desktop app.
				string command = string.Concat(args);
				if (command == StringResolver.GetString(2036219889))
				{
					ServiceInstaller.InstallService();
				}
				else if (command == StringResolver.GetString(2036217857))
				{
					ServiceInstaller.UninstallService();
				}
				else
				{
					System.Windows.Forms.Application.EnableVisualStyles();
					System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
					ClientProgram.WriteDebugLog(StringResolver.GetString(2036217875));
					Obvilin.Client.Wpf.App app = new Obvilin.Client.Wpf.App();
					app.Run();
				}
			}
			else
			{
				// Without an interactive session the process runs as a service, and the expiry
				// date is read with the forced flag set.
				ClientProgram.LoadExpiryDate(true);
				ClientProgram.WriteDebugLog(StringResolver.GetString(2036217896));
				System.ServiceProcess.ServiceBase.Run(new ObvilinService());
			}
		}

		return;
	}

	private static Obvilin.ProviderInterface.IBlockingProvider CreateProvider(System.Type type) => System.Activator.CreateInstance(type) as Obvilin.ProviderInterface.IBlockingProvider;

	private static bool IsUsableProvider(Obvilin.ProviderInterface.IBlockingProvider provider)
		=> provider != null && provider.ProviderName != StringResolver.GetString(2036242575);

	private static void LoadLocalIPs()
	{
		Obvilin.ClientCommon.Core.LocalIPs.GetLocalIPs();
		return;
	}

	/// <summary>
	/// Holds a step's message and the time spent on it; neither value changes after construction.
	/// </summary>
	internal sealed class LogEntry
	{
		private System.TimeSpan duration;

		private string message;

		public LogEntry(System.TimeSpan timeElapsed, string full_action_string)
		{
			this.duration = timeElapsed;
			this.message = full_action_string;
		}

		public System.TimeSpan GetDuration()
		{
			return this.duration;
		}

		public string GetMessage()
		{
			return this.message;
		}
	}
}
