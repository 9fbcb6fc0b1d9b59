/*
 * Payload entry holding only a relay server ID, serialized as a one-element MessagePack array with
 * the Guid at key 0.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetRelayServersWithAccountPresenceSignedDataReplyRelayServerModel : ISignedDataModel
    {
        public DirectoryNodeGetRelayServersWithAccountPresenceSignedDataReplyRelayServerModel(Guid relayServerID)
        {
            this.RelayServerID = relayServerID;
        }

        [Key(0)]
        public Guid RelayServerID { get; }
    }
}
