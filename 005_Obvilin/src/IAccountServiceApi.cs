/*
 * Declares the asynchronous operations of an account service, with the account reference type and
 * the device model type as type parameters. Most calls return a nullable tuple, and the contract
 * does not fix what null or the unnamed bool fields mean; the rest return Outcome, IPagedResult,
 * SerializedRecord or plain values. Calls that take TAccountRef act on a given account. Calls
 * keyed by AccountId, or by strings alone as in FindAccountByEmail and StartSessionLogin, need no
 * typed reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// TAccountRef must reference entities of TDevice, and TDevice must be a reference type
/// implementing IDeviceModel, so the profile type returned is tied to the reference passed in.
/// </summary>
internal interface IAccountServiceApi<TAccountRef, TDevice>
    where TAccountRef : IEntityReference<TDevice>
    where TDevice : class, IDeviceModel
{
    /// <summary>
    /// Returns the profile together with a PriorityLevel inside a nullable tuple, whereas
    /// GetAccountProfile returns TDevice directly.
    /// </summary>
    Task<(TDevice, PriorityLevel)?> GetAccountProfileWithPriority(TAccountRef account);

    Task<TDevice> GetAccountProfile(TAccountRef account);

    /// <summary>
    /// A nullable pair sits inside the nullable outer tuple, so callers must check both levels for
    /// null before reading the PriorityLevel or AccountOwnerRef.
    /// </summary>
    Task<(AccountRef, (PriorityLevel, AccountOwnerRef)?)?> GetAccountByName(TAccountRef account, string name);

    Task<(bool, bool?, bool)?> GetItemOpt(TAccountRef account, Guid itemId);

    Task<(bool, SecretRef, byte[], bool)?> GetAccountSecret(TAccountRef account);

    /// <summary>
    /// The salt and data are passed as separate byte arrays, along with an AccountFilter.
    /// </summary>
    Task<(bool, AccountSummary, bool, bool)?> SetAccountSecret(TAccountRef account, byte[] salt, byte[] data, AccountFilter filter);

    Task<(bool, IReadOnlyList<DeviceRef>, bool)?> GetAccountDevices(TAccountRef account);

    Task<(bool, DeviceUpdateResult, bool)?> UpdateAccountDevices(TAccountRef account, IReadOnlyList<ActivityRecord2> records);

    Task<(bool, bool)?> VerifyAccountCredentials(TAccountRef account, string user, string password, string code);

    Task<IPagedResult<AccountNodeRef>> ListAccountNodes(TAccountRef account, IReadOnlyList<GuidTriple> nodes);

    Task<IPagedResult<AccountGroupRef>> ListAccountGroups(TAccountRef account, IReadOnlyList<AccountId> accountIds);

    Task<IPagedResult<AccountLookupResult>> FindAccountByEmail(string email);

    Task<IPagedResult<AccountListItem>> ListAllAccounts();

    Task<(bool, Guid)?> GetAccountOwnerId(TAccountRef account);

    Task<(bool, AccountPageRef)?> GetAccountPage(TAccountRef account, int page, IReadOnlyList<AccountId> accountIds);

    Task<(bool, NodeCertificate)?> GetNodeCertificate(TAccountRef account, byte[] request, int version, Guid nodeId);

    Task<(bool, PolicyRule)?> RenewNodeCertificate(TAccountRef account, byte[] request, int version, Guid nodeId);

    Task<(bool, ActivityRecord)?> GetActivityRecord(TAccountRef account, int index);

    Task<Outcome<AccountRequestResult>> RequestAccountAccess(TAccountRef account, Guid requestId, AccountId accountId, byte[] data, int version, Guid nodeId);

    Task<(bool, AccountMembersResult)?> UpdateAccountMembers(TAccountRef account, Guid groupId, ClientRole role, IReadOnlyList<AccountId> accountIds, IReadOnlyList<Guid> itemIds);

    /// <summary>
    /// ownerId is nullable, so the signature accepts a call with no owner.
    /// </summary>
    Task<Outcome<AccountOwnerRef>> AssignAccountOwner(TAccountRef account, Guid itemId, Guid? ownerId);

    Task<(bool, LicenseRef)?> GetLicense(TAccountRef account, Guid? licenseId);

    /// <summary>
    /// The first login entry point takes no account reference; the next one takes one, and both
    /// return a SerializedRecord rather than a nullable tuple.
    /// </summary>
    Task<SerializedRecord> StartSessionLogin(string user, string password, string code, string context);

    Task<SerializedRecord> StartSessionLoginWithContext(TAccountRef account, string user, string password, string code, string context);

    Task<Outcome<PayloadWrapper>> ListSessionPairs(TAccountRef account, IReadOnlyList<(Guid, Guid?)> pairs);

    Task<Outcome<ProjectMembership>> GetSessionInfo(AccountId accountId);

    Task<Outcome<SessionRef>> GetSessionByToken(AccountId accountId, string token);

    Task<Outcome<MixedPair>> AccountEnable2FA(AccountId accountId, string password, string secret, string code);

    Task<Outcome<TwoFactorDisableResult>> AccountDisable2FA(AccountId accountId, string password, string code);

    Task<Outcome<AccountInfoResult>> AccountInfo(AccountId accountId, Guid id);

    Task<Outcome<bool?>> TagMembershipChange(AccountId accountId, bool add, Guid tagId, IReadOnlyList<Guid> itemIds);

    Task<Outcome<Guid?>> TagCreate(AccountId accountId, Guid ownerId, string name);

    Task<Outcome<bool?>> TagRename(AccountId accountId, Guid tagId, string name);

    Task<Outcome<bool?>> TagDelete(AccountId accountId, Guid tagId);

    Task<Outcome<Guid?>> AddTagToItem(AccountId accountId, Guid itemId, TagRef tag);

    Task<Outcome<bool?>> SetItemTag(AccountId accountId, Guid itemId, TagRef tag, bool enabled);

    Task<Outcome<bool?>> RemoveTagFromItem(AccountId accountId, Guid itemId);

    Task<Outcome<bool?>> UpdateItemNote(AccountId accountId, Guid itemId, NoteRef note, string text);

    Task<Outcome<bool?>> ApplyItemPolicy(AccountId accountId, Guid itemId, PolicyRef policy);

    Task<Outcome<bool?>> ApplyItemSchedule(AccountId accountId, Guid itemId, ScheduleRef schedule);

    Task<Outcome<bool?>> LinkItems(AccountId accountId, Guid itemId, Guid otherItemId);

    /// <summary>
    /// Unlike LinkItems, the second item id here is nullable.
    /// </summary>
    Task<Outcome<bool?>> LinkOptionalItem(AccountId accountId, Guid itemId, Guid? otherItemId);

    Task<AccountOverview> GetAccountOverview(TAccountRef account, AccountFilter filter);
}
