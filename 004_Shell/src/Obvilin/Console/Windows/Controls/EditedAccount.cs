#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Known;

namespace Obvilin.Console.Windows.Controls;

/// <summary>
/// The account open in the account admin document: its users, tags, licence groups and nodes as
/// the directory last reported them, and the directory calls that change them, made with the
/// signed-in user's ticket. A change the directory accepts reloads the account.
/// </summary>
internal sealed class EditedAccount
{
    private RemoteApiClient? directory;
    private readonly AuthenticationTicket ticket;
    private readonly Guid accountID;
    private readonly SourceCache<UserViewModel, Guid> users = new(u => u.UserID);
    private readonly SourceCache<ServiceNode, Guid> serviceNodes = new(n => n.ServiceNodeID);
    private readonly SourceCache<ITaggedEntity, Guid> tags = new(t => t.GetKey());
    private readonly SourceCache<LicenseGroupViewModel, Guid> licenseGroups = new(g => g.LicenseGroupID);
    private DirectoryAccountInfoModel? info;

    public EditedAccount(AuthenticationTicket ticket, Guid accountID)
    {
        this.ticket = ticket;
        this.accountID = accountID;
    }

    /// <summary>
    /// One edited account per account the console is signed in to, with the sign-in's ticket.
    /// </summary>
    public static IReadOnlyList<EditedAccount> FromSessions(IUpgradeService upgradeService)
        => upgradeService.GetSessions().Value
            .Select(session => new EditedAccount(MessagePackSerializer.Deserialize<AuthenticationTicket>(session.Value.Endpoint.Payload), session.Key))
            .ToList();

    /// <summary>
    /// The directory client later changes go through.
    /// </summary>
    public void SetDirectory(RemoteApiClient directory)
    {
        this.directory = directory;
    }

    /// <summary>
    /// Reads the account from the directory; false when it gave none (the lists stay as they were).
    /// </summary>
    public async Task<bool> LoadAsync(RemoteApiClient directory, InAppLogger? log)
    {
        this.directory = directory;
        if (!await LoadAsync())
        {
            log?.Log("account " + accountID + " not read");
            return false;
        }
        return true;
    }

    /// <summary>
    /// True when the signed-in user is a superuser of the account.
    /// </summary>
    public bool IsSuperuser() => TicketData().AccountLevelPermission == AuthenticationTicketUserPermission.Superuser;

    /// <summary>
    /// Removes a node from the account without the node's part.
    /// </summary>
    public Task<bool?> ForceUnpairNodeAsync(Guid nodeID)
        => ChangeAsync(directory!.AccountForceUnpairNode(ticket, accountID, nodeID), r => r == true);

    private async Task<bool> LoadAsync()
    {
        if (ValueOf(await directory!.AccountInfo(ticket, accountID)) is not { } loaded)
        {
            return false;
        }
        info = loaded;
        users.Edit(u =>
        {
            u.Clear();
            u.AddOrUpdate(loaded.UserInfos.Select(x => new UserViewModel(x.AccountUserInfoID, x.Name, x.Email, x.AccountLevelPermission, x.TwoFactorAuthenticationEnabled)));
        });
        serviceNodes.Edit(n =>
        {
            n.Clear();
            n.AddOrUpdate(loaded.NodeInfos.Select(x => new ServiceNode(x.NodeID, x.NodeName, x.LicenseGroupID, (HostKind)x.RelayNodeType)));
        });
        tags.Edit(t =>
        {
            t.Clear();
            t.AddOrUpdate(loaded.TagInfos.Select(x => (ITaggedEntity)new AccountTag(x.TagID, x.Name, x.NodeIDs.ToImmutableHashSet())));
        });
        licenseGroups.Edit(g =>
        {
            g.Clear();
            g.AddOrUpdate(loaded.LicenseGroupInfos.Select(x => new LicenseGroupViewModel(x.LicenseGroupID, x.Name, ToStatus(x.LicenseGroupMode), x.LicenseSourceLicenseGroupID, x.Deactivated)));
        });
        return true;
    }

    public Guid GetAccountId() => accountID;

    public string? GetAccountEmail() => info?.Email;

