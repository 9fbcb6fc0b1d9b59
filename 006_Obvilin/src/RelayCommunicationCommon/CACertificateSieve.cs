/*
 * Picks the root and intermediate pairs from a directory's CA certificate list whose proof
 * signatures verify, and turns their intermediate public keys into RSA verifiers. Each certificate
 * proves itself with an RSA-PSS SHA-384 signature over the model's nonce joined to its own
 * thumbprint, checked against its own public key. Verified roots are gathered first, and each
 * verified intermediate is then attached to its root. Pairs are marked current or not and ordered,
 * and a re-serialized copy of the model is kept for rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Obvilin.RelayCommunicationCommon
{
    internal class CACertificateSieve
    {
        public CACertificateSieve() { }

        public static CurrentCACertificatesRSAAlternatives GetRSAAlternatives(DirectoryCACertificatesInfoModel model, DateTime pointInTime,
            Guid environmentID)
        {
            // Bounds are exclusive, so a time exactly equal to NotBefore or NotAfter counts as not
            // current, and any invalidation timestamp, past or future, disqualifies the
            // certificate.
            bool IsCurrentlyValidAndNotInvalidated(DirectoryCACertificateInfoModel cert)
            {
                if (pointInTime > cert.NotBefore && pointInTime < cert.NotAfter) return !cert.InvalidatedTimestamp.HasValue;
                return false;
            }

            // A model for another environment yields null rather than an empty set.
            if (environmentID != model.DirectoryEnvironmentID) return null;

            string nonce = model.ProofNonce;
            IReadOnlyList<DirectoryCACertificateInfoModel> caCerts = model.CurrentAndPreviousCertificates;

            // gather lineages (roots and intermediates), check signatures
            var lineages = new Dictionary<string, PendingLineage>();
            // Roots (null RootThumbprint) sort before intermediates, so each intermediate finds
            // its root already in the dictionary; ordering by NotAfter lets a later-expiring
            // verified intermediate replace an earlier one for the same root.
            foreach (DirectoryCACertificateInfoModel current in caCerts.OrderBy(m => m.RootThumbprint == null ? "a" : "z").ThenBy(m => m.NotAfter))
            {
                System.Security.Cryptography.RSA signingCertSigningKey = EncryptionUtilities.CreateRsaProviderFromPublicKey(current.PublicKey);
                string uniqueId = nonce + current.OwnThumbprint;
                byte[] uniqueIdBytes = Encoding.UTF8.GetBytes(uniqueId);
                var signingCertIsVerified = signingCertSigningKey.VerifyData(uniqueIdBytes, current.Signature,
                    System.Security.Cryptography.HashAlgorithmName.SHA384, System.Security.Cryptography.RSASignaturePadding.Pss);
                if (signingCertIsVerified)
                {
                    // Intermediates whose root is absent or failed its check are skipped without
                    // notice, and roots left without an intermediate are dropped below.
                    if (current.RootThumbprint == null) lineages[current.OwnThumbprint] = new PendingLineage(current, null);
                    else if (lineages.TryGetValue(current.RootThumbprint, out PendingLineage lineage))
                    {
                        lineages[current.RootThumbprint] = lineage with { Intermediate = current };
                    }
                }
            }

            var resultingLineages = new List<ValidLineage>();
            foreach (var lineage in lineages.Values.Where(li => li.Intermediate != null))
            {
                var rootCurrent = IsCurrentlyValidAndNotInvalidated(lineage.Root);
                var intermediateCurrent = IsCurrentlyValidAndNotInvalidated(lineage.Intermediate);
                // A pair is valid only as long as both of its parts are; for example, a root
                // ending on day 30 and an intermediate ending on day 20 give day 20.
                var validUntil = lineage.Root.NotAfter < lineage.Intermediate.NotAfter ? lineage.Root.NotAfter : lineage.Intermediate.NotAfter;
                var validLineage = new ValidLineage(lineage.Root, lineage.Intermediate, (rootCurrent && intermediateCurrent), validUntil);
                resultingLineages.Add(validLineage);
            }

            var serialized = MessagePack.MessagePackSerializer.Serialize(model);
            // Current pairs sort before non-current ones, which are still kept, and within each
            // group the latest ValidUntil comes first.
            return new CurrentCACertificatesRSAAlternatives(resultingLineages.OrderBy(li => li.Current ? "aaa" : "zzz"
                    ).ThenByDescending(li => li.ValidUntil).ToArray(), serialized);
        }

        /// <summary>
        /// Any exception, whether in deserializing or in building the alternatives, ends in null,
        /// the same result as an environment mismatch.
        /// </summary>
        public static CurrentCACertificatesRSAAlternatives GetRSAAlternatives(byte[] serialized, DateTime pointInTime, Guid environmentID)
        {
            try
            {
                var model = MessagePack.MessagePackSerializer.Deserialize<DirectoryCACertificatesInfoModel>(serialized);
                return GetRSAAlternatives(model, pointInTime, environmentID);
            }
            catch
            {
            }
            return null;
        }

        public class CurrentCACertificatesRSAAlternatives : IRSAAlternatives
        {
            private readonly IReadOnlyDictionary<byte[], System.Security.Cryptography.RSA> _alternativeByPublicKey;
            public byte[] SerializedRecreation { get; }

            internal CurrentCACertificatesRSAAlternatives(ValidLineage[] lineages, byte[] serializedRecreation)
            {
                SerializedRecreation = serializedRecreation;
                List<System.Security.Cryptography.RSA> alternatives = new(lineages.Length);
                // Array keys compare by reference by default, so this comparer lets a caller look
                // up a key with a different array that holds the same bytes.
                Dictionary<byte[], System.Security.Cryptography.RSA> alternativesDict = new(lineages.Length, ByteArrayComparer.InstanceCryptoFixedTimeEquals);
                StringBuilder sb = new("<");
                foreach (var lineage in lineages)
                {
                    if (sb.Length > 1) sb.Append(", ");

                    var publicKey = lineage.Intermediate.PublicKey;
                    var alternative = EncryptionUtilities.CreateRsaProviderFromPublicKey(publicKey);
                    alternatives.Add(alternative);
                    // If two pairs share a public key, the dictionary keeps the later pair's
                    // verifier while Alternatives keeps both, in sorted order.
                    alternativesDict[publicKey] = alternative;

                    // The summary shows the first eight bytes of each key in hex; two pairs give a
                    // form such as "<0011223344556677..., 8899aabbccddeeff...>".
                    for (int i = 0; i < 8; ++i)
                    {
                        sb.Append(publicKey[i].ToString("x2"));
                    }
                    sb.Append("...");
                }
                sb.Append('>');
                this.Summary = sb.ToString();
                this._alternativeByPublicKey = alternativesDict;
                this.Alternatives = alternatives;
            }

            public string Summary { get; }

            public override string ToString()
            {
                return this.Summary;
            }

            public System.Security.Cryptography.RSA GetByPublicKey(byte[] publicKey)
            {
                if (this._alternativeByPublicKey.TryGetValue(publicKey, out var alternative)) return alternative;
                return null;
            }

            public IReadOnlyList<System.Security.Cryptography.RSA> Alternatives { get; }
        }

        /// <summary>
        /// Intermediate stays null until a matching verified intermediate arrives, and the record
        /// lets the sieve store an updated copy through a with-expression.
        /// </summary>
        internal record PendingLineage(DirectoryCACertificateInfoModel Root, DirectoryCACertificateInfoModel Intermediate);
        internal record ValidLineage(DirectoryCACertificateInfoModel Root, DirectoryCACertificateInfoModel Intermediate, bool Current,
            DateTime ValidUntil);
    }
}
