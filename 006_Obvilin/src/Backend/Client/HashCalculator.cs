/*
 * Computes SHA-1, SHA-256, MD5 and CRC-32 of a byte array and returns them together as uppercase
 * hex strings. The array is wrapped in a MemoryStream that is read once per algorithm. Each hasher
 * writes its result through a closure into a local, and the locals are then packed into
 * CalculatedHashes.
 */
namespace Obvilin.Backend.Client
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    internal class CalculatedHashes
    {
        public CalculatedHashes(string sha1, string sha256, string md5, string crc32)
        {
            this.SHA1 = sha1;
            this.SHA256 = sha256;
            this.MD5 = md5;
            this.CRC32 = crc32;
        }

        public string SHA1 { get; }
        public string SHA256 { get; }
        public string MD5 { get; }
        public string CRC32 { get; }
    }

    internal static class HashCalculator
    {
        public static CalculatedHashes Calculate(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return Calculate(stream);
            }
        }

        private static CalculatedHashes Calculate(Stream stream)
        {
            string SHA1 = null;
            string SHA256 = null;
            string MD5 = null;
            string CRC32 = null;

            // Each pair couples a setter for one local with the algorithm type to create by
            // reflection, so adding a hash means one entry here plus a CalculatedHashes member.
            var hashers = new[] {
                (new Action<string>(hash => SHA1 = hash), typeof(System.Security.Cryptography.SHA1Managed)),
                (new Action<string>(hash => SHA256 = hash), typeof(System.Security.Cryptography.SHA256Managed)),
                (new Action<string>(hash => MD5 = hash), typeof(System.Security.Cryptography.MD5CryptoServiceProvider)),
                (new Action<string>(hash => CRC32 = hash), typeof(Force.Crc32.Crc32Algorithm))
            };

            foreach (var (setter, specific) in hashers)
            {
                using (var hasher = Activator.CreateInstance(specific) as HashAlgorithm)
                {
                    // Rewinds because the previous ComputeHash read the stream to its end.
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] result = hasher.ComputeHash(stream);
                    // Bytes 0x0A 0xFF become "0A-FF" and then "0AFF".
                    string hash = BitConverter.ToString(result).Replace("-", String.Empty);
                    setter(hash);
                }
            }

            return new CalculatedHashes(SHA1, SHA256, MD5, CRC32);
        }
    }
}
