using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

internal sealed partial class NodeCertificateManager
{
    /// <summary>
    /// Verifies the directory's pairing reply against the authority keys the identity holds; null
    /// when it has none or the signature does not check.
    /// </summary>
    private PairingCredential? CreateCredential(NodeIdentity nodeIdentity, DirectoryPairNodeAccountReplyModel profile)
    {
        var keys = nodeIdentity.GetState()?.Keys;
        if (keys is null)
        {
            return null;
        }

        var (verified, data) = profile.UnwrapAndVerifySignedData(keys);
        return verified ? new PairingCredential(data) : null;
    }

    private sealed record PairingCredential(DirectoryPairNodeAccountSignedDataReplyModel Payload);
}
