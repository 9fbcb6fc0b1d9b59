using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;

/// <summary>
/// Runs the special RDP detector next to the configuration file and turns its output lines
/// ("type|payload") into events: detections become StatusChanged, its log lines LogReceived.
/// </summary>
internal sealed class RdpSessionClient
{
    private readonly ILogger logger;
    private Process process;

    public RdpSessionClient(ILogger logger)
    {
        this.logger = logger;
    }

    public event EventHandler<ConnectionEventArgs> StatusChanged;

    public event EventHandler<StatusEventArgs> LogReceived;

    public void Start(string configPath, ushort port)
    {
        string detector = Path.Combine(Path.GetDirectoryName(configPath) ?? string.Empty, "Obvilin.SpecialRdpDetector.exe");
        var start = new ProcessStartInfo(detector, $"--port {port} --parentpid {Environment.ProcessId}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        try
        {
            process = Process.Start(start);
        }
        catch (Exception exception)
        {
            LogReceived?.Invoke(this, new StatusEventArgs(true, DateTime.UtcNow, "Could not start " + detector + ": " + exception.Message));
            return;
        }
        process.OutputDataReceived += (_, e) => OnLine(e.Data);
        process.BeginOutputReadLine();
    }

    public void Stop()
    {
        try
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }
        catch (InvalidOperationException)
        {
        }
        process = null;
    }

    private void OnLine(string line)
    {
        if (line == null)
        {
            return;
        }
        string[] parts = line.Split('|');
        switch (parts[0])
        {
            case "detection" when parts.Length == 5:
                var args = new ConnectionEventArgs();
                args.SetMode(parts[1] == "f" ? ConnectionMode.KnownFailure : parts[1] == "pf" ? ConnectionMode.PossibleFailure : ConnectionMode.PossibleSuccess);
                args.SetTimestamp(new DateTime(long.Parse(parts[2]), DateTimeKind.Utc));
                args.SetAddress(IPAddress.Parse(parts[3]));
                args.SetPort(ushort.Parse(parts[4]));
                StatusChanged?.Invoke(this, args);
                break;
            case "application-log" when parts.Length == 2:
            case "error-log" when parts.Length == 2:
                LogReceived?.Invoke(this, new StatusEventArgs(parts[0] == "error-log", DateTime.UtcNow, Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]))));
                break;
            default:
                logger.LogDebug("Unrecognized line from the RDP detector: {Line}", line);
                break;
        }
    }
}

/// <summary>
/// A log line of the RDP detector: whether it reports an error, when, and its text.
/// </summary>
public sealed class StatusEventArgs : EventArgs
{
    private readonly bool flag;
    private readonly DateTime timestamp;
    private readonly string message;

    public StatusEventArgs(bool flag, DateTime timestamp, string message)
    {
        this.flag = flag;
        this.timestamp = timestamp;
        this.message = message;
    }

    public bool GetFlag() => flag;

    public DateTime GetTimestamp() => timestamp;

    public string GetMessage() => message;
}

/// <summary>
/// What the RDP detector concluded about a connection attempt.
/// </summary>
public enum ConnectionMode
{
    KnownFailure,
    PossibleFailure,
    PossibleSuccess
}
