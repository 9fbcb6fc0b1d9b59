/*
 * Exposes a node's identity certificate and chain, and answers key lookups from the first
 * certificate in the chain or from a separately set group of RSA alternatives. The certificate at
 * index 0 drives key matching and the identity GUID, so the chain must be non-empty for those
 * calls. The GUID is read from a certificate extension and cached after the first successful
 * parse. The explicit interface members route to the public getters and GetFirstKeyPair.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

internal sealed class CertificateKeyProvider : INodeIdentityCertificates
{
    /// <summary>
    /// Filled only after a successful parse; a missing or unparsable extension leaves it null, so
    /// the extension lookup runs again on every call.
    /// </summary>
    private Guid? cachedGuid;
    private readonly X509Certificate2 certificate;
    private readonly IReadOnlyList<X509Certificate2> certificateChain;

    private CACertificateSieve.CurrentCACertificatesRSAAlternatives keys;

    public CertificateKeyProvider(X509Certificate2 certificate, IReadOnlyList<X509Certificate2> certificateChain)
    {
        this.certificate = certificate;
        this.certificateChain = certificateChain;
    }

    public RSA FindMatchingKey(byte[] publicKeyInfo)
    {
        byte[] ownKeyInfo = this.GetCertificateChain()[0].GetRSAPublicKey().ExportSubjectPublicKeyInfo();

        // A null argument counts as a match, so callers can ask for the own key without naming it;
        // each matching call builds a fresh RSA object from the exported key info.
        if (publicKeyInfo == null || CollectionHelper.SequenceEquals(ownKeyInfo, publicKeyInfo))
        {
            return EncryptionUtilities.CreateRsaProviderFromPublicKey(ownKeyInfo);
        }

        return null;
    }

    public Guid? GetCertificateGuid()
    {
        return this.ResolveCertificateGuid();
    }

    public Guid? ResolveCertificateGuid()
    {
        Guid? guid = this.cachedGuid;

        if (guid.HasValue)
        {
            Guid value = guid.GetValueOrDefault();
            return value;
        }
        else
        {
            X509Certificate2 leafCertificate = this.GetCertificateChain()[0];
            string extensionKey = StringTable.Lookup(-274353098);

            if (Guid.TryParse(JsonHelper.Utf8ValueString(leafCertificate.Extensions[extensionKey]), out Guid parsed))
            {
                this.cachedGuid = parsed;
                return parsed;
            }

            return null;
        }
    }

    [SpecialName]
    public X509Certificate2 GetCertificate()
    {
        return this.certificate;
    }

    [SpecialName]
    public IReadOnlyList<X509Certificate2> GetCertificateChain()
    {
        return this.certificateChain;
    }

    public void SetKeys(CACertificateSieve.CurrentCACertificatesRSAAlternatives keySet)
    {
        this.Keys = keySet;
    }

    public CACertificateSieve.CurrentCACertificatesRSAAlternatives Keys
    {
        get
        {
            return this.keys;
        }

        private set
        {
            this.keys = value;
        }
    }

    public (byte[] PublicKeyInfo, RSA PublicKey)? GetFirstKeyPair()
    {
        CACertificateSieve.CurrentCACertificatesRSAAlternatives keySet = this.Keys;

        if (keySet != null)
        {
            // Keys set through SetKeys take priority, but only their first alternative is used; an
            // empty or unset group falls through to the chain.
            RSA signingKey = keySet.Alternatives.FirstOrDefault();

            if (signingKey != null)
            {
                return (signingKey.CryptoHooksGetPublicKey(), signingKey);
            }
        }

        // Fallback to the first chain certificate's RSA public key; null is returned when neither
        // source yields a key.
        X509Certificate2 firstCertificate = this.GetCertificateChain().FirstOrDefault();

        if (firstCertificate != null)
        {
            RSA publicKey = firstCertificate.GetRSAPublicKey();
            return (publicKey.CryptoHooksGetPublicKey(), publicKey);
        }
        return null;
    }

    X509Certificate2 INodeIdentityCertificates.Certificate => this.GetCertificate();

    IReadOnlyList<X509Certificate2> INodeIdentityCertificates.CertificateChainCerts => this.GetCertificateChain();

    (byte[], RSA)? INodeIdentityCertificates.GetPublicKeyOfIntermediateCertificate() => this.GetFirstKeyPair();
}
