/*
 * Defines the MessagePack wire shapes of an authentication ticket: an envelope of opaque signed
 * bytes plus a signature, and the ticket contents that the envelope's generic interface pairs it
 * with. The contents name an account and its user by ID and e-mail, and give an account-wide
 * permission and a list of scoped permissions with a tie-breaker mode. They also carry issue and
 * expiry times and ticket and node IDs. Every class here has only get-only keyed properties, so
 * deserialization fills them through the constructor.
 */
using MessagePack;
using System;
using System.Collections.Generic;
namespace Obvilin.RelayCommunicationCommon
{
    /// <summary>
    /// Carries the signed bytes and the signature side by side without reading either; the
    /// IMessagePackSignedContents&lt;AuthenticationTicketData&gt; interface links this envelope to
    /// the contents type.
    /// </summary>
    [MessagePackObject]
    public class AuthenticationTicket : IMessagePackModelObject, IMessagePackSignedContents<AuthenticationTicketData>
    {
        public AuthenticationTicket(
            byte[] signedData,
            byte[] signature)
        {
            SignedData = signedData;
            Signature = signature;
        }

        /// <summary>
        /// Integer keys make MessagePack write the object as an array in key order, so renumbering
        /// or reusing a key breaks the reading of tickets that were already serialized.
        /// </summary>
        [Key(0)]
        public byte[] SignedData { get; }

        [Key(1)]
        public byte[] Signature { get; }
    }

    [MessagePackObject]
    public class AuthenticationTicketData : ISignedDataModel
    {
        public AuthenticationTicketData(
            AuthenticationTicketAccountIDEmail account,
            AuthenticationTicketAccountIDEmail accountUser,
            AuthenticationTicketUserPermission accountLevelPermission,
            IReadOnlyList<AuthenticationTicketScopedPermissionData> scopedPermissions,
            AuthenticationTicketPermissionTieBreakerMode permissionTieBreakerMode,
            DateTime issuedTimestamp,
            DateTime expiresTimestamp,
            Guid ticketID,
            Guid nodeID)
        {
            Account = account;
            AccountUser = accountUser;
            AccountLevelPermission = accountLevelPermission;
            ScopedPermissions = scopedPermissions;
            PermissionTieBreakerMode = permissionTieBreakerMode;
            IssuedTimestamp = issuedTimestamp;
            ExpiresTimestamp = expiresTimestamp;
            TicketID = ticketID;
            NodeID = nodeID;
        }

        [Key(0)]
        public AuthenticationTicketAccountIDEmail Account { get; }

        [Key(1)]
        public AuthenticationTicketAccountIDEmail AccountUser { get; }

        [Key(2)]
        public AuthenticationTicketUserPermission AccountLevelPermission { get; }

        /// <summary>
        /// Stored as the list passed in, with no copy; each entry carries its own scope, scope item
        /// ID, permission and excluded services.
        /// </summary>
        [Key(3)]
        public IReadOnlyList<AuthenticationTicketScopedPermissionData> ScopedPermissions { get; }

        [Key(4)]
        public AuthenticationTicketPermissionTieBreakerMode PermissionTieBreakerMode { get; }

        [Key(5)]
        public DateTime IssuedTimestamp { get; }

        /// <summary>
        /// Both timestamps are stored as given; nothing here checks that expiry comes after issue
        /// or normalizes the DateTime kind.
        /// </summary>
        [Key(6)]
        public DateTime ExpiresTimestamp { get; }

        [Key(7)]
        public Guid TicketID { get; }

        [Key(8)]
        public Guid NodeID { get; }
    }

    [MessagePackObject]
    public class AuthenticationTicketAccountIDEmail
    {
        public AuthenticationTicketAccountIDEmail(
            Guid id,
            string email)
        {
            ID = id;
            Email = email;
        }

        [Key(0)]
        public Guid ID { get; }

        [Key(1)]
        public string Email { get; }
    }

    [MessagePackObject]
    public class AuthenticationTicketScopedPermissionData
    {
        public AuthenticationTicketScopedPermissionData(AuthenticationTicketScope scope,
            Guid scopeItemID, AuthenticationTicketUserPermission serviceLevelPermission,
            IReadOnlyList<Guid> excludedServices)
        {
            Scope = scope;
            ScopeItemID = scopeItemID;
            ServiceLevelPermission = serviceLevelPermission;
            ExcludedServices = excludedServices;
        }

        [Key(0)]
        public AuthenticationTicketScope Scope { get; }

        [Key(1)]
        public Guid ScopeItemID { get; }

        [Key(2)]
        public AuthenticationTicketUserPermission ServiceLevelPermission { get; }

        /// <summary>
        /// Kept as a plain list, so duplicate IDs and their order survive serialization.
        /// </summary>
        [Key(3)]
        public IReadOnlyList<Guid> ExcludedServices { get; }
    }
}
