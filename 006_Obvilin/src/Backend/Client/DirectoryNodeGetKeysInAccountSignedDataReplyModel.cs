using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Public keys of the nodes in the account, signed with the intermediate certificate of the asking node.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetKeysInAccountSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryNodeGetKeysInAccountSignedDataReplyModel(IReadOnlyList<DirectoryNodeGetKeysInAccountSignedDataReplyNodeModel> nodes)
        {
            Nodes = nodes;
        }

        [Key(0)]
        public IReadOnlyList<DirectoryNodeGetKeysInAccountSignedDataReplyNodeModel> Nodes { get; }
    }
}
