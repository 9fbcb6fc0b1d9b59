/*
 * Defines the MessagePack messages exchanged over a relay node tunnel. There is a handshake
 * carrying a node-signed Diffie-Hellman public key, a verification step, and encrypted data
 * messages. A second union wraps announcements and opaque blip payloads. Each union tag and Key
 * index is part of the wire format shared by both ends.
 */
using System.Security.Cryptography;
using Obvilin.RelayCommunicationCommon;
using MessagePack;
using Obvilin.Backend.Client;
using NodaTime;
namespace Obvilin.RelayNode.NodeClientCommon
{
    /// <summary>
    /// Union tags are written to the wire, so renumbering or reusing one breaks decoding for peers
    /// built with the old mapping.
    /// </summary>
    [Union(0, typeof(RelayNodeNegotiateDiffieHellmanTunnelMessage))]
    [Union(1, typeof(RelayNodeVerifyDiffieHellmanTunnelMessage))]
    [Union(2, typeof(RelayNodeDiffieHellmanEncryptedDataTunnelMessage))]
    [MessagePackObject]
    public abstract class RelayNodeTunnelMessage
    {
    }

    /// <summary>
    /// The negotiation contents travel inside a node-key signature wrapper, so the receiver can
    /// check them with ReadFromContentsVerifySameKey.
    /// </summary>
    [MessagePackObject]
    public sealed class RelayNodeNegotiateDiffieHellmanTunnelMessage : RelayNodeTunnelMessage
    {
        public RelayNodeNegotiateDiffieHellmanTunnelMessage(SignatureAndContentsNodeKey<RelayNodeNegotiateDiffieHellmanContents> signatureAndContents)
        {
            this.SignatureAndContents = signatureAndContents;
        }

        [Key(0)]
        public SignatureAndContentsNodeKey<RelayNodeNegotiateDiffieHellmanContents> SignatureAndContents { get; }

    }

    /// <summary>
    /// Signed as a whole, so the nonce and the Diffie-Hellman key are both covered by the node's
    /// RSA signature, and the embedded node key must equal the verifier's key.
    /// </summary>
    [MessagePackObject]
    public class RelayNodeNegotiateDiffieHellmanContents : ISignedContentsNodeSignature
    {
        public RelayNodeNegotiateDiffieHellmanContents(byte[] nonce, byte[] diffieHellmanPublicKey, byte[] publicNodeKeyForSignature)
        {
            this.Nonce = nonce;
            this.DiffieHellmanPublicKey = diffieHellmanPublicKey;
            this.PublicNodeKeyForSignature = publicNodeKeyForSignature;
        }

        [Key(0)]
        public byte[] Nonce { get; }
        [Key(1)]
        public byte[] DiffieHellmanPublicKey { get; }
        [Key(2)]
        public byte[] PublicNodeKeyForSignature { get; }
    }

    [MessagePackObject]
    public sealed class RelayNodeVerifyDiffieHellmanTunnelMessage : RelayNodeTunnelMessage
    {

        /// <summary>
        /// Carries a verification value plus a nonce; nothing here checks either value.
        /// </summary>
        public RelayNodeVerifyDiffieHellmanTunnelMessage(byte[] verificationValue, byte[] nonce)
        {
            this.VerificationValue = verificationValue;
            this.Nonce = nonce;
        }

        [Key(0)]
        public byte[] VerificationValue { get; }
        [Key(1)]
        public byte[] Nonce { get; }

    }

    [MessagePackObject]
    public sealed class RelayNodeDiffieHellmanEncryptedDataTunnelMessage : RelayNodeTunnelMessage
    {
        /// <summary>
        /// Pairs ciphertext with the nonce it travels with; neither is checked or processed here.
        /// </summary>
        public RelayNodeDiffieHellmanEncryptedDataTunnelMessage(byte[] encryptedData, byte[] nonce)
        {
            this.EncryptedData = encryptedData;
            this.Nonce = nonce;
        }

        [Key(0)]
        public byte[] EncryptedData { get; }
        [Key(1)]
        public byte[] Nonce { get; }
    }

    public static class MsgPackObjectExtensionsRelayNodeClientCommon
    {

        /// <summary>
        /// Serializes through the abstract base type, so the union tag is written and the receiver
        /// can deserialize as the base and recover the concrete message.
        /// </summary>
        public static byte[] ToMsgPackBytes(this RelayNodeTunnelMessage obj)
        {
            return MessagePackSerializer.Serialize(obj);
        }
        public static byte[] ToMsgPackBytes(this TunneledBaseMessage obj)
        {
            return MessagePackSerializer.Serialize(obj);
        }
    }

    /// <summary>
    /// A separate union whose tags are numbered independently of the tunnel message union.
    /// </summary>
    [MessagePackObject]
    [Union(0, typeof(TunneledAnnouncementMessage))]
    [Union(1, typeof(TunneledBlipMessage))]
    public abstract class TunneledBaseMessage
    {
    }

    [MessagePackObject]
    public sealed class TunneledAnnouncementMessage : TunneledBaseMessage
    {
        public TunneledAnnouncementMessage(UdpAnnouncementSignedDataModel announcementSignedDataModel)
        {
            this.AnnouncementSignedDataModel = announcementSignedDataModel;
        }

        [Key(0)]
        public UdpAnnouncementSignedDataModel AnnouncementSignedDataModel { get; }


    }

    [MessagePackObject]
    public sealed class TunneledBlipMessage : TunneledBaseMessage
    {
        /// <summary>
        /// The payload is an opaque byte array that this class does not interpret.
        /// </summary>
        public TunneledBlipMessage(byte[] blipPayload)
        {
            this.BlipPayload = blipPayload;
        }

        [Key(0)]
        public byte[] BlipPayload { get; }

    }
}
