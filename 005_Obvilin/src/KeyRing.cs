using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Sets of public keys a signature may be checked against.
/// </summary>
internal static class KeyRing
{
    /// <summary>
    /// The public keys that may sign for one node, first key first.
    /// </summary>
    public sealed class PublicKeyContext
    {
        private readonly IReadOnlyList<RSA> keys;

        public PublicKeyContext(IReadOnlyList<RSA> keys)
        {
            this.keys = keys;
        }

        public IEnumerable<RSA> GetKeys() => keys;

        /// <summary>
        /// The key with the given encoded public key, or null.
        /// </summary>
        public RSA FindKey(byte[] publicKeyBytes) => keys.FirstOrDefault(key => KeyEncoding.ToBytes(key).SequenceEqual(publicKeyBytes));
    }
}

/// <summary>
/// Public keys as bytes and back: the DER-encoded SubjectPublicKeyInfo.
/// </summary>
internal static class KeyEncoding
{
    public static byte[] ToBytes(RSA key) => Crypto.ToBytes(key);
}

internal static class RsaKeys
{
    public static RSA FromBytes(byte[] publicKeyBytes)
    {
        var key = RSA.Create();
        key.ImportSubjectPublicKeyInfo(publicKeyBytes, out _);
        return key;
    }
}

/// <summary>
/// A device a backend account holds keys for.
/// </summary>
public interface IDeviceModel
{
}
