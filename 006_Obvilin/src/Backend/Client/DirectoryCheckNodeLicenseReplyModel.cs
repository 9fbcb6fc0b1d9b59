/*
 * Signed envelope for a license-check reply, returned inside
 * DirectoryCheckNodeLicenseResponseModel.Reply. Its generic interface argument names
 * DirectoryCheckNodeLicenseSignedDataReplyModel as the signed payload type.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCheckNodeLicenseReplyModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryCheckNodeLicenseSignedDataReplyModel>
    {
        public DirectoryCheckNodeLicenseReplyModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            this.PublicKey = publicKey;
            this.SignedData = signedData;
            this.Signature = signature;
        }

        #region IMessagePackSignedContents

        /// <summary>
        /// Keys 0 to 2 use the same layout as the request envelope.
        /// </summary>
        [Key(0)]
        public byte[] PublicKey { get; }


        [Key(1)]
        public byte[] SignedData { get; }


        [Key(2)]
        public byte[] Signature { get; }

        #endregion
    }
}
