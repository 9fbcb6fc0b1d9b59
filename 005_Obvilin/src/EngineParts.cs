#nullable enable
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Threading;
using MessagePack;

/// <summary>
/// How often the engine's timed jobs run.
/// </summary>
internal sealed class TimerPolicy
{
}

/// <summary>
/// Hands on block reports to the backend.
/// </summary>
internal sealed class ReportSender
{
}

/// <summary>
/// A detector notice passed between the relay link and the engine.
/// </summary>
[MessagePackObject]
public sealed class Detector2 : UnionMessage
{
}

/// <summary>
/// A cancellation notice passed between the relay link and the engine.
/// </summary>
[MessagePackObject]
public sealed class CancelMessage : UnionMessage
{
}

/// <summary>
/// A value that follows whichever source was set last (none at first).
/// </summary>
internal sealed class ObservableList<T>
{
    private readonly ObservableValue<T> value = new ObservableValue<T>(default!, null);
    private readonly SerialDisposable source = new SerialDisposable();

    public void SetSource(IObservable<T> newSource)
    {
        source.Disposable = newSource.Subscribe(value.Update);
    }

    public StateObservable<T> GetObservable() => value.AsObservable();
}

/// <summary>
/// The relay link's health as the backend reports it.
/// </summary>
internal sealed class LinkHealthSource
{
}

/// <summary>
/// The relay links of a session; Reset measures them again.
/// </summary>
internal sealed class RefreshCoordinator<TSession, TProvider>
{
    private readonly Action refresh;

    public RefreshCoordinator(Action refresh)
    {
        this.refresh = refresh;
    }

    public void Reset() => refresh();
}

/// <summary>
/// The service's health check; a poke runs it at once instead of at its next turn.
/// </summary>
internal sealed class HealthCheckHandle
{
    private int pokes;

    public void Poke() => Interlocked.Increment(ref pokes);
}

/// <summary>
/// The detectors' run, stopped with the engine.
/// </summary>
internal sealed class DetectorEngine
{
    private readonly CancellationTokenSource running = new CancellationTokenSource();

    public void Stop() => running.Cancel();
}

/// <summary>
/// A file to import, such as an association file dropped into the configuration folder.
/// </summary>
internal class ImportFileRequest
{
    public ImportFileRequest(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}

internal static class TextValidator
{
    /// <summary>
    /// The text trimmed, or null when it is null or only white space.
    /// </summary>
    public static string? TrimIfValid(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}

/// <summary>
/// An error a connection's processing raised on purpose to end it; not worth logging.
/// </summary>
internal sealed class ProcessingException : Exception
{
    public ProcessingException(string message) : base(message)
    {
    }
}

internal static class ExceptionFilter
{
    /// <summary>
    /// Cancellations are expected when the service or a connection stops.
    /// </summary>
    public static bool IsIgnorable(Exception ex) => ex is OperationCanceledException;
}

/// <summary>
/// Event-log ids of the service's own entries, and the texts its licence mails use.
/// </summary>
internal static class EventCodes
{
    public const int ServiceStarted = 1000;
    public const int ServiceStopping = 1001;
    public const int ServiceStopped = 1002;

    public static readonly string NewObvilinWebsiteUrl = StringTable.GetPropertyName(-1584452915);

    public static readonly string SupportEmailSubjectPrefix = StringTable.GetPropertyName(-1584452837) + "{0}";
}

/// <summary>
/// Whether the engine runs as the service (started and stopped by the service manager) rather than
/// as a debug run.
/// </summary>
internal sealed class ServiceHostState
{
    private readonly bool runningAsService;

    public ServiceHostState(bool runningAsService)
    {
        this.runningAsService = runningAsService;
    }

    public bool NotRunningAsService() => !runningAsService;
}

/// <summary>
/// The node's identity as the service's status metrics show it.
/// </summary>
internal sealed class StatusProperties : ConfigurationBase
{
    private StringValueProperty _nodeId = null!;

    private StringValueProperty _certificate = null!;

