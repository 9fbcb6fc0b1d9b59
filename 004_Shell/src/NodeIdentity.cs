using System;
using System.Security.Cryptography;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// The console's own node: its ID and RSA key, the certificates the directory issued for them
/// (null until enrollment succeeded) and, once paired, the account pairing the directory signed.
/// </summary>
internal sealed class NodeIdentity : INodeIdentity<CertificateKeyProvider>
{
    private readonly Guid nodeID;
    private readonly RSA key;
    private readonly NodeCertificateManager manager;
    private CertificateKeyProvider? state;
    private DirectoryPairNodeAccountReplyModel? profile;
    private DirectoryPairNodeAccountSignedDataReplyModel? signature;

    public NodeIdentity(Guid nodeID, RSA key, NodeCertificateManager manager)
    {
        this.nodeID = nodeID;
        this.key = key;
        this.manager = manager;
    }

    public Guid NodeID => nodeID;

    public RSA Key => key;

    public CertificateKeyProvider? GetState() => state;

    public void SetState(CertificateKeyProvider value) => state = value;

    public void SetProfile(DirectoryPairNodeAccountReplyModel value) => profile = value;

    /// <summary>
    /// The verified contents of the pairing reply set with SetProfile.
    /// </summary>
    public void SetSignature(DirectoryPairNodeAccountSignedDataReplyModel value) => signature = value;

    RSA INodeIdentity<CertificateKeyProvider>.RSAKey => key;

    string INodeIdentity<CertificateKeyProvider>.AccountWideName => Environment.MachineName;

    RelayNodeType INodeIdentity<CertificateKeyProvider>.RelayNodeType => RelayNodeType.Console;

    CertificateKeyProvider INodeIdentity<CertificateKeyProvider>.NodeIdentityCertificates => state!;

    /// <summary>
    /// Null while the console is not paired with an account.
    /// </summary>
    public Guid? GetAccountID() => signature?.AccountID;
}
