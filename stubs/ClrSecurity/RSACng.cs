// Stand-in for CLR Security (not served on NuGet): RSACng over a CngKey and the X509Certificate2 extensions the
// project calls, handing the work on to the framework's System.Security.Cryptography.RSACng. Written from the callers.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Cryptography
{
    public sealed class RSACng : RSA
    {
        readonly System.Security.Cryptography.RSACng _rsa;

        public RSACng(CngKey key)
        {
            _rsa = new System.Security.Cryptography.RSACng(key);
            KeySizeValue = _rsa.KeySize;
        }

        public override RSAParameters ExportParameters(bool includePrivateParameters) => _rsa.ExportParameters(includePrivateParameters);
        public override void ImportParameters(RSAParameters parameters) => _rsa.ImportParameters(parameters);
        public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding) => _rsa.SignHash(hash, hashAlgorithm, padding);
        public override bool VerifyHash(byte[] hash, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding) => _rsa.VerifyHash(hash, signature, hashAlgorithm, padding);
        public override byte[] Encrypt(byte[] data, RSAEncryptionPadding padding) => _rsa.Encrypt(data, padding);
        public override byte[] Decrypt(byte[] data, RSAEncryptionPadding padding) => _rsa.Decrypt(data, padding);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _rsa.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace Security.Cryptography.X509Certificates
{
    public static class X509Certificate2ExtensionMethods
    {
        public static bool HasCngKey(this X509Certificate2 certificate) => certificate.HasPrivateKey && certificate.GetRSAPrivateKey() is System.Security.Cryptography.RSACng;

        public static CngKey GetCngPrivateKey(this X509Certificate2 certificate) => ((System.Security.Cryptography.RSACng)certificate.GetRSAPrivateKey()).Key;
    }
}
