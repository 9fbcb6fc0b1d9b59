using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

// Directory request and reply models the directory client sends and reads for which no part
// declares a model: each carries the arguments of its call, in order, at keys 0 and up. Signed
// requests carry the signer's public key, the signed data and the signature at keys 0 to 2, like
// the directory's other signed requests.

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryPairNodeAccountSignedDataRequestModel : ISignedDataModel
{
    public DirectoryPairNodeAccountSignedDataRequestModel(Guid nodeID, string accountPairingKey)
    {
        NodeID = nodeID;
        AccountPairingKey = accountPairingKey;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public string AccountPairingKey { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryPairNodeAccountRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryPairNodeAccountSignedDataRequestModel>
{
    public DirectoryPairNodeAccountRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryPairNodeAccountResponseModel : IMessagePackModelObject
{
    public DirectoryPairNodeAccountResponseModel(DirectoryPairNodeAccountOutcome outcome, DirectoryPairNodeAccountReplyModel reply, DirectoryNodeGetExtendedInfoReplyModel extendedInfo)
    {
        Outcome = outcome;
        Reply = reply;
        ExtendedInfo = extendedInfo;
    }

    [Key(0)]
    public DirectoryPairNodeAccountOutcome Outcome { get; }

    [Key(1)]
    public DirectoryPairNodeAccountReplyModel Reply { get; }

    [Key(2)]
    public DirectoryNodeGetExtendedInfoReplyModel ExtendedInfo { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryUnpairNodeAccountSignedDataRequestModel : ISignedDataModel
{
    public DirectoryUnpairNodeAccountSignedDataRequestModel(Guid nodeID)
    {
        NodeID = nodeID;
    }

    [Key(0)]
    public Guid NodeID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryUnpairNodeAccountRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryUnpairNodeAccountSignedDataRequestModel>
{
    public DirectoryUnpairNodeAccountRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryUnpairNodeAccountResponseModel : IMessagePackModelObject
{
    public DirectoryUnpairNodeAccountResponseModel(bool success, Guid accountID)
    {
        Success = success;
        AccountID = accountID;
    }

    [Key(0)]
    public bool Success { get; }

    [Key(1)]
    public Guid AccountID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeIssueRelayTokenSignedDataRequestModel : ISignedDataModel
{
    public DirectoryNodeIssueRelayTokenSignedDataRequestModel(Guid nodeID, int clientRelayVersion, IReadOnlyList<AuthenticationTicket> authenticationTickets)
    {
        NodeID = nodeID;
        ClientRelayVersion = clientRelayVersion;
        AuthenticationTickets = authenticationTickets;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public int ClientRelayVersion { get; }

    [Key(2)]
    public IReadOnlyList<AuthenticationTicket> AuthenticationTickets { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeIssueRelayTokenRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeIssueRelayTokenSignedDataRequestModel>
{
    public DirectoryNodeIssueRelayTokenRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeIssueRelayTokenResponseModel : IMessagePackModelObject
{
    public DirectoryNodeIssueRelayTokenResponseModel(bool success, DirectoryNodeIssueRelayTokenReplyModel reply)
    {
        Success = success;
        Reply = reply;
    }

    [Key(0)]
    public bool Success { get; }

    [Key(1)]
    public DirectoryNodeIssueRelayTokenReplyModel Reply { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetKeysInAccountSignedDataRequestModel : ISignedDataModel
{
    public DirectoryNodeGetKeysInAccountSignedDataRequestModel(Guid nodeID, Guid accountID, RelayNodeType relayNodeType, IReadOnlyList<AuthenticationTicket> authenticationTickets, IReadOnlyList<Guid> knownNodeIDs)
    {
        NodeID = nodeID;
        AccountID = accountID;
        RelayNodeType = relayNodeType;
        AuthenticationTickets = authenticationTickets;
        KnownNodeIDs = knownNodeIDs;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public Guid AccountID { get; }

    [Key(2)]
    public RelayNodeType RelayNodeType { get; }

    [Key(3)]
    public IReadOnlyList<AuthenticationTicket> AuthenticationTickets { get; }

    [Key(4)]
    public IReadOnlyList<Guid> KnownNodeIDs { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetKeysInAccountRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeGetKeysInAccountSignedDataRequestModel>
{
    public DirectoryNodeGetKeysInAccountRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetKeysInAccountResponseModel : IMessagePackModelObject
{
    public DirectoryNodeGetKeysInAccountResponseModel(bool success, DirectoryNodeGetKeysInAccountReplyModel reply)
    {
        Success = success;
        Reply = reply;
    }

    [Key(0)]
    public bool Success { get; }

    [Key(1)]
    public DirectoryNodeGetKeysInAccountReplyModel Reply { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetExtendedInfoSignedDataRequestModel : ISignedDataModel
{
    public DirectoryNodeGetExtendedInfoSignedDataRequestModel(Guid nodeID, Guid accountID, Guid? latestKnownInvalidatedTicketID)
    {
        NodeID = nodeID;
        AccountID = accountID;
        LatestKnownInvalidatedTicketID = latestKnownInvalidatedTicketID;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public Guid AccountID { get; }

    [Key(2)]
    public Guid? LatestKnownInvalidatedTicketID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetExtendedInfoRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeGetExtendedInfoSignedDataRequestModel>
{
    public DirectoryNodeGetExtendedInfoRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetCurrentRelayServerInfoSignedDataRequestModel : ISignedDataModel
{
    public DirectoryNodeGetCurrentRelayServerInfoSignedDataRequestModel(Guid nodeID, Guid? accountID)
    {
        NodeID = nodeID;
        AccountID = accountID;
    }

    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public Guid? AccountID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryNodeGetCurrentRelayServerInfoRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeGetCurrentRelayServerInfoSignedDataRequestModel>
{
    public DirectoryNodeGetCurrentRelayServerInfoRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
    {
        PublicKey = publicKey;
        SignedData = signedData;
        Signature = signature;
    }

    [Key(0)]
    public byte[] PublicKey { get; }

    [Key(1)]
    public byte[] SignedData { get; }

    [Key(2)]
    public byte[] Signature { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountForceUnpairNodeRequestModel : IMessagePackModelObject
{
    public DirectoryAccountForceUnpairNodeRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, Guid nodeID)
    {
        AuthenticationTicket = authenticationTicket;
        AccountID = accountID;
        NodeID = nodeID;
    }

    [Key(0)]
    public AuthenticationTicket AuthenticationTicket { get; }

    [Key(1)]
    public Guid AccountID { get; }

    [Key(2)]
    public Guid NodeID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountForceUnpairNodeResponseModel : IMessagePackModelObject
{
    public DirectoryAccountForceUnpairNodeResponseModel(bool success)
    {
        Success = success;
    }

    [Key(0)]
    public bool Success { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountInvalidatePairingKeysRequestModel : IMessagePackModelObject
{
    public DirectoryAccountInvalidatePairingKeysRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, Guid? licenseGroupID)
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
    public Guid? LicenseGroupID { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountInvalidatePairingKeysResponseModel : IMessagePackModelObject
{
    public DirectoryAccountInvalidatePairingKeysResponseModel(bool success)
    {
        Success = success;
    }

    [Key(0)]
    public bool Success { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountSetBlockScopeRequestModel : IMessagePackModelObject
{
    public DirectoryAccountSetBlockScopeRequestModel(AuthenticationTicket authenticationTicket, Guid accountID, BucketScope scope)
    {
        AuthenticationTicket = authenticationTicket;
        AccountID = accountID;
        Scope = scope;
    }

    [Key(0)]
    public AuthenticationTicket AuthenticationTicket { get; }

    [Key(1)]
    public Guid AccountID { get; }

    [Key(2)]
    public BucketScope Scope { get; }
}

[MessagePackObject(keyAsPropertyName: false)]
public sealed class DirectoryAccountSetBlockScopeResponseModel : IMessagePackModelObject
{
    public DirectoryAccountSetBlockScopeResponseModel(bool success)
    {
        Success = success;
    }

    [Key(0)]
    public bool Success { get; }
}
