#nullable enable
using System;
using System.Threading.Tasks;
using Obvilin.Backend.Client;

/// <summary>
/// The node's client of the backend: the licence check (activity token, licence check and its
/// confirmation) and the upgrade catalogue. Every call gives null when the backend gave no answer.
/// </summary>
internal interface EnrollmentClient
{
    Task<(bool, SecretRef, byte[], bool)?> GenerateActivityTokenAsync(ClientSession session);

    Task<(bool, DirectoryCheckNodeLicenseReplyModel, bool, bool)?> RequestLicenseAsync(ClientSession session, byte[] secret, byte[] nonce, AccountFilter verifier);

    Task<(bool, bool?, bool)?> ConfirmLicenseAsync(ClientSession session, Guid tokenId);

    Task<AccountOverview> FindAsync(string channel, string reason, string currentVersion);

    Task<AccountOverview?> FindByKeyAsync(string downloadKey);
}
