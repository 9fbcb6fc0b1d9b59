/*
 * Immutable bundle of three CertificateInfo values: the identity, an intermediate certificate and
 * a root certificate. Unlike the keyed shapes, it exposes no key selector, only a shape name, its
 * sub-item names and value equality over the three members. CreateBlankSlate builds an instance
 * from three blank CertificateInfo results.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class IdentityCertificates : ShapeBase, IEquatable<IdentityCertificates>
    {
        public IdentityCertificates(CertificateInfo identity, CertificateInfo intermediateCertificate, CertificateInfo rootCertificate)
        {
            Identity = identity;
            IntermediateCertificate = intermediateCertificate;
            RootCertificate = rootCertificate;
        }

        public CertificateInfo Identity { get; }
        public CertificateInfo IntermediateCertificate { get; }
        public CertificateInfo RootCertificate { get; }
        internal static string ShapeName => "IdentityCertificates";

        /// <summary>
        /// The order matches the constructor parameters, with the identity first and the root last.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "Identity";
            yield return "IntermediateCertificate";
            yield return "RootCertificate";
        }

        public override bool Equals(object obj)
        {
            if (obj is IdentityCertificates other)
                return this.Equals(other);
            return false;
        }

        public static bool operator ==(IdentityCertificates a, IdentityCertificates b)
        {
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            if ((object)a == null)
                return (object)b == null;
            return false;
        }

        public static bool operator !=(IdentityCertificates a, IdentityCertificates b)
        {
            return !(a == b);
        }

        public bool Equals(IdentityCertificates other)
        {
            // Each member is compared with CertificateInfo's own == operator, so equality here
            // follows whatever that type defines.
            return Identity == other.Identity && 
                IntermediateCertificate == other.IntermediateCertificate && 
                RootCertificate == other.RootCertificate;
        }

        public static IdentityCertificates CreateBlankSlate()
        {
            // Calls CreateBlankSlateIfShape three separate times, one call per constructor
            // argument, and keeps only Item1 of each returned tuple.
            return new IdentityCertificates(AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1, AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1, AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1);
        }
    }
}
