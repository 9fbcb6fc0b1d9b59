/*
 * Signed envelope for a version report to the releases check, with
 * ReleasesReleaseCheckVersionReportSignedDataRequestModel named as its payload type. The public
 * key, payload bytes and signature are keys 0 to 2.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class ReleasesReleaseCheckVersionReportRequestModel : IMessagePackModelObject, IMessagePackSignedContents<ReleasesReleaseCheckVersionReportSignedDataRequestModel>
    {
        public ReleasesReleaseCheckVersionReportRequestModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            this.PublicKey = publicKey;
            this.SignedData = signedData;
            this.Signature = signature;
        }

        #region IMessagePackSignedContents

        /// <summary>
        /// Stored by reference; the constructor performs no checks.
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
