/*
 * Defines the immutable MessagePack messages for directory administration: creating, editing and
 * deleting license groups; creating, updating and deleting account users; changing account
 * settings; and reading account, collected console and resolved detail data. Each class sets its
 * get-only properties in its constructor, and its integer Key attributes fix each property's
 * position in the serialized array. Most requests put an AuthenticationTicket at key 0, followed
 * by the IDs that scope the operation. The resolve-details request carries no ticket, and the
 * collected console request carries a list of tickets. Responses return a Success flag, a new ID,
 * or nested keyed info models, so a whole response tree is written and read in one serializer
 * pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Security.Cryptography;
using MessagePack;
using Microsoft.Extensions.Logging;
using NodaTime;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// With keyAsPropertyName set to false, the integer keys decide layout, so an instance is
    /// written as a six-element array. For example, a group with no license source and no explicit
    /// deactivation is written as [ticket, accountID, name, mode, nil, nil]. New fields should take
    /// the next unused key, because renumbering shifts every later element for any peer that reads
    /// by position.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupCreateRequestModel : IMessagePackModelObject
    {
        /// <summary>
        /// The properties have no setters, so this constructor is the only place values enter.
        /// Deserialization must be able to reach it, and its parameters line up one to one with
        /// keys 0 to 5.
        /// </summary>
        public DirectoryLicenseGroupCreateRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, string name, DirectoryLicenseGroupMode licenseGroupMode, Guid? licenseSourceLicenseGroupID, bool? deactivated)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            Name = name;
            LicenseGroupMode = licenseGroupMode;
            LicenseSourceLicenseGroupID = licenseSourceLicenseGroupID;
            Deactivated = deactivated;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public string Name { get; }

        [Key(3)]
        public DirectoryLicenseGroupMode LicenseGroupMode { get; }

        /// <summary>
        /// Null is written as MessagePack nil, so a receiver can tell an omitted license source
        /// apart from any Guid value, including Guid.Empty.
        /// </summary>
        [Key(4)]
        public Guid? LicenseSourceLicenseGroupID { get; }

        /// <summary>
        /// Nullable for the same reason: nil is distinct from an explicit false.
        /// </summary>
        [Key(5)]
        public bool? Deactivated { get; }
    }

    /// <summary>
    /// Wraps the created group's info in one nested object instead of flattening it, so the
    /// created-info shape can grow its own keys without shifting this response's layout.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupCreateResponseModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupCreateResponseModel(DirectoryLicenseGroupCreatedInfoResponseModel newInfo)
        {
            NewInfo = newInfo;
        }

        [Key(0)]
        public DirectoryLicenseGroupCreatedInfoResponseModel NewInfo { get; }
    }

    /// <summary>
    /// Returns the server-assigned group ID together with the PairKey string produced at creation.
    /// Both are only read here; this code neither generates nor checks the key.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupCreatedInfoResponseModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupCreatedInfoResponseModel(Guid licenseGroupID, string pairKey)
        {
            LicenseGroupID = licenseGroupID;
            PairKey = pairKey;
        }

        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public string PairKey { get; }
    }

    /// <summary>
    /// Identifies the group to change by LicenseGroupID at key 2. There is no LicenseGroupMode
    /// field, so a mode chosen at creation cannot be changed through this message. Name sits at key
    /// 3 here but at key 2 in the create request, so the two layouts are not interchangeable.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupEditRequestModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupEditRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, Guid licenseGroupID, string name, Guid? licenseSourceLicenseGroupID, bool? deactivated)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            LicenseGroupID = licenseGroupID;
            Name = name;
            LicenseSourceLicenseGroupID = licenseSourceLicenseGroupID;
            Deactivated = deactivated;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }

        [Key(3)]
        public string Name { get; }

        /// <summary>
        /// Like the create request, the nullable source ID and Deactivated flag let a nil value
        /// travel separately from a concrete value.
        /// </summary>
        [Key(4)]
        public Guid? LicenseSourceLicenseGroupID { get; }

        [Key(5)]
        public bool? Deactivated { get; }
    }

    /// <summary>
    /// Carries only a Success flag, so the caller learns nothing beyond whether the edit was
    /// accepted.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupEditResponseModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupEditResponseModel(bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }

    /// <summary>
    /// Passes AccountID alongside LicenseGroupID, so the receiver gets the owning account as well
    /// as the group to delete.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupDeleteRequestModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupDeleteRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, Guid licenseGroupID)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            LicenseGroupID = licenseGroupID;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }
    }

    /// <summary>
    /// Unlike the other responses, this one pairs Success with a list of
    /// DirectoryLicenseGroupDeleteFault values. A caller should read Faults whenever Success is
    /// false. The constructor stores the list it is given, so Faults may be null or empty depending
    /// on what the sender passed.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryLicenseGroupDeleteResponseModel : IMessagePackModelObject
    {
        public DirectoryLicenseGroupDeleteResponseModel(bool success, IReadOnlyList<DirectoryLicenseGroupDeleteFault> faults)
        {
            Success = success;
            Faults = faults;
        }

        [Key(0)]
        public bool Success { get; }

        [Key(1)]
        public IReadOnlyList<DirectoryLicenseGroupDeleteFault> Faults { get; }
    }

    /// <summary>
    /// Creates a user under the account given at key 1, with every user-level value bundled in the
    /// nested DirectoryAccountUserEditModel at key 2.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountCreateUserRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountCreateUserRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, DirectoryAccountUserEditModel user)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            User = user;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public DirectoryAccountUserEditModel User { get; }
    }

    /// <summary>
    /// Shared by the create and update user requests, so a key change here alters both messages at
    /// once. The three presence lists give per-license-group, per-tag and per-node permissions,
    /// alongside the account-wide Permission at key 3.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserEditModel : IMessagePackModelObject
    {
        public DirectoryAccountUserEditModel(string name, string email, string password, AccountInfoAccountUserPermission permission, IReadOnlyList<DirectoryAccountUserLicenseGroupPresence> licenseGroupPresences, IReadOnlyList<DirectoryAccountUserTagPresence> tagPresences, IReadOnlyList<DirectoryAccountUserNodePresence> nodePresences)
        {
            Name = name;
            Email = email;
            Password = password;
            Permission = permission;
            LicenseGroupPresences = licenseGroupPresences;
            TagPresences = tagPresences;
            NodePresences = nodePresences;
        }

        [Key(0)]
        public string Name { get; }

        [Key(1)]
        public string Email { get; }

        /// <summary>
        /// Travels as a plain string inside the serialized payload; nothing in this class
        /// transforms it.
        /// </summary>
        [Key(2)]
        public string Password { get; }

        [Key(3)]
        public AccountInfoAccountUserPermission Permission { get; }

        /// <summary>
        /// Each list element pairs one target ID with an AccountInfoServiceUserPermission. The
        /// lists are stored exactly as passed in, so duplicates or a null list reach the receiver
        /// unchanged.
        /// </summary>
        [Key(4)]
        public IReadOnlyList<DirectoryAccountUserLicenseGroupPresence> LicenseGroupPresences { get; }

        [Key(5)]
        public IReadOnlyList<DirectoryAccountUserTagPresence> TagPresences { get; }

        [Key(6)]
        public IReadOnlyList<DirectoryAccountUserNodePresence> NodePresences { get; }
    }

    /// <summary>
    /// A nested element type that, unlike the top-level messages, does not implement
    /// IMessagePackModelObject. It still has a fixed two-element keyed layout of ID and permission.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserLicenseGroupPresence
    {
        public DirectoryAccountUserLicenseGroupPresence(Guid licenseGroupID, AccountInfoServiceUserPermission serviceUserPermission)
        {
            LicenseGroupID = licenseGroupID;
            ServiceUserPermission = serviceUserPermission;
        }

        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public AccountInfoServiceUserPermission ServiceUserPermission { get; }
    }

    /// <summary>
    /// Same two-slot shape as the license group presence, keyed by tag ID instead.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserTagPresence
    {
        public DirectoryAccountUserTagPresence(Guid tagID, AccountInfoServiceUserPermission serviceUserPermission)
        {
            TagID = tagID;
            ServiceUserPermission = serviceUserPermission;
        }

        [Key(0)]
        public Guid TagID { get; }

        [Key(1)]
        public AccountInfoServiceUserPermission ServiceUserPermission { get; }
    }

    /// <summary>
    /// Same two-slot shape again, keyed by node ID. Keeping key 1 for the permission across all
    /// three presence types lets them be handled uniformly.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserNodePresence
    {
        public DirectoryAccountUserNodePresence(Guid nodeID, AccountInfoServiceUserPermission serviceUserPermission)
        {
            NodeID = nodeID;
            ServiceUserPermission = serviceUserPermission;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public AccountInfoServiceUserPermission ServiceUserPermission { get; }
    }

    /// <summary>
    /// The new user's ID is nullable, so a response can come back with nil instead of an ID.
    /// Callers must check HasValue before using it.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountCreateUserResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountCreateUserResponseModel(Guid? newAccountUserID)
        {
            NewAccountUserID = newAccountUserID;
        }

        [Key(0)]
        public Guid? NewAccountUserID { get; }
    }

    /// <summary>
    /// Targets an existing user by AccountUserID at key 1, not by account. It reuses the full edit
    /// model, so the whole user shape, password field included, is sent with every update.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUpdateUserRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountUpdateUserRequestModel(AuthenticationTicket authenticationTicket, Guid accountUserID, DirectoryAccountUserEditModel user, bool disableTwoFactorAuthentication)
        {
            AuthenticationTicket = authenticationTicket;
            AccountUserID = accountUserID;
            User = user;
            DisableTwoFactorAuthentication = disableTwoFactorAuthentication;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountUserID { get; }

        [Key(2)]
        public DirectoryAccountUserEditModel User { get; }

        /// <summary>
        /// A separate flag outside the edit model, because DirectoryAccountUserEditModel has no
        /// two-factor field. It is a plain bool, so unlike the nullable fields elsewhere it is
        /// always sent as true or false.
        /// </summary>
        [Key(3)]
        public bool DisableTwoFactorAuthentication { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUpdateUserResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountUpdateUserResponseModel(bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }

    /// <summary>
    /// Needs only the ticket and the user's ID; no account ID travels with it.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountDeleteUserRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountDeleteUserRequestModel(AuthenticationTicket authenticationTicket, Guid accountUserID)
        {
            AuthenticationTicket = authenticationTicket;
            AccountUserID = accountUserID;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountUserID { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountDeleteUserResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountDeleteUserResponseModel(bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }

    /// <summary>
    /// Replaces two account-level settings in one message: the tie-breaker mode and the display
    /// name. Both are sent on every call, since neither is nullable for the mode and the name has
    /// no separate presence flag.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountSetSettingsRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountSetSettingsRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, AuthenticationTicketPermissionTieBreakerMode accountTieBreakerMode, string accountName)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
            AccountTieBreakerMode = accountTieBreakerMode;
            AccountName = accountName;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public AuthenticationTicketPermissionTieBreakerMode AccountTieBreakerMode { get; }

        [Key(3)]
        public string AccountName { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountSetSettingsResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountSetSettingsResponseModel(bool success)
        {
            Success = success;
        }

        [Key(0)]
        public bool Success { get; }
    }

    /// <summary>
    /// The only request here without an AuthenticationTicket. It batches any number of lookup
    /// triples into one round trip.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveDetailsRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountResolveDetailsRequestModel(IReadOnlyList<DirectoryAccountResolveRequestDetailsModel> details)
        {
            Details = details;
        }

        [Key(0)]
        public IReadOnlyList<DirectoryAccountResolveRequestDetailsModel> Details { get; }
    }

    /// <summary>
    /// Each entry names an account, node and license group together. The response's lists are not
    /// positionally tied to these entries, so callers match results by ID instead.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveRequestDetailsModel : IMessagePackModelObject
    {
        public DirectoryAccountResolveRequestDetailsModel(Guid accountID, Guid nodeID, Guid licenseGroupID)
        {
            AccountID = accountID;
            NodeID = nodeID;
            LicenseGroupID = licenseGroupID;
        }

        [Key(0)]
        public Guid AccountID { get; }

        [Key(1)]
        public Guid NodeID { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveDetailsResponseModel : IMessagePackModelObject
    {
        /// <summary>
        /// The constructor parameter is named accountInfo but is stored in AccountResolveDetails,
        /// the property at key 0.
        /// </summary>
        public DirectoryAccountResolveDetailsResponseModel(DirectoryAccountResolveDetailsModel accountInfo)
        {
            AccountResolveDetails = accountInfo;
        }

        [Key(0)]
        public DirectoryAccountResolveDetailsModel AccountResolveDetails { get; }
    }

    /// <summary>
    /// Splits resolved data into two flat lists instead of nesting groups under accounts. License
    /// group entries link back through their own AccountID field.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveDetailsModel : IMessagePackModelObject
    {
        public DirectoryAccountResolveDetailsModel(IReadOnlyList<DirectoryAccountResolveDetailsLicenseGroupModel> licenseGroupInfos, IReadOnlyList<DirectoryAccountResolveDetailsAccountModel> accountInfos)
        {
            LicenseGroupInfos = licenseGroupInfos;
            AccountInfos = accountInfos;
        }

        [Key(0)]
        public IReadOnlyList<DirectoryAccountResolveDetailsLicenseGroupModel> LicenseGroupInfos { get; }

        [Key(1)]
        public IReadOnlyList<DirectoryAccountResolveDetailsAccountModel> AccountInfos { get; }
    }

    /// <summary>
    /// AccountID at key 4 is the link from a resolved group to its entry in AccountInfos. Without
    /// it, a flat list covering several accounts could not be regrouped.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveDetailsLicenseGroupModel
    {
        public DirectoryAccountResolveDetailsLicenseGroupModel(Guid licenseGroupID, string name, DirectoryLicenseGroupMode licenseGroupMode, bool deactivated, Guid accountID)
        {
            LicenseGroupID = licenseGroupID;
            Name = name;
            LicenseGroupMode = licenseGroupMode;
            Deactivated = deactivated;
            AccountID = accountID;
        }

        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public DirectoryLicenseGroupMode LicenseGroupMode { get; }

        [Key(3)]
        public bool Deactivated { get; }

        [Key(4)]
        public Guid AccountID { get; }
    }

    /// <summary>
    /// Account identity as returned by resolution: name, email and the NeutralIdentifier string,
    /// all passed through as given.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountResolveDetailsAccountModel
    {
        public DirectoryAccountResolveDetailsAccountModel(Guid accountID, string name, string email, string neutralIdentifier)
        {
            AccountID = accountID;
            Name = name;
            Email = email;
            NeutralIdentifier = neutralIdentifier;
        }

        [Key(0)]
        public Guid AccountID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public string Email { get; }

        [Key(3)]
        public string NeutralIdentifier { get; }
    }

    /// <summary>
    /// Accepts a list of tickets instead of one, so a single call can collect data for several
    /// authenticated contexts.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCollectedConsoleInfoRequestModel : IMessagePackModelObject
    {
        public DirectoryCollectedConsoleInfoRequestModel(IReadOnlyList<AuthenticationTicket> authenticationTickets)
        {
            AuthenticationTickets = authenticationTickets;
        }

        [Key(0)]
        public IReadOnlyList<AuthenticationTicket> AuthenticationTickets { get; }
    }

    /// <summary>
    /// One DirectoryCollectedConsoleInfoModel per account collected. The list is stored as given,
    /// so an empty list means nothing was collected.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCollectedConsoleInfoResponseModel : IMessagePackModelObject
    {
        public DirectoryCollectedConsoleInfoResponseModel(IReadOnlyList<DirectoryCollectedConsoleInfoModel> collectedConsoleInfo)
        {
            CollectedConsoleInfo = collectedConsoleInfo;
        }

        [Key(0)]
        public IReadOnlyList<DirectoryCollectedConsoleInfoModel> CollectedConsoleInfo { get; }
    }

    /// <summary>
    /// A lighter view than DirectoryAccountInfoModel: it has nodes and license groups but no users,
    /// tags, per-node permissions or tie-breaker mode. The key order also differs, with Email at
    /// key 3 here and key 6 there.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCollectedConsoleInfoModel : IMessagePackModelObject
    {
        public DirectoryCollectedConsoleInfoModel(Guid accountID, IReadOnlyList<DirectoryCollectedConsoleNodeInfoModel> nodeInfos, IReadOnlyList<DirectoryCollectedConsoleLicenseGroupInfoModel> licenseGroupInfos, string email, string accountName, string accountNeutralIdentifier)
        {
            AccountID = accountID;
            NodeInfos = nodeInfos;
            LicenseGroupInfos = licenseGroupInfos;
            Email = email;
            AccountName = accountName;
            AccountNeutralIdentifier = accountNeutralIdentifier;
        }

        [Key(0)]
        public Guid AccountID { get; }

        [Key(1)]
        public IReadOnlyList<DirectoryCollectedConsoleNodeInfoModel> NodeInfos { get; }

        [Key(2)]
        public IReadOnlyList<DirectoryCollectedConsoleLicenseGroupInfoModel> LicenseGroupInfos { get; }

        [Key(3)]
        public string Email { get; }

        [Key(4)]
        public string AccountName { get; }

        [Key(5)]
        public string AccountNeutralIdentifier { get; }
    }

    /// <summary>
    /// Node entries refer to their license group by ID only; the group's details are in the sibling
    /// LicenseGroupInfos list of the same account.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCollectedConsoleNodeInfoModel
    {
        public DirectoryCollectedConsoleNodeInfoModel(Guid nodeID, string nodeName, Guid licenseGroupID, RelayNodeType relayNodeType, RelayPlatformID relayPlatformID)
        {
            NodeID = nodeID;
            NodeName = nodeName;
            LicenseGroupID = licenseGroupID;
            RelayNodeType = relayNodeType;
            RelayPlatformID = relayPlatformID;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public string NodeName { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }

        [Key(3)]
        public RelayNodeType RelayNodeType { get; }

        [Key(4)]
        public RelayPlatformID RelayPlatformID { get; }
    }

    /// <summary>
    /// Adds the nullable LicenseSourceLicenseGroupID, so a group can point at another group in the
    /// same list or carry nil.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCollectedConsoleLicenseGroupInfoModel
    {
        public DirectoryCollectedConsoleLicenseGroupInfoModel(Guid licenseGroupID, string name, DirectoryLicenseGroupMode licenseGroupMode, bool deactivated, Guid? licenseSourceLicenseGroupID)
        {
            LicenseGroupID = licenseGroupID;
            Name = name;
            LicenseGroupMode = licenseGroupMode;
            Deactivated = deactivated;
            LicenseSourceLicenseGroupID = licenseSourceLicenseGroupID;
        }

        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public DirectoryLicenseGroupMode LicenseGroupMode { get; }

        [Key(3)]
        public bool Deactivated { get; }

        [Key(4)]
        public Guid? LicenseSourceLicenseGroupID { get; }
    }

    /// <summary>
    /// Requests the full view of one account, selected by AccountID and authorized by the ticket at
    /// key 0.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountInfoRequestModel : IMessagePackModelObject
    {
        public DirectoryAccountInfoRequestModel(AuthenticationTicket authenticationTicket, Guid accountID)
        {
            AuthenticationTicket = authenticationTicket;
            AccountID = accountID;
        }

        [Key(0)]
        public AuthenticationTicket AuthenticationTicket { get; }

        [Key(1)]
        public Guid AccountID { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountInfoResponseModel : IMessagePackModelObject
    {
        public DirectoryAccountInfoResponseModel(DirectoryAccountInfoModel accountInfo)
        {
            AccountInfo = accountInfo;
        }

        [Key(0)]
        public DirectoryAccountInfoModel AccountInfo { get; }
    }

    /// <summary>
    /// The full account view: users, nodes, tags and license groups, plus the tie-breaker mode that
    /// DirectoryAccountSetSettingsRequestModel writes. A client can read a setting here and send it
    /// back unchanged when editing only the account name.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountInfoModel : IMessagePackModelObject
    {
        public DirectoryAccountInfoModel(Guid accountID, IReadOnlyList<DirectoryAccountUserInfoModel> userInfos, IReadOnlyList<DirectoryAccountNodeInfoModel> nodeInfos, IReadOnlyList<DirectoryAccountTagInfoModel> tagInfos, IReadOnlyList<DirectoryAccountLicenseGroupInfoModel> licenseGroupInfos, AuthenticationTicketPermissionTieBreakerMode tieBreakerMode, string email, string accountName, string accountNeutralIdentifier)
        {
            AccountID = accountID;
            UserInfos = userInfos;
            NodeInfos = nodeInfos;
            TagInfos = tagInfos;
            LicenseGroupInfos = licenseGroupInfos;
            TieBreakerMode = tieBreakerMode;
            Email = email;
            AccountName = accountName;
            AccountNeutralIdentifier = accountNeutralIdentifier;
        }

        [Key(0)]
        public Guid AccountID { get; }

        [Key(1)]
        public IReadOnlyList<DirectoryAccountUserInfoModel> UserInfos { get; }

        [Key(2)]
        public IReadOnlyList<DirectoryAccountNodeInfoModel> NodeInfos { get; }

        [Key(3)]
        public IReadOnlyList<DirectoryAccountTagInfoModel> TagInfos { get; }

        [Key(4)]
        public IReadOnlyList<DirectoryAccountLicenseGroupInfoModel> LicenseGroupInfos { get; }

        [Key(5)]
        public AuthenticationTicketPermissionTieBreakerMode TieBreakerMode { get; }

        [Key(6)]
        public string Email { get; }

        [Key(7)]
        public string AccountName { get; }

        [Key(8)]
        public string AccountNeutralIdentifier { get; }
    }

    /// <summary>
    /// Exposes whether two-factor authentication is on, which a client can show before sending
    /// DisableTwoFactorAuthentication in an update request. No password or presence lists are
    /// returned.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountUserInfoModel
    {
        public DirectoryAccountUserInfoModel(Guid accountUserInfoID, string name, string email, AccountInfoAccountUserPermission accountLevelPermission, bool twoFactorAuthenticationEnabled)
        {
            AccountUserInfoID = accountUserInfoID;
            Name = name;
            Email = email;
            AccountLevelPermission = accountLevelPermission;
            TwoFactorAuthenticationEnabled = twoFactorAuthenticationEnabled;
        }

        [Key(0)]
        public Guid AccountUserInfoID { get; }

        [Key(1)]
        public string Name { get; }

        [Key(2)]
        public string Email { get; }

        [Key(3)]
        public AccountInfoAccountUserPermission AccountLevelPermission { get; }

        [Key(4)]
        public bool TwoFactorAuthenticationEnabled { get; }
    }

    /// <summary>
    /// Extends the collected-console node shape with per-node user permissions at key 5. Keys 0 to
    /// 4 match DirectoryCollectedConsoleNodeInfoModel one for one.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryAccountNodeInfoModel
    {
        public DirectoryAccountNodeInfoModel(Guid nodeID, string nodeName, Guid licenseGroupID, RelayNodeType relayNodeType, RelayPlatformID relayPlatformID, IReadOnlyList<DirectoryAccountUserPermissionInfoModel> nodeUserPermissions)
        {
            NodeID = nodeID;
            NodeName = nodeName;
            LicenseGroupID = licenseGroupID;
            RelayNodeType = relayNodeType;
            RelayPlatformID = relayPlatformID;
            NodeUserPermissions = nodeUserPermissions;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public string NodeName { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }

        [Key(3)]
        public RelayNodeType RelayNodeType { get; }

        [Key(4)]
        public RelayPlatformID RelayPlatformID { get; }

        /// <summary>
        /// Lists the users with permissions on this node, each as a
        /// DirectoryAccountUserPermissionInfoModel. It is stored as passed, so null or empty lists
        /// reach the client as they are.
        /// </summary>
        [Key(5)]
        public IReadOnlyList<DirectoryAccountUserPermissionInfoModel> NodeUserPermissions { get; }
    }
}