    public StatusProperties() : base(nameof(StatusProperties))
    {
    }

    public StringValueProperty GetNodeId() => _nodeId;

    private void SetNodeId(StringValueProperty value) => _nodeId = value;

    public StringValueProperty GetCertificate() => _certificate;

    private void SetCertificate(StringValueProperty value) => _certificate = value;
}

/// <summary>
/// The paired account as the service's status metrics show it.
/// </summary>
internal sealed class AccountProperties : ConfigurationBase
{
    private StringValueProperty _accountId = null!;

    public AccountProperties() : base(nameof(AccountProperties))
    {
    }

    public StringValueProperty GetAccountId() => _accountId;

    private void SetAccountId(StringValueProperty value) => _accountId = value;
}

/// <summary>
/// The GeoIP database the service looks countries up in: none is installed until one is
/// downloaded, so both are null then.
/// </summary>
internal sealed class GeoIpDatabase
{
    private string? databaseType;
    private string? databaseVersion;
    private bool loaded;

    /// <summary>
    /// Loads the newest GeoIP database file in the data folder: its type is the file's name, its
    /// version the time it was written.
    /// </summary>
    public Task LoadAsync(AppContext context)
    {
        FolderPath folder = context.GetDataFolder();
        FileInfo? newest = folder.Exists() ? new DirectoryInfo(folder.GetFullPath()).GetFiles("*.mmdb").OrderByDescending(file => file.LastWriteTimeUtc).FirstOrDefault() : null;
        loaded = newest != null;
        databaseType = newest?.Name;
        databaseVersion = newest?.LastWriteTimeUtc.ToString("O", CultureInfo.InvariantCulture);
        return Task.CompletedTask;
    }

    public bool GetState() => loaded;

    public string? GetDatabaseType() => databaseType;

    public string? GetDatabaseVersion() => databaseVersion;
}

/// <summary>
/// Whether a key is in each of two dictionaries, with its value in each.
/// </summary>
internal sealed class LookupResult<T1, T2, T3, T4>
{
    public LookupResult(T1 first, T2 second, T3 third, T4 fourth)
    {
        First = first;
        Second = second;
        Third = third;
        Fourth = fourth;
    }

    public T1 First { get; }

    public T2 Second { get; }

    public T3 Third { get; }

    public T4 Fourth { get; }
}

/// <summary>
/// The secret the node contributes to a licence check (8 bytes).
/// </summary>
internal sealed class SecretRef
{
    public SecretRef(byte[] bytes)
    {
        Bytes = bytes;
    }

    public byte[] Bytes { get; }
}

/// <summary>
/// What the node reports about itself with a licence check.
/// </summary>
internal sealed class AccountFilter
{
}

/// <summary>
/// Names (country codes) from whichever resolver the session holds now, none while it holds none.
/// </summary>
internal sealed class SessionNameResolver : INameResolver
{
    private readonly SessionHolder holder;

    public SessionNameResolver(SessionHolder holder)
    {
        this.holder = holder;
    }

    public string? ResolveName(System.Net.IPAddress address, ArvWrapper arvWrapper) => holder.GetSession()?.ResolveName(address, arvWrapper);
}

/// <summary>
/// Where the block database's configuration is published: the hosted settings the consoles
/// mirror.
/// </summary>
internal sealed class ConfigurationProvider
{
    private readonly Obvilin.BlipData.ObvilinService.Hoster.SettingsConfigurationRoot settings;

    public ConfigurationProvider(Obvilin.BlipData.ObvilinService.Hoster.SettingsConfigurationRoot settings)
    {
        this.settings = settings;
    }

    public void PublishRuleGroups(System.Collections.Generic.IReadOnlyList<(Guid, string, long)> ruleGroups)
    {
        settings.RuleGroups.ReplaceEntireContents(System.Linq.Enumerable.ToDictionary(ruleGroups, group => group.Item1, group => new Obvilin.BlipData.Common.RuleGroupInfo(group.Item1, group.Item2, group.Item3)));
    }
}

