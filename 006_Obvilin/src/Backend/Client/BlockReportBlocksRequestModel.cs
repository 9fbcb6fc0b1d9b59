/*
 * Signed envelope for reporting blocks. The public key, signed payload bytes and signature sit at
 * positional keys 0 to 2, and the generic interface argument names
 * BlockReportBlocksSignedDataRequestModel as the payload type.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockReportBlocksRequestModel : IMessagePackModelObject, IMessagePackSignedContents<BlockReportBlocksSignedDataRequestModel>
    {
        public BlockReportBlocksRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            this.PublicKey = publicKey;
            this.SignedData = signedData;
            this.Signature = signature;
        }

        #region IMessagePackSignedContents

        /// <summary>
        /// Each byte array is stored by reference, with no null or length check.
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
