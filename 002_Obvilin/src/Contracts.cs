/*
 * Declares the shared contracts used across the client: two enums, a ban-change delegate, a pair
 * struct and interfaces for bans, pardons, block checks, archives, observations, events,
 * serialization and email. Only declarations appear here, so all behaviour comes from the
 * implementing types. Several contracts are built by combining others: IBanEventSource joins
 * IBanApplier and IBanStore, IBanChannel extends IBlockingClient, and IItemEnumerator<T> extends
 * IIterator and IRefreshable.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obvilin.Client;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using ArchiveData = Obvilin.ClientCommon.WPF.ArchiveData;
using BanInstruction = Obvilin.Client.BanInstruction;
using BlockCondition = Obvilin.Client.BlockCondition;

/// <summary>
/// Every member is given an explicit number, so reordering or inserting members does not change the
/// value of an existing one.
/// </summary>
public enum LogSectionKind
{
    BackfilledIPEventObservationTypes = 0,
    SpecialLogSections = 1,
}

internal enum LicenseStatus
{
    NoLocalLicense = 0,
    NoContactWithServer = 1,
    InvalidLicense = 2,
    ValidLicense = 3,
    LicenseExpired = 4,
}

public delegate void BanInstructionsHandler(BanInstruction[] instructions);

/// <summary>
/// An implementer both applies and stores bans and lets callers register and remove
/// BanInstructionsHandler callbacks, each of which receives an array of instructions.
/// </summary>
public interface IBanEventSource : IBanApplier, IBanStore
{
    void AddBanChangedHandler(BanInstructionsHandler handler);

    void RemoveBanChangedHandler(BanInstructionsHandler handler);
}

internal struct IntPair
{
    public int First;
    public int Second;
}

internal interface IXmlRepositoryEntry
{
    void LoadFromXml(XElement element, RepositoryFactory factory);

    XElement SaveToXml(RepositoryFactory factory);

    string GetName();

    string GetDescription();
}

internal interface IIterator
{
    bool MoveNext();

    object GetCurrent();

    void Reset();
}

internal interface IItemCollection<T> : IDataSourceProvider
{
    IItemEnumerator<T> GetEnumerator();
}

/// <summary>
/// T must derive from BaseObservation, so the listener returned by GetListener is typed to that
/// observation kind.
/// </summary>
public interface IDetectorObservationSink<T> : IBanChannel, IBlockingClient where T : BaseObservation
{
    IDetectorObservationListener<T> GetListener();
}

internal interface IFlushable
{
    void Flush();
}

public interface IBanStore
{
    BanInstruction[] GetBans();

    Tuple<BanInstruction, DateTime>[] GetBanTimestamps();

    IPAddress[] GetBannedAddresses();
}

/// <summary>
/// T must be a reference type implementing IObservation; the two methods convert in opposite
/// directions, from an observation to a DetectorLog and from ArchiveData back to an observation.
/// </summary>
public interface IObservationConverter<T> where T : class, IObservation
{
    DetectorLog CreateDetectorLog(T observation);

    T ParseObservation(ArchiveData data);
}

internal interface IItemEnumerator<T> : IIterator, IRefreshable
{
    /// <summary>
    /// The new modifier hides the object-returning IIterator.GetCurrent, so an implementer must
    /// provide both, the typed one and the untyped one.
    /// </summary>
    new T GetCurrent();
}

public interface IProcessor
{
    bool TryProcess(Obvilin.Client.Universe host, CancellationToken cancellationToken);

    void Shutdown();
}

public interface IServiceEventSubscriber
{
    IDisposable Subscribe(Action<ServiceEvent[]> handler, string subscriberName, string[] eventTypes);
}

public interface IBanApplier
{
    void ApplyBans(BanInstruction[] instructions, Action onCompleted);
}

public interface ISerializer
{
    byte[] Serialize(string[] values, bool compress);
}

internal interface INameSetter
{
    void SetName(string name);
}

public interface IEventPublisher
{
    void Publish(ServiceEvent serviceEvent, bool toLoopback);

    void PublishMany(ServiceEvent[] serviceEvents, bool toLoopback);
}

internal interface IBanPardonStore
{
    BanPardon GetPardon(IPAddress address);

    DateTime GetBanExpiry(IPAddress address);

    BanPardon[] GetPardons();

    void SetPardon(BanPardon pardon, bool save);

    void ProcessWithCancellation(Obvilin.Client.Universe host, CancellationToken cancellationToken);

    Action<IPAddress[]> GetChangeCallback();

    void SetChangeCallback(Action<IPAddress[]> callback);
}

/// <summary>
/// Implementers must also provide Dispose, because the interface inherits IDisposable.
/// </summary>
internal interface IBlockChecker : IDisposable
{
    bool IsBlocked(IPAddress address, DateTime time, BlockCondition[] conditions);

    bool IsAddressBanned(IPAddress address);

    bool HasActiveBlocks();
}

public interface IBanChannel : IBlockingClient
{
    void ApplyBanInstructions(BanInstruction[] instructions);

    void ApplyUnbans(IPAddress[] addresses);

    void Refresh();

    void ReloadBans();

    void ReportStatus(string status);

    void ConfigureRemoting(bool enabled, ushort port);
}

internal interface IArchiveStore
{
    ArchiveData[] GetArchiveDataDroppingOlderData(string key, DateTime olderThan, bool drop);

    void DropOlderData(string key, DateTime olderThan);

    void Archive(ArchiveData[] data);
}

internal interface IEmailSender
{
    void Initialize(Obvilin.Client.Universe host);

    Task SendAsync(string subject, string body, CommandType commandType, Attachment[] attachments, bool isHtml);
}
