/*
 * Carries an encrypted UDP announcement as a MessagePack array: ciphertext, MAC, two nonces, the
 * sender's node ID and four bytes of a license group. The integer keys fix each field's position
 * in the array, so reordering or renumbering them changes the wire format.
 */
namespace Obvilin.Backend.Client
{
    using System;
    using MessagePack;
    using Obvilin.RelayCommunicationCommon;

    [MessagePackObject(false)]
    public class UdpAnnouncementEncryptedEnvelopeModel : IMessagePackModelObject
    {
        [Key(0)]
        public byte[] EncryptedData { get; }

        [Key(1)]
        public byte[] Mac { get; }

        [Key(2)]
        public byte[] BoxNonce { get; }

        [Key(3)]
        public byte[] Nonce { get; }

        [Key(4)]
        public Guid NodeID { get; }

        [Key(5)]
        public Tuple<byte, byte, byte, byte> LicenseGroupPartial { get; }

        public UdpAnnouncementEncryptedEnvelopeModel(byte[] encryptedData, byte[] mac, byte[] boxNonce, byte[] nonce, Guid nodeID, Tuple<byte, byte, byte, byte> licenseGroupPartial)
        {
            EncryptedData = encryptedData;
            Mac = mac;
            BoxNonce = boxNonce;
            Nonce = nonce;
            NodeID = nodeID;
            LicenseGroupPartial = licenseGroupPartial;
        }
    }
}
