using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// The console's client of the directory server: every call is a MessagePack request to a path on
/// the environment's directory address. Node calls are signed with the node's RSA key. A call that
/// gets no usable reply gives null (or NotValidResponse); a refusal (401/403) is an answer, not
/// retried, and gives null (or Failure).
/// </summary>
internal sealed class RemoteApiClient : IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider>
{
    private const string MsgPackMediaType = "application/x-msgpack";

    private readonly IHttpClientFactory transport;
    private readonly IObvilinNetworkEnvironment environment;
    private readonly ILogger logger;

    public RemoteApiClient(IHttpClientFactory transport, IObvilinNetworkEnvironment environment, ILogger logger)
    {
        this.transport = transport;
        this.environment = environment;
        this.logger = logger;
    }

    private sealed class Reply<TResponse> where TResponse : class
    {
        public Reply(TResponse? body)
        {
            Body = body;
        }

        public TResponse? Body { get; }
    }

    private async Task<Reply<TResponse>?> SendAsync<TResponse>(HttpMethod method, string path, object? request) where TResponse : class
    {
        byte[]? body = request is null ? null : MessagePackSerializer.Serialize(request.GetType(), request);
        string endpoint = environment.DirectoryServer.PathToEndpoint(path);
        return await transport.CreateClient(string.Empty).Reliable(logger).TrySendWithRetries(
            () =>
            {
                // A message cannot be sent twice, so each attempt builds its own.
                var message = new HttpRequestMessage(method, endpoint) { Headers = { Accept = { new MediaTypeWithQualityHeaderValue(MsgPackMediaType) } } };
                if (body is not null)
                {
                    message.Content = new ByteArrayContent(body);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue(MsgPackMediaType);
                }
                return message;
            },
            async response =>
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return new Reply<TResponse>(MessagePackSerializer.Deserialize<TResponse>(await response.Content.ReadAsByteArrayAsync()));
                }
                if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    return new Reply<TResponse>(null);
                }
                // Anything else asks for another attempt.
                return null;
            });
    }

    private async Task<TResponse?> PostAsync<TResponse>(string path, object request) where TResponse : class
        => (await SendAsync<TResponse>(HttpMethod.Post, path, request))?.Body;

    private async Task<AuthenticatedResult<T>> PostAuthenticatedAsync<TResponse, T>(string path, object request, Func<TResponse, T> select) where TResponse : class
    {
        var reply = await SendAsync<TResponse>(HttpMethod.Post, path, request);
        if (reply?.Body is { } body)
        {
            return AuthenticatedResult<T>.Successful(select(body));
        }
        return reply is null ? AuthenticatedResult<T>.NotValidResponse() : AuthenticatedResult<T>.Failure();
    }

    private async Task<UnAuthenticatedResult<T>> SendUnAuthenticatedAsync<T>(HttpMethod method, string path, object? request) where T : class
    {
        var reply = await SendAsync<T>(method, path, request);
        if (reply?.Body is { } body)
        {
            return UnAuthenticatedResult<T>.Successful(body);
        }
        return reply is null ? UnAuthenticatedResult<T>.NotValidResponse() : UnAuthenticatedResult<T>.Failure();
    }

    private static TRequest Sign<TData, TRequest>(TData data, NodeIdentity nodeIdentity) where TData : ISignedDataModel where TRequest : IMessagePackSignedContents<TData>
        => data.ConstructSignedData<TData, TRequest>(nodeIdentity.Key, nodeIdentity.Key.CryptoHooksGetPublicKey());

    private static CertificateKeyProvider? ToKeyProvider(bool success, byte[] certificate, string password, IReadOnlyList<byte[]> chain)
    {
        if (!success || certificate is null)
        {
            return null;
        }
        return new CertificateKeyProvider(
            new X509Certificate2(certificate, password, X509KeyStorageFlags.Exportable),
            chain.Select(c => new X509Certificate2(c)).ToList());
    }

    public async Task<(CertificateKeyProvider, DirectoryPairNodeAccountReplyModel)?> RenewCertificatesAsync(NodeIdentity nodeIdentity)
    {
        var request = Sign<DirectoryRenewCertificateSignedDataRequestModel, DirectoryRenewCertificateRequestModel>(
            new DirectoryRenewCertificateSignedDataRequestModel(nodeIdentity.NodeID, nodeIdentity.GetState()!.GetCertificate().Thumbprint), nodeIdentity);
        var response = await PostAsync<DirectoryRenewCertificateResponseModel>("/directory/node/renew-certificate", request);
        if (response is null || ToKeyProvider(response.Success, response.GeneratedCertificate, response.GeneratedCertificatePassword, response.CertificateChain) is not { } keys)
        {
            return null;
        }
        return (keys, response.PairNodeReply);
    }

    public async Task<CertificateKeyProvider> RegisterNodeIDAsync(NodeIdentity nodeIdentity)
    {
        INodeIdentity<CertificateKeyProvider> identity = nodeIdentity;
        var request = Sign<DirectoryGenerateCertificateSignedDataRequestModel, DirectoryGenerateCertificateRequestModel>(
            new DirectoryGenerateCertificateSignedDataRequestModel(nodeIdentity.NodeID, identity.RelayNodeType, RelayPlatformID.Windows, identity.AccountWideName), nodeIdentity);
        var response = await PostAsync<DirectoryGenerateCertificateResponseModel>("/directory/node/generate-certificate", request);
        return response is null ? null! : ToKeyProvider(response.Success, response.GeneratedCertificate, response.GeneratedCertificatePassword, response.CertificateChain)!;
    }

    public async Task<(DirectoryPairNodeAccountOutcome, (DirectoryPairNodeAccountReplyModel, DirectoryNodeGetExtendedInfoReplyModel)?)?> PairNodeWithAccountAsync(NodeIdentity nodeIdentity, string accountPairingKey)
    {
        var request = Sign<DirectoryPairNodeAccountSignedDataRequestModel, DirectoryPairNodeAccountRequestModel>(
            new DirectoryPairNodeAccountSignedDataRequestModel(nodeIdentity.NodeID, accountPairingKey), nodeIdentity);
        var response = await PostAsync<DirectoryPairNodeAccountResponseModel>("/directory/node/pair-account", request);
        if (response is null)
        {
            return null;
        }
        var pair = response.Outcome == DirectoryPairNodeAccountOutcome.Success && response.Reply is not null
            ? (response.Reply, response.ExtendedInfo)
            : default((DirectoryPairNodeAccountReplyModel, DirectoryNodeGetExtendedInfoReplyModel)?);
        return (response.Outcome, pair);
    }

    public async Task<(bool, bool?, bool)?> ConfirmLicenseCheckAsync(NodeIdentity nodeIdentity, Guid replyID)
    {
        var response = await PostAsync<DirectoryConfirmLicenseCheckResponseModel>("/directory/license/confirm-check", new DirectoryConfirmLicenseCheckRequestModel(replyID));
        return response is null ? null : (true, response.Confirmed, false);
    }

    public async Task<(bool, DirectoryClaimActivityTokenNonceResponseModel, byte[], bool)?> ClaimActivityTokenNonceAsync(NodeIdentity nodeIdentity)
    {
        byte[] contributedNonce = RandomNumberGenerator.GetBytes(32);
        var response = await PostAsync<DirectoryClaimActivityTokenNonceResponseModel>("/directory/license/claim-nonce", new DirectoryClaimActivityTokenNonceRequestModel(contributedNonce));
        return response is null ? null : (true, response, contributedNonce, false);
    }

    public async Task<(bool, DirectoryCheckNodeLicenseReplyModel, bool, bool)?> CheckNodeLicenseAsync(NodeIdentity nodeIdentity, byte[] generatedNonce, byte[] contributedNonce, DirectoryNodeVersionReportInfo nodeVersionReportInfo)
    {
        var request = Sign<DirectoryCheckNodeLicenseSignedDataRequestModel, DirectoryCheckNodeLicenseRequestModel>(
            // The interface hands no check token, so none is sent.
            new DirectoryCheckNodeLicenseSignedDataRequestModel(nodeIdentity.NodeID, null!, generatedNonce, contributedNonce, nodeVersionReportInfo), nodeIdentity);
        var response = await PostAsync<DirectoryCheckNodeLicenseResponseModel>("/directory/license/check", request);
        return response is null ? null : (response.Success, response.Reply, response.CheckTokenDiscrepancy, false);
    }

    public async Task<(bool, IReadOnlyList<BlockLatestGlobalBlockListEntryModel>, bool)?> GetLatestGlobalBlockListAsync(NodeIdentity nodeIdentity)
    {
        var request = Sign<BlockGetLatestGlobalBlockListSignedDataRequestModel, BlockGetLatestGlobalBlockListRequestModel>(
            new BlockGetLatestGlobalBlockListSignedDataRequestModel(nodeIdentity.NodeID, DateTime.UtcNow, RandomNumberGenerator.GetBytes(32)), nodeIdentity);
        var response = await PostAsync<BlockGetLatestGlobalBlockListResponseModel>("/block/global-block-list", request);
        return response is null ? null : (response.Success, response.Entries, false);
    }

    public async Task<(bool, BlockReportBlocksResponseModel, bool)?> ReportRecentBlocksAsync(NodeIdentity nodeIdentity, IReadOnlyList<BlockReportBlocksEntryModel> blocks)
    {
        var request = Sign<BlockReportBlocksSignedDataRequestModel, BlockReportBlocksRequestModel>(
            new BlockReportBlocksSignedDataRequestModel(nodeIdentity.NodeID, DateTime.UtcNow, blocks), nodeIdentity);
        var response = await PostAsync<BlockReportBlocksResponseModel>("/block/report", request);
        return response is null ? null : (response.Success, response, false);
    }

    public Task<UnAuthenticatedResult<DirectoryAccountResolveDetailsResponseModel>> ResolveDetailsAsync(NodeIdentity nodeIdentity, IReadOnlyList<DirectoryAccountResolveRequestDetailsModel> details)
        => SendUnAuthenticatedAsync<DirectoryAccountResolveDetailsResponseModel>(HttpMethod.Post, "/directory/account/resolve-details", new DirectoryAccountResolveDetailsRequestModel(details));

    public Task<UnAuthenticatedResult<DirectoryCollectedConsoleInfoResponseModel>> GetCollectedConsoleInfoAsync(NodeIdentity nodeIdentity, IReadOnlyList<AuthenticationTicket> authenticationTickets)
        => SendUnAuthenticatedAsync<DirectoryCollectedConsoleInfoResponseModel>(HttpMethod.Post, "/directory/console/collected-info", new DirectoryCollectedConsoleInfoRequestModel(authenticationTickets));

    public Task<UnAuthenticatedResult<ObvilinUpdatedMaxMindDatabase>> GetUpdatedMaxMindDatabaseAsync(string sha256)
        => SendUnAuthenticatedAsync<ObvilinUpdatedMaxMindDatabase>(HttpMethod.Get, "/directory/geoip/" + sha256, null);

    public Task<UnAuthenticatedResult<DirectoryCACertificatesInfoModel>> GetCACertificatesAsync()
        => SendUnAuthenticatedAsync<DirectoryCACertificatesInfoModel>(HttpMethod.Get, "/directory/ca-certificates", null);

    public async Task<(bool, Guid)?> UnpairNodeWithAccountAsync(NodeIdentity nodeIdentity)
    {
        var request = Sign<DirectoryUnpairNodeAccountSignedDataRequestModel, DirectoryUnpairNodeAccountRequestModel>(
            new DirectoryUnpairNodeAccountSignedDataRequestModel(nodeIdentity.NodeID), nodeIdentity);
        var response = await PostAsync<DirectoryUnpairNodeAccountResponseModel>("/directory/node/unpair-account", request);
        return response is null ? null : (response.Success, response.AccountID);
    }

    public async Task<(bool, DirectoryNodeIssueRelayTokenReplyModel)?> IssueRelayTokenAsync(NodeIdentity nodeIdentity, int clientRelayVersion, IReadOnlyList<AuthenticationTicket> authenticationTickets)
    {
        var request = Sign<DirectoryNodeIssueRelayTokenSignedDataRequestModel, DirectoryNodeIssueRelayTokenRequestModel>(
            new DirectoryNodeIssueRelayTokenSignedDataRequestModel(nodeIdentity.NodeID, clientRelayVersion, authenticationTickets), nodeIdentity);
        var response = await PostAsync<DirectoryNodeIssueRelayTokenResponseModel>("/directory/node/issue-relay-token", request);
        return response is null ? null : (response.Success, response.Reply);
    }

    public async Task<(bool, DirectoryNodeGetKeysInAccountReplyModel)?> GetKeysInAccountAsync(NodeIdentity nodeIdentity, Guid accountID, RelayNodeType relayNodeType, IReadOnlyList<AuthenticationTicket> authenticationTickets, IReadOnlyList<Guid> knownNodeIDs)
    {
        var request = Sign<DirectoryNodeGetKeysInAccountSignedDataRequestModel, DirectoryNodeGetKeysInAccountRequestModel>(
            new DirectoryNodeGetKeysInAccountSignedDataRequestModel(nodeIdentity.NodeID, accountID, relayNodeType, authenticationTickets, knownNodeIDs), nodeIdentity);
        var response = await PostAsync<DirectoryNodeGetKeysInAccountResponseModel>("/directory/node/keys-in-account", request);
        return response is null ? null : (response.Success, response.Reply);
    }

    public Task<AuthenticatedResult<DirectoryNodeGetExtendedInfoReplyModel>> GetNodeExtendedInfoAsync(NodeIdentity nodeIdentity, Guid accountID, Guid? latestKnownInvalidatedTicketID)
    {
        var request = Sign<DirectoryNodeGetExtendedInfoSignedDataRequestModel, DirectoryNodeGetExtendedInfoRequestModel>(
            new DirectoryNodeGetExtendedInfoSignedDataRequestModel(nodeIdentity.NodeID, accountID, latestKnownInvalidatedTicketID), nodeIdentity);
        return PostAuthenticatedAsync<DirectoryNodeGetExtendedInfoReplyModel, DirectoryNodeGetExtendedInfoReplyModel>("/directory/node/extended-info", request, r => r);
    }

    public async Task<(bool, DirectoryNodeGetCurrentRelayServerInfoReplyModel)?> GetCurrentRelayServerInfoAsync(NodeIdentity nodeIdentity, Guid? accountID)
    {
        var request = Sign<DirectoryNodeGetCurrentRelayServerInfoSignedDataRequestModel, DirectoryNodeGetCurrentRelayServerInfoRequestModel>(
            new DirectoryNodeGetCurrentRelayServerInfoSignedDataRequestModel(nodeIdentity.NodeID, accountID), nodeIdentity);
        var response = await PostAsync<DirectoryNodeGetCurrentRelayServerInfoResponseModel>("/directory/node/relay-servers", request);
        return response is null ? null : (response.Success, response.Reply);
    }

    public Task<DirectoryAccountLoginResponseModel> AccountLogin(string email, string accountDiscriminant, string password, string twoFactorAuthenticationCode)
        => PostAsync<DirectoryAccountLoginResponseModel>("/directory/account/login", new DirectoryAccountLoginRequestModel(email, accountDiscriminant, password, twoFactorAuthenticationCode))!;

    public Task<DirectoryAccountLoginResponseModel> AccountLoginConsole(NodeIdentity nodeIdentity, string email, string accountDiscriminant, string password, string twoFactorAuthenticationCode)
    {
        var request = Sign<DirectoryAccountConsoleLoginSignedDataRequestModel, DirectoryAccountConsoleLoginRequestModel>(
            new DirectoryAccountConsoleLoginSignedDataRequestModel(nodeIdentity.NodeID, new DirectoryAccountLoginRequestModel(email, accountDiscriminant, password, twoFactorAuthenticationCode)), nodeIdentity);
        return PostAsync<DirectoryAccountLoginResponseModel>("/directory/account/console-login", request)!;
    }

    public Task<AuthenticatedResult<DirectoryAccountConsoleLogoutResponseModel>> AccountLogoutConsole(NodeIdentity nodeIdentity, IReadOnlyList<(Guid, Guid?)> accounts)
    {
        var request = Sign<DirectoryAccountConsoleLogoutSignedDataRequestModel, DirectoryAccountConsoleLogoutRequestModel>(
            new DirectoryAccountConsoleLogoutSignedDataRequestModel(nodeIdentity.NodeID, accounts.Select(a => new DirectoryAccountConsoleLogoutAccountModel(a.Item1, a.Item2)).ToList()), nodeIdentity);
        return PostAuthenticatedAsync<DirectoryAccountConsoleLogoutResponseModel, DirectoryAccountConsoleLogoutResponseModel>("/directory/account/console-logout", request, r => r);
    }

    public Task<AuthenticatedResult<DirectoryAccountRenewAuthenticationTicketResponseModel>> AccountRenewAuthenticationTicket(AuthenticationTicket authenticationTicket)
        => PostAuthenticatedAsync<DirectoryAccountRenewAuthenticationTicketResponseModel, DirectoryAccountRenewAuthenticationTicketResponseModel>("/directory/account/renew-ticket", new DirectoryAccountRenewAuthenticationTicketRequestModel(authenticationTicket), r => r);

    public Task<AuthenticatedResult<DirectoryAccountReauthenticate2FAResponseModel>> AccountReauthenticate2FA(AuthenticationTicket authenticationTicket, string twoFactorAuthenticationCode)
        => PostAuthenticatedAsync<DirectoryAccountReauthenticate2FAResponseModel, DirectoryAccountReauthenticate2FAResponseModel>("/directory/account/reauthenticate-2fa", new DirectoryAccountReauthenticate2FARequestModel(authenticationTicket, twoFactorAuthenticationCode), r => r);

    public Task<AuthenticatedResult<DirectoryAccountEnable2FAResponseModel>> AccountEnable2FA(AuthenticationTicket authenticationTicket, string password, string twoFactorSecretKey, string twoFactorAuthenticationCode)
        => PostAuthenticatedAsync<DirectoryAccountEnable2FAResponseModel, DirectoryAccountEnable2FAResponseModel>("/directory/account/enable-2fa", new DirectoryAccountEnable2FARequestModel(authenticationTicket, password, twoFactorSecretKey, twoFactorAuthenticationCode), r => r);

    public Task<AuthenticatedResult<DirectoryAccountDisable2FAResponseModel>> AccountDisable2FA(AuthenticationTicket authenticationTicket, string password, string twoFactorAuthenticationCode)
        => PostAuthenticatedAsync<DirectoryAccountDisable2FAResponseModel, DirectoryAccountDisable2FAResponseModel>("/directory/account/disable-2fa", new DirectoryAccountDisable2FARequestModel(authenticationTicket, password, twoFactorAuthenticationCode), r => r);

    public Task<AuthenticatedResult<DirectoryAccountInfoModel>> AccountInfo(AuthenticationTicket authenticationTicket, Guid accountID)
        => PostAuthenticatedAsync<DirectoryAccountInfoResponseModel, DirectoryAccountInfoModel>("/directory/account/info", new DirectoryAccountInfoRequestModel(authenticationTicket, accountID), r => r.AccountInfo);

    public Task<AuthenticatedResult<bool?>> TagMembershipChange(AuthenticationTicket authenticationTicket, bool add, Guid tagID, IReadOnlyList<Guid> nodeIDs)
        => PostAuthenticatedAsync<DirectoryTagMembershipChangeResponseModel, bool?>("/directory/tag/membership", new DirectoryTagMembershipChangeRequestModel(authenticationTicket, add, tagID, nodeIDs), r => r.Success);

    public Task<AuthenticatedResult<Guid?>> TagCreate(AuthenticationTicket authenticationTicket, Guid accountID, string tagName)
        => PostAuthenticatedAsync<DirectoryTagCreateResponseModel, Guid?>("/directory/tag/create", new DirectoryTagCreateRequestModel(authenticationTicket, accountID, tagName), r => r.NewTagID);

    public Task<AuthenticatedResult<bool?>> TagRename(AuthenticationTicket authenticationTicket, Guid tagID, string newTagName)
        => PostAuthenticatedAsync<DirectoryTagRenameResponseModel, bool?>("/directory/tag/rename", new DirectoryTagRenameRequestModel(authenticationTicket, tagID, newTagName), r => r.Success);

    public Task<AuthenticatedResult<bool?>> TagDelete(AuthenticationTicket authenticationTicket, Guid tagID)
        => PostAuthenticatedAsync<DirectoryTagDeleteResponseModel, bool?>("/directory/tag/delete", new DirectoryTagDeleteRequestModel(authenticationTicket, tagID), r => r.Success);

    public Task<AuthenticatedResult<Guid?>> AccountUserCreate(AuthenticationTicket authenticationTicket, Guid accountID, DirectoryAccountUserEditModel userToAdd)
        => PostAuthenticatedAsync<DirectoryAccountCreateUserResponseModel, Guid?>("/directory/account/user/create", new DirectoryAccountCreateUserRequestModel(authenticationTicket, accountID, userToAdd), r => r.NewAccountUserID);

    public Task<AuthenticatedResult<bool?>> AccountUserUpdate(AuthenticationTicket authenticationTicket, Guid accountUserID, DirectoryAccountUserEditModel userToEdit, bool disableTwoFactorAuth)
        => PostAuthenticatedAsync<DirectoryAccountUpdateUserResponseModel, bool?>("/directory/account/user/update", new DirectoryAccountUpdateUserRequestModel(authenticationTicket, accountUserID, userToEdit, disableTwoFactorAuth), r => r.Success);

    public Task<AuthenticatedResult<bool?>> AccountUserDelete(AuthenticationTicket authenticationTicket, Guid accountUserID)
        => PostAuthenticatedAsync<DirectoryAccountDeleteUserResponseModel, bool?>("/directory/account/user/delete", new DirectoryAccountDeleteUserRequestModel(authenticationTicket, accountUserID), r => r.Success);

    public Task<AuthenticatedResult<bool?>> AccountSetSettings(AuthenticationTicket authenticationTicket, Guid accountID, AuthenticationTicketPermissionTieBreakerMode tieBreakerMode, string accountName)
        => PostAuthenticatedAsync<DirectoryAccountSetSettingsResponseModel, bool?>("/directory/account/settings", new DirectoryAccountSetSettingsRequestModel(authenticationTicket, accountID, tieBreakerMode, accountName), r => r.Success);

    public Task<AuthenticatedResult<bool?>> AccountForceUnpairNode(AuthenticationTicket authenticationTicket, Guid accountID, Guid nodeID)
        => PostAuthenticatedAsync<DirectoryAccountForceUnpairNodeResponseModel, bool?>("/directory/account/force-unpair-node", new DirectoryAccountForceUnpairNodeRequestModel(authenticationTicket, accountID, nodeID), r => r.Success);

    /// <summary>
    /// How an account's services pool their distributed (or, with distributed false, shared)
    /// blocks: per account, per licence group or not at all.
    /// </summary>
    public Task<AuthenticatedResult<bool?>> AccountSetBlockScope(AuthenticationTicket authenticationTicket, Guid accountID, bool distributed, BucketScope scope)
        => PostAuthenticatedAsync<DirectoryAccountSetBlockScopeResponseModel, bool?>(distributed ? "/directory/account/distributed-blocks" : "/directory/account/shared-blocks", new DirectoryAccountSetBlockScopeRequestModel(authenticationTicket, accountID, scope), r => r.Success);

    public Task<AuthenticatedResult<bool?>> AccountInvalidatePairingKeys(AuthenticationTicket authenticationTicket, Guid accountID, Guid? licenseGroupID)
        => PostAuthenticatedAsync<DirectoryAccountInvalidatePairingKeysResponseModel, bool?>("/directory/account/invalidate-pairing-keys", new DirectoryAccountInvalidatePairingKeysRequestModel(authenticationTicket, accountID, licenseGroupID), r => r.Success);

    /// <summary>
    /// A release package's bytes by its ID, or null when none came.
    /// </summary>
    public Task<byte[]?> DownloadReleaseIDAsync(string id)
        => transport.CreateClient(string.Empty).Reliable(logger).TrySendWithRetries<byte[]?>(
            () => new HttpRequestMessage(HttpMethod.Get, environment.DirectoryServer.PathToEndpoint("/releases/download/" + Uri.EscapeDataString(id))),
            async response => response.StatusCode == HttpStatusCode.OK ? await response.Content.ReadAsByteArrayAsync() : null);

    public Task<ReleasesInfoResponseModel> GetReleasesAsync(NodeIdentity nodeIdentity, DirectoryNodeVersionReportInfo nodeVersionReportInfo)
    {
        var request = Sign<ReleasesReleaseCheckVersionReportSignedDataRequestModel, ReleasesReleaseCheckVersionReportRequestModel>(
            new ReleasesReleaseCheckVersionReportSignedDataRequestModel(nodeIdentity.NodeID, nodeVersionReportInfo), nodeIdentity);
        return PostAsync<ReleasesInfoResponseModel>("/releases/check", request)!;
    }
}
