/*
 * Result of a certificate renewal. Keys 0 to 4 match DirectoryGenerateCertificateResponseModel:
 * success, certificate, password, chain and node ID. A pair-node reply is added at key 5.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;
using System.Collections.Generic;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryRenewCertificateResponseModel : IMessagePackModelObject
    {
        /// <summary>
        /// Here the assignments follow key order, unlike in the generate response; either way only
        /// the Key numbers set the wire layout.
        /// </summary>
        public DirectoryRenewCertificateResponseModel(bool success, byte[] generatedCertificate, string generatedCertificatePassword, IReadOnlyList<byte[]> certificateChain, Guid nodeID, DirectoryPairNodeAccountReplyModel pairNodeReply)
        {
            this.Success = success;
            this.GeneratedCertificate = generatedCertificate;
            this.GeneratedCertificatePassword = generatedCertificatePassword;
            this.CertificateChain = certificateChain;
            this.NodeID = nodeID;
            this.PairNodeReply = pairNodeReply;
        }

        [Key(0)]
        public bool Success { get; }


        [Key(1)]
        public byte[] GeneratedCertificate { get; }


        [Key(2)]
        public string GeneratedCertificatePassword { get; }


        [Key(3)]
        public IReadOnlyList<byte[]> CertificateChain { get; }


        [Key(4)]
        public Guid NodeID { get; }


        /// <summary>
        /// DirectoryPairNodeAccountReplyModel is nested as its own serialized object; a null value
        /// is written as nil.
        /// </summary>
        [Key(5)]
        public DirectoryPairNodeAccountReplyModel PairNodeReply { get; }
    }
}
