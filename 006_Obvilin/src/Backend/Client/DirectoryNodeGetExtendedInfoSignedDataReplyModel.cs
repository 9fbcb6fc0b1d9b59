using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// What the directory knows of the node within its account.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetExtendedInfoSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryNodeGetExtendedInfoSignedDataReplyModel(Guid nodeID, Guid accountID, string accountWideName, Guid? latestInvalidatedTicketID)
        {
            NodeID = nodeID;
            AccountID = accountID;
            AccountWideName = accountWideName;
            LatestInvalidatedTicketID = latestInvalidatedTicketID;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public string AccountWideName { get; }

        [Key(3)]
        public Guid? LatestInvalidatedTicketID { get; }
    }
}
