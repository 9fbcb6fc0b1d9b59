using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Known;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

/// <summary>
/// The console's licence database: what the directory told it about the accounts it is signed in
/// to (their nodes and licence groups), kept in the app data store between runs.
/// </summary>
internal interface IUpgradeService : IUdpAnnouncementReceiverLicenseGroupDelegate
{
    LicenseGroupResolver GetResolver();

    /// <summary>
    /// Fires when the accounts the console is signed in to changed, so the directory is asked again.
    /// </summary>
    IObservable<Unit> ObserveLicenseDatabaseUpdated();

    MessageQueue OfflineMessageQueue { get; }

    /// <summary>
    /// Asks the directory for what it knows of the signed-in accounts and hands the reply, with
    /// the tickets it was asked with, to the callback; no reply, no call.
    /// </summary>
    void ExecuteWhenDatabaseGathersInfo(Action<DirectoryCollectedConsoleInfoResponseModel, IReadOnlyList<AuthenticationTicket>> whenGathered);

    /// <summary>
    /// The licence groups known from the accounts.
    /// </summary>
    internal sealed class LicenseGroupResolver
    {
        private readonly MutableCurrentValue<IReadOnlyList<AppDataStore.LicenseGroupInfo>> snapshot;

        public LicenseGroupResolver(IReadOnlyList<AppDataStore.LicenseGroupInfo> known)
        {
            snapshot = new MutableCurrentValue<IReadOnlyList<AppDataStore.LicenseGroupInfo>>(known, Lifetime.AppLifetime);
        }

        public ICurrentValue<IReadOnlyList<AppDataStore.LicenseGroupInfo>> GetSnapshot() => snapshot.CurrentValue;

        /// <summary>
        /// Publishes only a changed list, so storing the same groups again starts nothing.
        /// </summary>
        internal void Update(IReadOnlyList<AppDataStore.LicenseGroupInfo> known)
        {
            if (!snapshot.Value.SequenceEqual(known))
            {
                snapshot.Update(known);
            }
        }
    }

    /// <summary>
    /// Notes on the database's work, written to the in-app log.
    /// </summary>
    internal sealed class MessageQueue
    {
        private readonly InAppLogger logger = InAppLog.MakeLogger("licensedatabase");

        public void Add(string message) => logger.Log(message);
    }
}

/// <summary>
/// The licence database over the directory and the app data store.
/// </summary>
internal sealed class UpgradeService : IUpgradeService
{
    private readonly RemoteApiClient directory;
    private readonly AppDataStore store;
    private readonly ICurrentValue<NodeIdentity?> identity;
    private readonly ICurrentValue<IReadOnlyList<AuthenticationTicket>> tickets;
    private readonly IUpgradeService.LicenseGroupResolver resolver;

    public UpgradeService(RemoteApiClient directory, AppDataStore store, ICurrentValue<NodeIdentity?> identity, ICurrentValue<IReadOnlyList<AuthenticationTicket>> tickets)
    {
        this.directory = directory;
        this.store = store;
        this.identity = identity;
        this.tickets = tickets;
        resolver = new IUpgradeService.LicenseGroupResolver(store.LoadKnownLicenseGroups());
    }

    public IUpgradeService.MessageQueue OfflineMessageQueue { get; } = new();

    public IUpgradeService.LicenseGroupResolver GetResolver() => resolver;

    public IObservable<Unit> ObserveLicenseDatabaseUpdated() => Observable.Skip<IReadOnlyList<AuthenticationTicket>>(tickets, 1).Select(_ => Unit.Default);

    /// <summary>
    /// An announcement names its licence group by two bytes from each end of the group ID's text;
    /// every known group with the same bytes is a candidate.
    /// </summary>
    public IReadOnlyList<Guid> ResolveLicenseGroupIDs(Tuple<byte, byte, byte, byte> partialLicenseGroupID)
        => resolver.GetSnapshot().Value
            .Select(g => g.LicenseGroupID)
            .Where(id => partialLicenseGroupID.Equals(UdpAnnouncementBaseCrypto.GetPartialLicenseGroupID(id)))
            .ToList();

    public void ExecuteWhenDatabaseGathersInfo(Action<DirectoryCollectedConsoleInfoResponseModel, IReadOnlyList<AuthenticationTicket>> whenGathered)
    {
        var askedWith = tickets.Value;
        if (identity.Value is not { } nodeIdentity)
        {
            OfflineMessageQueue.Add("No node identity yet");
            return;
        }
        _ = Task.Run(async () =>
        {
            var result = await directory.GetCollectedConsoleInfoAsync(nodeIdentity, askedWith);
            result.WhenSuccessful(info =>
            {
                Store(info);
                whenGathered(info, askedWith);
            });
        });
    }

    /// <summary>
    /// Keeps the accounts and licence groups the directory reported.
    /// </summary>
    private void Store(DirectoryCollectedConsoleInfoResponseModel info)
    {
        store.SaveKnownAccounts(info.CollectedConsoleInfo
            .Select(a => new AppDataStore.AccountInfo(a.AccountID, a.AccountName, a.Email, a.AccountNeutralIdentifier))
            .ToList());
        store.SaveKnownLicenseGroups(info.CollectedConsoleInfo
            .SelectMany(a => a.LicenseGroupInfos.Select(g => new AppDataStore.LicenseGroupInfo(g.LicenseGroupID, a.AccountID, g.Name)))
            .ToList());
        resolver.Update(store.LoadKnownLicenseGroups());
    }
}
