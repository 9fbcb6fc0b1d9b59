using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using MessagePack;
using Obvilin.Backend.Client;
using Sodium;

/// <summary>
/// Issues the service's LAN announcement: the node's identity and Blip ports, signed, sealed in
/// a box that any console can open, and prefixed with the hash of the sealed envelope. A
/// loopback announcement also carries the loopback port. No announcement is issued while the
/// node has no identity yet.
/// </summary>
internal sealed class TokenIssuer
{
    private readonly StateObservable<ClientSession> sessions;
    private readonly Func<ushort> blipPort;
    private readonly KeyPair signingKeys = PublicKeyAuth.GenerateKeyPair();

    public TokenIssuer(StateObservable<ClientSession> sessions, Func<ushort> blipPort)
    {
        this.sessions = sessions;
        this.blipPort = blipPort;
    }

    public byte[] IssueEncryptedToken(bool loopback)
    {
        ClientSession session = sessions.Value();
        if (session == null)
        {
            return null;
        }
        ushort port = blipPort();
        var signedData = new UdpAnnouncementSignedDataModel(
            session.GetId(),
            string.Empty,
            (int)(DateTime.UtcNow - new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
            session.GetPairedId(),
            null,
            Environment.MachineName,
            session.DeviceName,
            GitContext.GetVersion(),
            OperatingSystem.IsWindows() ? ObvilinPlatformType.Windows : OperatingSystem.IsLinux() ? ObvilinPlatformType.Linux : ObvilinPlatformType.Unknown,
            RuntimeInformation.OSArchitecture == Architecture.Arm64 ? ObvilinPlatformArchitecture.Arm64 : RuntimeInformation.OSArchitecture == Architecture.X86 ? ObvilinPlatformArchitecture.X86 : ObvilinPlatformArchitecture.X64,
            Environment.OSVersion.VersionString,
            null,
            port,
            loopback ? port : (ushort?)null);
        byte[] signed = MessagePackSerializer.Serialize(signedData);
        var model = new UdpAnnouncementModel(signed, PublicKeyAuth.SignDetached(signed, signingKeys.PrivateKey));
        byte[] nonce = RandomNumberGenerator.GetBytes(4);
        var boxKeys = PublicKeyBox.GenerateSeededKeyPair(UdpAnnouncementBaseCrypto.GetPublicBoxSeed(null, nonce));
        byte[] boxNonce = PublicKeyBox.GenerateNonce();
        var box = PublicKeyBox.CreateDetached(MessagePackSerializer.Serialize(model), boxNonce, boxKeys.PrivateKey, boxKeys.PublicKey);
        byte[] envelope = MessagePackSerializer.Serialize(new UdpAnnouncementEncryptedEnvelopeModel(box.CipherText, box.Mac, boxNonce, nonce, session.GetId(), null));
        byte[] hash = Murmur.MurmurHash.Create32(0u, true).ComputeHash(envelope);
        byte[] token = new byte[hash.Length + envelope.Length];
        hash.CopyTo(token, 0);
        envelope.CopyTo(token, hash.Length);
        return token;
    }
}
