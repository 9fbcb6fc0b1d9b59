/*
 * Signed envelope for the current relay server information, returned in
 * DirectoryNodeGetCurrentRelayServerInfoResponseModel.Reply. Its payload type is
 * DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyModel.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetCurrentRelayServerInfoReplyModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyModel>
    {
        public DirectoryNodeGetCurrentRelayServerInfoReplyModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            this.PublicKey = publicKey;
            this.SignedData = signedData;
            this.Signature = signature;
        }

        /// <summary>
        /// Same key layout as the other signed envelopes: the public key, then the payload bytes,
        /// then the signature.
        /// </summary>
        [Key(0)]
        public byte[] PublicKey { get; }


        [Key(1)]
        public byte[] SignedData { get; }


        [Key(2)]
        public byte[] Signature { get; }
    }
}
