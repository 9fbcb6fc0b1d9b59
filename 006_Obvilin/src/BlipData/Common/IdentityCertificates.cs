/*
 * Groups three CertificateInfo values, identity, intermediate and root, into an immutable shape
 * that compares by value and can be built blank from CertificateInfo's own blank slate.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common {
    public class IdentityCertificates : IBlipDataShape, IEquatable<IdentityCertificates> {

       internal static string ShapeName => "IdentityCertificates";
        /// <summary>
        /// The names are yielded in the same order as the constructor parameters and the
        /// properties.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() {
			yield return nameof(Identity);
			yield return nameof(IntermediateCertificate);
			yield return nameof(RootCertificate);
		}

        public override bool Equals(object obj) {
            if (obj is IdentityCertificates other) {
                return Equals(other);
            } else {
                return false;
            }
        }

        /// <summary>
        /// Null on both sides counts as equal; null against an instance does not, and Equals is
        /// never reached in that case.
        /// </summary>
        public static bool operator ==(IdentityCertificates a, IdentityCertificates b) {
            if (a is IdentityCertificates aInst && b is IdentityCertificates bInst) {
                return aInst.Equals(bInst);
            } else {
                return a is null && b is null;
            }
        }

        public static bool operator !=(IdentityCertificates a, IdentityCertificates b) => !(a == b);

        public bool Equals(IdentityCertificates other) {
            // Each slot is compared with CertificateInfo's == operator, so that type decides what
            // counts as the same certificate.
            return Identity == other.Identity
                && IntermediateCertificate == other.IntermediateCertificate
                && RootCertificate == other.RootCertificate;
        }

        // The class
        // ---------
        
        public static IdentityCertificates CreateBlankSlate() {
            // Each argument is Item1 of its own CreateBlankSlateIfShape call for CertificateInfo.
            return new IdentityCertificates(AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1, AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1, AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1);
        }

        public IdentityCertificates(CertificateInfo identity, CertificateInfo intermediateCertificate, CertificateInfo rootCertificate) {
            Identity = identity;
            IntermediateCertificate = intermediateCertificate;
            RootCertificate = rootCertificate;
        }

        public CertificateInfo Identity { get; }
        public CertificateInfo IntermediateCertificate { get; }
        public CertificateInfo RootCertificate { get; }

    }

}
