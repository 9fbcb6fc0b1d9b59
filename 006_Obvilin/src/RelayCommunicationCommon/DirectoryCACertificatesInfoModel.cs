/*
 * Holds the MessagePack form of a directory's CA certificate list, together with the directory
 * environment ID and variant and the nonce that each certificate's proof signature covers.
 * CACertificateSieve reads it and rejects the whole model when the environment ID differs from the
 * expected one.
 */
using MessagePack;
using System;
using System.Collections.Generic;
namespace Obvilin.RelayCommunicationCommon
{
    [MessagePackObject]
    public class DirectoryCACertificatesInfoModel : IMessagePackModelObject
    {
        public DirectoryCACertificatesInfoModel(
            IReadOnlyList<DirectoryCACertificateInfoModel> currentAndPreviousCertificates,
            Guid directoryEnvironmentID,
            string directoryEnvironmentVariant,
            string proofNonce)
        {
            CurrentAndPreviousCertificates = currentAndPreviousCertificates;
            DirectoryEnvironmentID = directoryEnvironmentID;
            DirectoryEnvironmentVariant = directoryEnvironmentVariant;
            ProofNonce = proofNonce;
        }

        [Key(0)]
        public IReadOnlyList<DirectoryCACertificateInfoModel> CurrentAndPreviousCertificates { get; }

        [Key(1)]
        public Guid DirectoryEnvironmentID { get; }

        [Key(2)]
        public string DirectoryEnvironmentVariant { get; }

        /// <summary>
        /// Placed in front of each OwnThumbprint and UTF-8 encoded to form the bytes that every
        /// certificate's Signature must verify against.
        /// </summary>
        [Key(3)]
        public string ProofNonce { get; }
    }

    [MessagePackObject]
    public class DirectoryCACertificateInfoModel : IMessagePackModelObject
    {
        public DirectoryCACertificateInfoModel(
            string rootThumbprint,
            string ownThumbprint,
            byte[] publicKey,
            DateTime notBefore,
            DateTime notAfter,
            DateTime? invalidatedTimestamp,
            byte[] signature)
        {
            RootThumbprint = rootThumbprint;
            OwnThumbprint = ownThumbprint;
            PublicKey = publicKey;
            NotBefore = notBefore;
            NotAfter = notAfter;
            InvalidatedTimestamp = invalidatedTimestamp;
            Signature = signature;
        }

        /// <summary>
        /// Null marks a root; any other value names the root thumbprint that an intermediate
        /// attaches to.
        /// </summary>
        [Key(0)]
        public string RootThumbprint { get; }

        [Key(1)]
        public string OwnThumbprint { get; }

        /// <summary>
        /// Parsed into an RSA key by EncryptionUtilities.CreateRsaProviderFromPublicKey, and also
        /// used as the lookup key in GetByPublicKey.
        /// </summary>
        [Key(2)]
        public byte[] PublicKey { get; }

        [Key(3)]
        public DateTime NotBefore { get; }

        [Key(4)]
        public DateTime NotAfter { get; }

        /// <summary>
        /// Any value here makes the certificate non-current in the sieve, whatever its dates.
        /// </summary>
        [Key(5)]
        public DateTime? InvalidatedTimestamp { get; }

        [Key(6)]
        public byte[] Signature { get; }
    }
}
