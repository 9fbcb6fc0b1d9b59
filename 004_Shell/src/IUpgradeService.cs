using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Known;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

/// <summary>
/// The console's licence database: what the directory told it about the accounts it is signed in
/// to (their nodes and licence groups), kept in the app data store between runs.
/// </summary>
internal partial interface IUpgradeService : IUdpAnnouncementReceiverLicenseGroupDelegate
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
    /// The accounts signed in to, by account ID.
    /// </summary>
    ICurrentValue<IReadOnlyDictionary<Guid, Session>> GetSessions();

    /// <summary>
    /// Keeps a sign-in made in the login window, with the account's discriminant.
    /// </summary>
    void AddSession(EndpointInfo2 endpoint, string discriminant);

    /// <summary>
    /// Keeps the sign-in that answered a request for a session.
    /// </summary>
    void CompleteLogin(long queryId, SessionKey key, AuthenticationTicketInformation session);

    /// <summary>
    /// What the directory last told of an account, and each later change.
    /// </summary>
    InfoSource<AppDataStore.AccountInfo> ForAccount(Guid accountID);

    /// <summary>
    /// An item the directory tells of, by ID: pending until the directory has answered since the
    /// start (unless the store knew it), unavailable while it is not known.
    /// </summary>
    internal sealed class InfoValue<T> where T : class
    {
        private readonly Guid id;
        private readonly bool pending;

        public InfoValue(Guid id, T? value, bool pending)
        {
            this.id = id;
            Value = value;
            this.pending = pending;
        }

        public T? Value { get; }

        public Guid GetId() => id;

        public bool IsPending() => pending && Value is null;

        public bool IsUnavailable() => Value is null;
    }

    /// <summary>
    /// One item's info now (Info) and as it changes (Infos).
    /// </summary>
    internal sealed class InfoSource<T> where T : class
    {
        private readonly ICurrentValue<InfoValue<T>> info;

        public InfoSource(ICurrentValue<InfoValue<T>> info)
        {
            this.info = info;
        }

        public InfoValue<T> Info => info.Value;

        public IObservable<InfoValue<T>> Infos => info;
    }

    /// <summary>
    /// A signed-in account: what the login window shows of it, and its discriminant.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    internal sealed record Session([property: Key(0)] EndpointInfo2 Endpoint, [property: Key(1)] string Discriminant)
    {
        public EndpointInfo2 GetEndpoint() => Endpoint;
    }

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
internal sealed partial class UpgradeService : IUpgradeService
{
    private readonly RemoteApiClient directory;
    private readonly AppDataStore store;
    private readonly ICurrentValue<NodeIdentity?> identity;
    private readonly MutableCurrentValue<IReadOnlyList<AuthenticationTicket>> tickets;
    private readonly MutableCurrentValue<IReadOnlyDictionary<Guid, IUpgradeService.Session>> sessions;
    private readonly IUpgradeService.LicenseGroupResolver resolver;
    private readonly MutableCurrentValue<(IReadOnlyList<AppDataStore.AccountInfo> Accounts, bool Answered)> knownAccounts;

    public UpgradeService(RemoteApiClient directory, AppDataStore store, ICurrentValue<NodeIdentity?> identity, MutableCurrentValue<IReadOnlyList<AuthenticationTicket>> tickets)
    {
        this.directory = directory;
        this.store = store;
        this.identity = identity;
        this.tickets = tickets;
        resolver = new IUpgradeService.LicenseGroupResolver(store.LoadKnownLicenseGroups());
        knownAccounts = new MutableCurrentValue<(IReadOnlyList<AppDataStore.AccountInfo>, bool)>((store.LoadKnownAccounts(), false), Lifetime.AppLifetime);
        // A row whose data did not read back is skipped.
        var stored = store.LoadAccounts()
            .Where(row => row.data != null)
            .Select(row => MessagePackSerializer.Deserialize<IUpgradeService.Session>(row.data))
            .ToDictionary(session => session.Endpoint.GetPrimaryId());
        sessions = new MutableCurrentValue<IReadOnlyDictionary<Guid, IUpgradeService.Session>>(stored, Lifetime.AppLifetime);
        UpdateTickets();
    }

    public ICurrentValue<IReadOnlyDictionary<Guid, IUpgradeService.Session>> GetSessions() => sessions.CurrentValue;

    /// <summary>
    /// The sign-in is kept in the store's account rows, so it lasts between runs.
    /// </summary>
    public void AddSession(EndpointInfo2 endpoint, string discriminant)
    {
        var session = new IUpgradeService.Session(endpoint, discriminant);
        store.InsertAccountData(MessagePackSerializer.Serialize(session));
        sessions.Update(new Dictionary<Guid, IUpgradeService.Session>(sessions.Value) { [endpoint.GetPrimaryId()] = session });
        UpdateTickets();
    }

    public void CompleteLogin(long queryId, SessionKey key, AuthenticationTicketInformation session)
    {
        var data = session.Data;
        var account = key.GetAccount();
        AddSession(new EndpointInfo2(
                new AccountStatusModel(data.Account.Email, data.Account.ID, account.Account.Name),
                data.AccountUser == null ? null : new UserInfo(data.AccountUser.Email, data.AccountUser.ID),
                false,
                session.BytesRepresentation),
            account.User?.Discriminant ?? account.Account.Discriminant);
    }

    /// <summary>
    /// The directory and the node connections are asked with the tickets of the signed-in
    /// accounts.
    /// </summary>
    private void UpdateTickets()
    {
        tickets.Update(sessions.Value.Values
            .Select(session => MessagePackSerializer.Deserialize<AuthenticationTicket>(session.Endpoint.Payload))
            .ToList());
    }

    public IUpgradeService.MessageQueue OfflineMessageQueue { get; } = new();

    public IUpgradeService.InfoSource<AppDataStore.AccountInfo> ForAccount(Guid accountID)
    {
        IUpgradeService.InfoValue<AppDataStore.AccountInfo> Find((IReadOnlyList<AppDataStore.AccountInfo> Accounts, bool Answered) known)
            => new(accountID, known.Accounts.FirstOrDefault(a => a.GetAccountId() == accountID), !known.Answered);
        return new IUpgradeService.InfoSource<AppDataStore.AccountInfo>(Observable.Select(knownAccounts.CurrentValue, Find).ToCurrentValue(Find(knownAccounts.Value)));
    }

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
        knownAccounts.Update((store.LoadKnownAccounts(), true));
    }
}
