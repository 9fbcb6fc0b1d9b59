/*
 * Payload of BlockReportBlocksRequestModel: the reporting node's ID, an anchor timestamp and the
 * list of BlockReportBlocksEntryModel rows, each row with its own IP address and timestamp.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;
using System.Collections.Generic;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockReportBlocksSignedDataRequestModel : ISignedDataModel
    {
        public BlockReportBlocksSignedDataRequestModel(Guid nodeID, DateTime anchorTimestamp, IReadOnlyList<BlockReportBlocksEntryModel> entries)
        {
            this.NodeID = nodeID;
            this.AnchorTimestamp = anchorTimestamp;
            this.Entries = entries;
        }

        [Key(0)]
        public Guid NodeID { get; }


        [Key(1)]
        public DateTime AnchorTimestamp { get; }


        /// <summary>
        /// The list is kept as passed; an empty or null list is not rejected here.
        /// </summary>
        [Key(2)]
        public IReadOnlyList<BlockReportBlocksEntryModel> Entries { get; }
    }
}