    public string? GetAccountName() => info?.AccountName;

    public AuthenticationTicketPermissionTieBreakerMode GetTieBreaker() => info?.TieBreakerMode ?? default;

    /// <summary>
    /// The signed-in user, who may not delete or demote themselves.
    /// </summary>
    public Guid? GetProtectedUserId() => TicketData().AccountUser?.ID;

    private AuthenticationTicketData TicketData() => MessagePackSerializer.Deserialize<AuthenticationTicketData>(ticket.SignedData);

    public IObservableCache<UserViewModel, Guid> GetUsers() => users.AsObservableCache();

    public IObservableCache<ServiceNode, Guid> GetServiceNodes() => serviceNodes.AsObservableCache();

    /// <summary>
    /// The nodes the signed-in user can administer: all of the account's nodes, as the directory
    /// reports only those.
    /// </summary>
    public IObservableCache<ServiceNode, Guid> GetAccessibleServiceNodes() => serviceNodes.AsObservableCache();

    public IObservableCache<ITaggedEntity, Guid> GetTagSetOrEmpty() => tags.AsObservableCache();

    public IObservableCache<LicenseGroupViewModel, Guid> GetLicenseGroups() => licenseGroups.AsObservableCache();

    public IReadOnlyList<ITaggedEntity> GetTagsForServiceNode(ServiceNode serviceNode)
        => tags.Items.Where(t => t.GetRelatedKeys().Contains(serviceNode.ServiceNodeID)).ToList();

    /// <summary>
    /// The services in a licence group, each with the tags it is in.
    /// </summary>
    public IReadOnlyList<NodeItems> ResolveLicenseGroup(Guid licenseGroupID)
        => ToNodeItems(serviceNodes.Items.Where(n => n.LicenseGroupID == licenseGroupID));

    /// <summary>
    /// The services in a tag, each with the tags it is in.
    /// </summary>
    public IReadOnlyList<NodeItems> ResolveTag(Guid tagID)
        => ToNodeItems(serviceNodes.Items.Where(n => tags.Lookup(tagID) is { HasValue: true } tag && tag.Value.GetRelatedKeys().Contains(n.ServiceNodeID)));

    /// <summary>
    /// A user's licence group presences.
    /// </summary>
    public IReadOnlyDictionary<Guid, AuthTicket> GetLicenseGroupPresences(Guid userID)
        => Presences(info?.LicenseGroupInfos.Select(g => (g.LicenseGroupID, g.LicenseGroupUserPermissions)), userID);

    /// <summary>
    /// A user's tag presences.
    /// </summary>
    public IReadOnlyDictionary<Guid, AuthTicket> GetTagPresences(Guid userID)
        => Presences(info?.TagInfos.Select(t => (t.TagID, t.TagUserPermissions)), userID);

    /// <summary>
    /// A user's service presences.
    /// </summary>
    public IReadOnlyDictionary<Guid, AuthTicket> GetServicePresences(Guid userID)
        => Presences(info?.NodeInfos.Select(n => (n.NodeID, n.NodeUserPermissions)), userID);

    /// <summary>
    /// Creates a user; the new user's ID, or null when the directory refused.
    /// </summary>
    public Task<Guid?> AddUserAsync(DirectoryAccountUserEditModel user)
        => ChangeAsync(directory!.AccountUserCreate(ticket, accountID, user), id => id.HasValue);

    /// <summary>
    /// Deletes a user.
    /// </summary>
    public Task<bool?> RemoveUserAsync(Guid userID)
        => ChangeAsync(directory!.AccountUserDelete(ticket, userID), r => r == true);

    /// <summary>
    /// Updates a user; a null password keeps the user's password.
    /// </summary>
    public Task<bool?> UpdateUserAsync(Guid userID, DirectoryAccountUserEditModel user, bool disableTwoFactorAuth)
        => ChangeAsync(directory!.AccountUserUpdate(ticket, userID, user, disableTwoFactorAuth), r => r == true);

