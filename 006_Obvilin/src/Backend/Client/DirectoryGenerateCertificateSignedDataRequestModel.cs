/*
 * Payload of a certificate-generation request: the node ID, the relay node type, the relay
 * platform ID and an account-wide name at keys 0 to 3.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryGenerateCertificateSignedDataRequestModel : ISignedDataModel
    {
        public DirectoryGenerateCertificateSignedDataRequestModel(Guid nodeID, RelayNodeType relayNodeType, RelayPlatformID relayPlatformID, string accountWideName)
        {
            this.NodeID = nodeID;
            this.RelayNodeType = relayNodeType;
            this.RelayPlatformID = relayPlatformID;
            this.AccountWideName = accountWideName;
        }

        [Key(0)]
        public Guid NodeID { get; }


        /// <summary>
        /// By default MessagePack writes enum values as their underlying integers, so renumbering
        /// the enum members changes what a serialized value means.
        /// </summary>
        [Key(1)]
        public RelayNodeType RelayNodeType { get; }


        [Key(2)]
        public RelayPlatformID RelayPlatformID { get; }


        [Key(3)]
        public string AccountWideName { get; }
    }
}
