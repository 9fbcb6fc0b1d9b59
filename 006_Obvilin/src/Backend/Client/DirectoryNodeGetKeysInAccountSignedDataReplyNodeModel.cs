using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// One node key; NotAfter is when the key stops being valid.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetKeysInAccountSignedDataReplyNodeModel : ISignedDataModel
    {
        public DirectoryNodeGetKeysInAccountSignedDataReplyNodeModel(Guid nodeID, byte[] publicKey, DateTime notAfter)
        {
            NodeID = nodeID;
            PublicKey = publicKey;
            NotAfter = notAfter;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public byte[] PublicKey { get; }

        [Key(2)]
        public DateTime NotAfter { get; }
    }
}