    public Task<bool?> RemoteUpdateAsync(string accountName, AuthenticationTicketPermissionTieBreakerMode tieBreakerMode)
        => ChangeAsync(directory!.AccountSetSettings(ticket, accountID, tieBreakerMode, accountName), r => r == true);

    public Task<Guid?> AddTagAsync(string tagName)
        => ChangeAsync(directory!.TagCreate(ticket, accountID, tagName), id => id.HasValue);

    public Task<bool?> RenameTagAsync(Guid tagID, string tagName)
        => ChangeAsync(directory!.TagRename(ticket, tagID, tagName), r => r == true);

    public Task<bool?> RemoveTagAsync(Guid tagID)
        => ChangeAsync(directory!.TagDelete(ticket, tagID), r => r == true);

    public Task<bool?> ConnectSelectedNodeIDs(Guid tagID, ImmutableHashSet<Guid> nodeIDs)
        => ChangeAsync(directory!.TagMembershipChange(ticket, true, tagID, nodeIDs.ToList()), r => r == true);

    public Task<bool?> DisconnectSelectedNodeIDs(Guid tagID, ImmutableHashSet<Guid> nodeIDs)
        => ChangeAsync(directory!.TagMembershipChange(ticket, false, tagID, nodeIDs.ToList()), r => r == true);

    public Task<bool?> ApplyDistributedBlocksSettingsAsync(BucketScope scope)
        => ChangeAsync(directory!.AccountSetBlockScope(ticket, accountID, true, scope), r => r == true);

    public Task<bool?> UpdateSharedBlocksBucketScopeAsync(BucketScope scope)
        => ChangeAsync(directory!.AccountSetBlockScope(ticket, accountID, false, scope), r => r == true);

    private async Task<T?> ChangeAsync<T>(Task<AuthenticatedResult<T?>> call, Func<T?, bool> accepted)
    {
        T? result = ValueOf(await call);
        if (accepted(result))
        {
            await LoadAsync();
        }
        return result;
    }

    private static T? ValueOf<T>(AuthenticatedResult<T> result)
        => result.Outcome == AuthenticatedResultOutcome.Successful ? result.Result : default;

    private static IReadOnlyDictionary<Guid, AuthTicket> Presences(IEnumerable<(Guid, IReadOnlyList<DirectoryAccountUserPermissionInfoModel>)>? scopes, Guid userID)
    {
        var presences = new Dictionary<Guid, AuthTicket>();
        foreach ((Guid id, IReadOnlyList<DirectoryAccountUserPermissionInfoModel> permissions) in scopes ?? Array.Empty<(Guid, IReadOnlyList<DirectoryAccountUserPermissionInfoModel>)>())
        {
            if (permissions?.FirstOrDefault(p => p.AccountUserInfoID == userID) is { } permission)
            {
                presences[id] = new AuthTicket(id, (AuthenticationTicketUserPermission)permission.ServiceUserPermission);
            }
        }
        return presences;
    }

    private IReadOnlyList<NodeItems> ToNodeItems(IEnumerable<ServiceNode> nodes)
        => nodes.OrderBy(n => n.Name)
            .Select(n => new NodeItems(n.ServiceNodeID, n.Name, GetTagsForServiceNode(n).Select(t => new FilterEntry(t.TagName)).ToList()))
            .ToList();

    private static LicenseGroupStatus ToStatus(DirectoryLicenseGroupMode mode) => mode switch
    {
        DirectoryLicenseGroupMode.LicenseContainer => LicenseGroupStatus.LicenseContainer,
        DirectoryLicenseGroupMode.UsersAndServices => LicenseGroupStatus.UsersAndServices,
        _ => LicenseGroupStatus.Full,
    };

    private sealed class AccountTag : ITaggedEntity
    {
        private readonly Guid tagID;
        private readonly ImmutableHashSet<Guid> nodeIDs;

        public AccountTag(Guid tagID, string tagName, ImmutableHashSet<Guid> nodeIDs)
        {
            this.tagID = tagID;
            this.nodeIDs = nodeIDs;
            TagName = tagName;
        }

        public string TagName { get; }

        public Guid GetKey() => tagID;

        public ImmutableHashSet<Guid> GetRelatedKeys() => nodeIDs;
    }
}
