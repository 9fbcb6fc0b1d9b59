using System;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Asks for an upgrade-status slot for one node.
    /// </summary>
    [MessagePackObject]
    public class UpgradeStatusClaimIDRequestModel : IMessagePackModelObject
    {
        public UpgradeStatusClaimIDRequestModel(Guid nodeID)
        {
            NodeID = nodeID;
        }

        [Key(0)]
        public Guid NodeID { get; }
    }
}
