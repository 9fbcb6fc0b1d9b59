/*
 * Signed payload listing relay servers and location groups as two lists. Both are kept exactly as
 * passed, so the sender's order survives serialization.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System.Collections.Generic;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyModel(IReadOnlyList<DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel> relayServersInOrder, IReadOnlyList<string> locationGroupsInOrder)
        {
            this.RelayServersInOrder = relayServersInOrder;
            this.LocationGroupsInOrder = locationGroupsInOrder;
        }

        /// <summary>
        /// Each element is a DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel,
        /// written as a five-element array.
        /// </summary>
        [Key(0)]
        public IReadOnlyList<DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel> RelayServersInOrder { get; }


        [Key(1)]
        public IReadOnlyList<string> LocationGroupsInOrder { get; }
    }
}
