/*
 * Defines the asynchronous client calls to the directory backend: node registration and
 * certificate renewal, account pairing, license checks, block lists, relay tokens and relay server
 * info, plus account login, two-factor changes, tags, users and settings. Node-level calls take
 * the node identity and account-management calls take an AuthenticationTicket. The MaxMind, CA
 * certificate and plain login calls take neither. Results come as nullable tuples,
 * UnAuthenticatedResult wrappers or AuthenticatedResult wrappers, so a null tuple must be checked
 * before any of its flags are read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
	/// <summary>
	/// The two type parameters are tied together. TNodeIdentityCertificates must be a reference
	/// type implementing INodeIdentityCertificates, and TNodeIdentity must be an INodeIdentity over
	/// that same certificates type, so an identity and the certificates it exposes through
	/// NodeIdentityCertificates always agree in type.
	/// </summary>
	internal interface IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates>
		where TNodeIdentity : INodeIdentity<TNodeIdentityCertificates>
		where TNodeIdentityCertificates : class, INodeIdentityCertificates
	{
		/// <summary>
		/// The whole tuple is nullable, so callers must check for null before reading either the
		/// renewed certificates or the pairing reply model.
		/// </summary>
		Task<(TNodeIdentityCertificates, DirectoryPairNodeAccountReplyModel)?> RenewCertificatesAsync(TNodeIdentity nodeIdentity);
		Task<TNodeIdentityCertificates> RegisterNodeIDAsync(TNodeIdentity nodeIdentity);
		/// <summary>
		/// There are two levels of nullability. The outer tuple may be null, and a present outcome
		/// can still come with a null pair of pairing reply and extended node info, so check Item2
		/// before reading it.
		/// </summary>
		Task<(DirectoryPairNodeAccountOutcome, (DirectoryPairNodeAccountReplyModel, DirectoryNodeGetExtendedInfoReplyModel)?)?> PairNodeWithAccountAsync(TNodeIdentity nodeIdentity, string accountPairingKey);
		/// <summary>
		/// The middle flag is a bool?, so it can be null as well as true or false, and the whole
		/// tuple can also be null.
		/// </summary>
		Task<(bool, bool?, bool)?> ConfirmLicenseCheckAsync(TNodeIdentity nodeIdentity, Guid replyID);
		Task<(bool, DirectoryClaimActivityTokenNonceResponseModel, byte[], bool)?> ClaimActivityTokenNonceAsync(TNodeIdentity nodeIdentity);
		Task<(bool, DirectoryCheckNodeLicenseReplyModel, bool, bool)?> CheckNodeLicenseAsync(TNodeIdentity nodeIdentity, byte[] generatedNonce, byte[] contributedNonce, DirectoryNodeVersionReportInfo nodeVersionReportInfo);
		Task<(bool, IReadOnlyList<BlockLatestGlobalBlockListEntryModel>, bool)?> GetLatestGlobalBlockListAsync(TNodeIdentity nodeIdentity);
		Task<(bool, BlockReportBlocksResponseModel, bool)?> ReportRecentBlocksAsync(TNodeIdentity nodeIdentity, IReadOnlyList<BlockReportBlocksEntryModel> blocks);
		Task<UnAuthenticatedResult<DirectoryAccountResolveDetailsResponseModel>> ResolveDetailsAsync(TNodeIdentity nodeIdentity, IReadOnlyList<DirectoryAccountResolveRequestDetailsModel> details);
		Task<UnAuthenticatedResult<DirectoryCollectedConsoleInfoResponseModel>> GetCollectedConsoleInfoAsync(TNodeIdentity nodeIdentity, IReadOnlyList<AuthenticationTicket> authenticationTickets);
		Task<UnAuthenticatedResult<ObvilinUpdatedMaxMindDatabase>> GetUpdatedMaxMindDatabaseAsync(string sha256);
		Task<UnAuthenticatedResult<DirectoryCACertificatesInfoModel>> GetCACertificatesAsync();
		Task<(bool, Guid)?> UnpairNodeWithAccountAsync(TNodeIdentity nodeIdentity);
		Task<(bool, DirectoryNodeIssueRelayTokenReplyModel)?> IssueRelayTokenAsync(TNodeIdentity nodeIdentity, int clientRelayVersion, IReadOnlyList<AuthenticationTicket> authenticationTickets);
		Task<(bool, DirectoryNodeGetKeysInAccountReplyModel)?> GetKeysInAccountAsync(TNodeIdentity nodeIdentity, Guid accountID, RelayNodeType relayNodeType, IReadOnlyList<AuthenticationTicket> authenticationTickets, IReadOnlyList<Guid> knownNodeIDs);
		Task<AuthenticatedResult<DirectoryNodeGetExtendedInfoReplyModel>> GetNodeExtendedInfoAsync(TNodeIdentity nodeIdentity, Guid accountID, Guid? latestKnownInvalidatedTicketID);
		/// <summary>
		/// Unlike GetKeysInAccountAsync and GetNodeExtendedInfoAsync, accountID is nullable here,
		/// so the call can be made without an account.
		/// </summary>
		Task<(bool, DirectoryNodeGetCurrentRelayServerInfoReplyModel)?> GetCurrentRelayServerInfoAsync(TNodeIdentity nodeIdentity, Guid? accountID);

		Task<DirectoryAccountLoginResponseModel> AccountLogin(string email, string accountDiscriminant, string password, string twoFactorAuthenticationCode);
		/// <summary>
		/// Takes the same credentials as AccountLogin plus the node identity, and returns the same
		/// response model type.
		/// </summary>
		Task<DirectoryAccountLoginResponseModel> AccountLoginConsole(TNodeIdentity nodeIdentity, string email, string accountDiscriminant, string password, string twoFactorAuthenticationCode);
		/// <summary>
		/// Each entry pairs a Guid with an optional Guid, so one call covers several accounts at
		/// once.
		/// </summary>
		Task<AuthenticatedResult<DirectoryAccountConsoleLogoutResponseModel>> AccountLogoutConsole(TNodeIdentity nodeIdentity, IReadOnlyList<(Guid, Guid?)> accounts);
		Task<AuthenticatedResult<DirectoryAccountRenewAuthenticationTicketResponseModel>> AccountRenewAuthenticationTicket(AuthenticationTicket authenticationTicket);
		Task<AuthenticatedResult<DirectoryAccountReauthenticate2FAResponseModel>> AccountReauthenticate2FA(AuthenticationTicket authenticationTicket, string twoFactorAuthenticationCode);
		Task<AuthenticatedResult<DirectoryAccountEnable2FAResponseModel>> AccountEnable2FA(AuthenticationTicket authenticationTicket, string password, string twoFactorSecretKey, string twoFactorAuthenticationCode);
		Task<AuthenticatedResult<DirectoryAccountDisable2FAResponseModel>> AccountDisable2FA(AuthenticationTicket authenticationTicket, string password, string twoFactorAuthenticationCode);
		Task<AuthenticatedResult<DirectoryAccountInfoModel>> AccountInfo(AuthenticationTicket authenticationTicket, Guid accountID);

		/// <summary>
		/// One call applies the add or remove choice to every node ID in the list.
		/// </summary>
		Task<AuthenticatedResult<bool?>> TagMembershipChange(AuthenticationTicket authenticationTicket, bool add, Guid tagID, IReadOnlyList<Guid> nodeIDs);
		Task<AuthenticatedResult<Guid?>> TagCreate(AuthenticationTicket authenticationTicket, Guid accountID, string tagName);
		Task<AuthenticatedResult<bool?>> TagRename(AuthenticationTicket authenticationTicket, Guid tagID, string newTagName);
		Task<AuthenticatedResult<bool?>> TagDelete(AuthenticationTicket authenticationTicket, Guid tagID);

		Task<AuthenticatedResult<Guid?>> AccountUserCreate(AuthenticationTicket authenticationTicket, Guid accountID, DirectoryAccountUserEditModel userToAdd);
		Task<AuthenticatedResult<bool?>> AccountUserUpdate(AuthenticationTicket authenticationTicket, Guid accountUserID, DirectoryAccountUserEditModel userToEdit, bool disableTwoFactorAuth);
		Task<AuthenticatedResult<bool?>> AccountUserDelete(AuthenticationTicket authenticationTicket, Guid accountUserID);

		Task<AuthenticatedResult<bool?>> AccountSetSettings(AuthenticationTicket authenticationTicket, Guid accountID, AuthenticationTicketPermissionTieBreakerMode tieBreakerMode, string accountName);
		Task<AuthenticatedResult<bool?>> AccountForceUnpairNode(AuthenticationTicket authenticationTicket, Guid accountID, Guid nodeID);
		Task<AuthenticatedResult<bool?>> AccountInvalidatePairingKeys(AuthenticationTicket authenticationTicket, Guid accountID, Guid? licenseGroupID);

		/// <summary>
		/// Returns the same ReleasesInfoResponseModel type as
		/// IObvilinReleasesService.GetReleasesAsync, but takes a node identity and version report
		/// info instead of optional strings.
		/// </summary>
		Task<ReleasesInfoResponseModel> GetReleasesAsync(TNodeIdentity nodeIdentity, DirectoryNodeVersionReportInfo nodeVersionReportInfo);
	}
}
