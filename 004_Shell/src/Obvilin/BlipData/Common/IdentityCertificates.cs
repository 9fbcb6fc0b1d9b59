/*
 * Holds a device's identity, intermediate and root CertificateInfo values as an immutable shape
 * instance, with value equality over the three certificates and a factory for an empty instance.
 * Each certificate is compared with ==, so equality follows whatever CertificateInfo defines for
 * that operator.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Obvilin.BlipData.Common;

/// <summary>
///   Identity, intermediate, and root certificate information of a device.
/// </summary>
public class IdentityCertificates : BlipDataShapeInstance, IEquatable<IdentityCertificates>
{
    public IdentityCertificates(CertificateInfo identity, CertificateInfo intermediateCertificate,
        CertificateInfo rootCertificate)
    {
        Identity = identity;
        IntermediateCertificate = intermediateCertificate;
        RootCertificate = rootCertificate;
    }

    public CertificateInfo Identity { get; }
    public CertificateInfo IntermediateCertificate { get; }
    public CertificateInfo RootCertificate { get; }
    internal static string ShapeName => "IdentityCertificates";

    internal static IEnumerable<string> EnumerateSubItems()
    {
        yield return nameof(CertificateInfo);
        yield return nameof(CertificateExtensionsX);
        yield return nameof(X509Extension);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not IdentityCertificates shape)
        {
            return false;
        }

        return Equals(shape);
    }

    /// <summary>
    /// Two nulls are equal and a null against a non-null is unequal, so Equals(other) is only
    /// reached with a non-null argument.
    /// </summary>
    public static bool operator ==(IdentityCertificates? a, IdentityCertificates? b)
    {
        if (a is not null && b is not null)
        {
            return a.Equals(b);
        }

        return a is null && b is null;
    }

    public static bool operator !=(IdentityCertificates? a, IdentityCertificates? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Expects a non-null other; the == operator and Equals(object) only call it with one.
    /// </summary>
    public bool Equals(IdentityCertificates other)
        => Identity == other.Identity &&
           IntermediateCertificate == other.IntermediateCertificate &&
           RootCertificate == other.RootCertificate;

    /// <summary>
    /// Calls CreateBlankSlateIfShape once per slot and keeps only Item1 of each returned tuple.
    /// </summary>
    public static IdentityCertificates CreateBlankSlate()
    {
        return new IdentityCertificates(AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1,
            AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1,
            AllShapes.CreateBlankSlateIfShape<CertificateInfo>().Item1);
    }
}
