using System.Security.Cryptography;

/// <summary>
/// Key encodings.
/// </summary>
internal static class Crypto
{
    /// <summary>
    /// The public key as its DER-encoded SubjectPublicKeyInfo.
    /// </summary>
    public static byte[] ToBytes(RSA key) => key.ExportSubjectPublicKeyInfo();
}
