using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
    // This is not a stored/loadable BlipQuery shape, 
    // but an "input object" for running ApplyExtendedConfiguration and SetServiceCertificateDefaults 
    // on the server, to avoid GetServiceCertificate.
    // Public key for plaintext http.sys certbindings is a canned 13-byte string,
    // so we provide an alternate schema here as well
    public class CertificateInfo : IBlipDataShape, IEquatable<CertificateInfo>
    {
        /// <summary>
        /// Compared by content in Equals, so two instances holding arrays with equal bytes are
        /// equal.
        /// </summary>
        public byte[] PublicKey { get; }
        public string Thumbprint { get; }

        internal static string ShapeName => nameof(CertificateInfo);

        // This method here is just to make sure nobody sends along the wrong field names or adds any custom ones
        internal static IEnumerable<string> EnumerateSubItems()
        {
            // nameof ties each wire field name to its property name, so renaming a property also
            // renames the field that clients see.
            yield return nameof(PublicKey);
            yield return nameof(Thumbprint);
        }

        public CertificateInfo(byte[] publicKey, string thumbprint)
        {
            PublicKey = publicKey;
            Thumbprint = thumbprint;
        }

        /// <summary>
        /// Both fields are null here; Equals and == treat two blank slates as equal.
        /// </summary>
        public static CertificateInfo CreateBlankSlate() => new CertificateInfo(null, null);

        public override bool Equals(object obj)
        {
            var other = obj as CertificateInfo;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(CertificateInfo other)
        {
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(PublicKey, other.PublicKey) && Thumbprint == other.Thumbprint;
        }

        public static bool operator ==(CertificateInfo a, CertificateInfo b)
        {
            // The casts to object stop these checks from calling this operator again.
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(CertificateInfo a, CertificateInfo b) => !(a == b);
    }
}
