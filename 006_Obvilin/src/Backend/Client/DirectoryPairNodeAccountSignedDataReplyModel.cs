using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// The pairing the directory recorded for the node.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryPairNodeAccountSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryPairNodeAccountSignedDataReplyModel(Guid nodeID, Guid accountID, Guid licenseGroupID)
        {
            NodeID = nodeID;
            AccountID = accountID;
            LicenseGroupID = licenseGroupID;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public Guid AccountID { get; }

        [Key(2)]
        public Guid LicenseGroupID { get; }
    }
}
