/*
 * Signed envelope for a request for the latest global block list. The public key, the signed
 * payload bytes and the signature travel as three byte arrays, and the generic interface argument
 * names BlockGetLatestGlobalBlockListSignedDataRequestModel as the payload's type.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System.Reactive;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Integer keys make MessagePack write this object as a positional array, so the key numbers,
    /// not the property names, fix the wire layout.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockGetLatestGlobalBlockListRequestModel : IMessagePackModelObject, IMessagePackSignedContents<BlockGetLatestGlobalBlockListSignedDataRequestModel>
    {
        public BlockGetLatestGlobalBlockListRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            this.PublicKey = publicKey;
            this.SignedData = signedData;
            this.Signature = signature;
        }

        #region IMessagePackSignedContents

        [Key(0)]
        public byte[] PublicKey { get; }


        [Key(1)]
        public byte[] SignedData { get; }


        [Key(2)]
        public byte[] Signature { get; }

        #endregion
    }
}
