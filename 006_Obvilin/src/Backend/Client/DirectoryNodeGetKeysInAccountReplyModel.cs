using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Signed wrapper of DirectoryNodeGetKeysInAccountSignedDataReplyModel: SignedData holds the packed payload, Signature covers those exact bytes.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeGetKeysInAccountReplyModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryNodeGetKeysInAccountSignedDataReplyModel>
    {
        public DirectoryNodeGetKeysInAccountReplyModel(byte[] publicKey, byte[] signedData, byte[] signature)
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
