/*
 * One relay server entry: the ID, server identifier, host name, location group and public key at
 * keys 0 to 4.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel : ISignedDataModel
    {
        public DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel(Guid relayServerID, string serverIdentifier, string hostName, string locationGroup, byte[] publicKey)
        {
            this.RelayServerID = relayServerID;
            this.ServerIdentifier = serverIdentifier;
            this.HostName = hostName;
            this.LocationGroup = locationGroup;
            this.PublicKey = publicKey;
        }

        [Key(0)]
        public Guid RelayServerID { get; }


        /// <summary>
        /// This property and the three after it have setters and can be changed after construction,
        /// while RelayServerID stays fixed.
        /// </summary>
        [Key(1)]
        public string ServerIdentifier { get; set; }


        [Key(2)]
        public string HostName { get; set; }


        [Key(3)]
        public string LocationGroup { get; set; }


        /// <summary>
        /// The relay server's public key as raw bytes, stored as passed.
        /// </summary>
        [Key(4)]
        public byte[] PublicKey { get; set; }
    }
}
