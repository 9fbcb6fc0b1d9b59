/*
 * Result of certificate generation: a success flag, the certificate bytes, its password, the
 * certificate chain as a list of byte arrays, and the node ID.
 */
using MessagePack;
using System.Collections.Generic;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryGenerateCertificateResponseModel : IMessagePackModelObject
    {
        /// <summary>
        /// The assignments run in a different order from the parameters and keys, which does no
        /// harm because each property is set by name. The wire order comes only from the Key
        /// numbers.
        /// </summary>
        public DirectoryGenerateCertificateResponseModel(bool success, byte[] generatedCertificate, string generatedCertificatePassword, IReadOnlyList<byte[]> certificateChain, Guid nodeID)
        {
            this.Success = success;
            this.GeneratedCertificate = generatedCertificate;
            this.CertificateChain = certificateChain;
            this.NodeID = nodeID;
            this.GeneratedCertificatePassword = generatedCertificatePassword;
        }

        [Key(0)]
        public bool Success { get; }


        [Key(1)]
        public byte[] GeneratedCertificate { get; }


        /// <summary>
        /// The password travels in the same array as the certificate, at key 2.
        /// </summary>
        [Key(2)]
        public string GeneratedCertificatePassword { get; }


        [Key(3)]
        public IReadOnlyList<byte[]> CertificateChain { get; }


        [Key(4)]
        public Guid NodeID { get; }
    }
}
