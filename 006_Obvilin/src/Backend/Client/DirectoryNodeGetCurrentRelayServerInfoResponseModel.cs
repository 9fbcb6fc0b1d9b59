/*
 * Response to a relay-server info query: the success flag at key 0 and the signed reply envelope
 * at key 1, nested as its own array.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetCurrentRelayServerInfoResponseModel : IMessagePackModelObject
    {
        public DirectoryNodeGetCurrentRelayServerInfoResponseModel(bool success, DirectoryNodeGetCurrentRelayServerInfoReplyModel reply)
        {
            this.Success = success;
            this.Reply = reply;
        }

        [Key(0)]
        public bool Success { get; }


        [Key(1)]
        public DirectoryNodeGetCurrentRelayServerInfoReplyModel Reply { get; }
    }
}
