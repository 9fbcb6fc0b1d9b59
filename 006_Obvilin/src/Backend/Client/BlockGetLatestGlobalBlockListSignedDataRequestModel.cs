/*
 * Payload type named by the generic argument of BlockGetLatestGlobalBlockListRequestModel. It
 * holds the node ID, a check timestamp and a generated nonce at keys 0 to 2.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockGetLatestGlobalBlockListSignedDataRequestModel : ISignedDataModel
    {
        public BlockGetLatestGlobalBlockListSignedDataRequestModel(Guid nodeID, DateTime checkTimestamp, byte[] generatedNonce)
        {
            this.NodeID = nodeID;
            this.CheckTimestamp = checkTimestamp;
            this.GeneratedNonce = generatedNonce;
        }

        [Key(0)]
        public Guid NodeID { get; }


        [Key(1)]
        public DateTime CheckTimestamp { get; }


        /// <summary>
        /// The array is stored by reference as given; the constructor neither copies it nor checks
        /// its length.
        /// </summary>
        [Key(2)]
        public byte[] GeneratedNonce { get; }
    }
}
