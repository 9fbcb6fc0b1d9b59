using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;

internal sealed class RemoteAccessManager
{
    private readonly AppContext _appContext;
    private readonly ILogger<RemoteAccessManager> _logger;
    private RdpSessionClient? _sessionClient;
    private readonly string _configPath;
    private readonly IObservable<ConnectionEventArgs> _sessionStatus;
    private readonly Subject<ConnectionEventArgs> _sessionStatusSubject;
    /// <summary>
    /// Starts disabled on port 3389 until Configure is called.
    /// </summary>
    private RemoteAccessSettings _configuration = new RemoteAccessSettings(false, 3389);

    public RemoteAccessManager(AppContext appContext, ILogger<RemoteAccessManager> logger)
    {
        _appContext = appContext;
        _logger = logger;
        _sessionStatusSubject = new Subject<ConnectionEventArgs>();
        _sessionStatus = _sessionStatusSubject.AsObservable();

        // A marker file in the config directory turns the helper on for the whole process through
        // the static flag.
        if (appContext.GetConfigDirectory().GetChild(StringTable.GetPropertyName(-1584542948)).Exists())
        {
            ForceEnable();
        }
        // Uses the config file next to the program's parent directory if present, otherwise the
        // same name in a subdirectory, whether or not that file exists.
        string configFile = appContext.GetProgramDirectory().GetParent().GetChild(StringTable.GetPropertyName(-1584543007)).GetFullPath();
        if (!File.Exists(configFile))
        {
            string fallbackFile = appContext.GetProgramDirectory().GetParent().GetChildDirectory(StringTable.GetPropertyName(-1584543009)).GetChild(StringTable.GetPropertyName(-1584543007)).GetFullPath(); _configPath = fallbackFile;
        }
        else
        {
            _configPath = configFile;
        }
    }

    private static bool _alwaysTryToEstablishEmptyConnectionWhenNetworkEnabled = false;
    private static readonly bool IsATestingProject = EnvironmentInfo.IsDebug();

    public static void ForceEnable()
    {
        _alwaysTryToEstablishEmptyConnectionWhenNetworkEnabled = true;
    }

    /// <summary>
    /// Debug builds are always enabled, independent of ForceEnable.
    /// </summary>
    public static bool IsEnabled()
    {
        return IsATestingProject || _alwaysTryToEstablishEmptyConnectionWhenNetworkEnabled;
    }

    /// <summary>
    /// Accepts 1 to 65534 only; 0, negatives and 65535 give null.
    /// </summary>
    public static ushort? ToPort(long portNumber)
    {
        if (portNumber > 0 && portNumber < UInt16.MaxValue) return (ushort)portNumber;
        return null;
    }

    public void Configure(bool enabled, ushort portNumber)
    {
        // Port 0 cannot be listened on, so it forces the helper off.
        if (portNumber == 0)
        {
            enabled = false;
        }

        var newConfiguration = new RemoteAccessSettings(enabled, portNumber);
        var oldConfiguration = _configuration;
        // The new settings are kept even when the helper is disabled, so a later call compares
        // against them.
        _configuration = newConfiguration;

        if (!IsEnabled())
        {
            _logger.LogInformation(StringTable.GetPropertyName(-1584543071));
            return;
        }

        _logger.LogInformation(StringTable.GetPropertyName(-1584543112), newConfiguration.Enabled, newConfiguration.Port);

        if (newConfiguration.Enabled)
        {
            // A port change needs a restart: stopping clears the client so the block below starts
            // a new one on the new port.
            if (oldConfiguration.Enabled && oldConfiguration.Port != newConfiguration.Port)
            {
                StopSession();
            }

            // An existing client on an unchanged port is left running.
            if (_sessionClient == null)
            {
                _sessionClient = new RdpSessionClient(_logger);
                _sessionClient.StatusChanged += OnSessionStatus;
                _sessionClient.LogReceived += OnSessionLog;
                _sessionClient.Start(GetConfigPath(), newConfiguration.Port);
            }
            return;
        }

        StopSession();
    }

    public string GetConfigPath()
    {
        return _configPath;
    }

    public IObservable<ConnectionEventArgs> GetStatusStream()
    {
        return _sessionStatus;
    }

    public void StopSession()
    {
        // Handlers are detached before Stop so no events reach this manager after it lets go of
        // the client. Safe to call repeatedly.
        if (_sessionClient != null)
        {
            _sessionClient.StatusChanged -= OnSessionStatus;
            _sessionClient.LogReceived -= OnSessionLog;
            _sessionClient.Stop();
            _sessionClient = null;
        }
    }

    public void OnSessionStatus(object sender, ConnectionEventArgs e)
    {
        // Subscribers are notified before the console line is written.
        _sessionStatusSubject.OnNext(e);
        Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584543195), e.GetAddress().ToString(), e.GetPort(), e.GetTimestamp().ToString(), e.GetMode()));
    }

    public void OnSessionLog(object sender, StatusEventArgs e)
    {
        _logger.Log(e.GetFlag() ? LogLevel.Error : LogLevel.Information, StringTable.GetPropertyName(-1584542219), e.GetTimestamp(), e.GetMessage());
    }

    public sealed record RemoteAccessSettings(bool Enabled, ushort Port);
}
