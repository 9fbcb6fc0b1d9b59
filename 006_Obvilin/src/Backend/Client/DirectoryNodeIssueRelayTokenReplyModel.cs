using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Signed wrapper of DirectoryNodeIssueRelayTokenSignedDataReplyModel: SignedData holds the packed payload, Signature covers those exact bytes.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeIssueRelayTokenReplyModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeIssueRelayTokenSignedDataReplyModel>
    {
        public DirectoryNodeIssueRelayTokenReplyModel(byte[] publicKey, byte[] signedData, byte[] signature)
        {
            PublicKey = publicKey;
            SignedData = signedData;
            Signature = signature;
        }

        [Key(0)]
        public byte[] PublicKey { get; }

        [Key(1)]
        public byte[] SignedData { get; }

        [Key(2)]
        public byte[] Signature { get; }
    }
}
