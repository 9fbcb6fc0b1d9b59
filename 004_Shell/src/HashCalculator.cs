/*
 * Hashes a byte array with SHA-1, SHA-256, MD5 and CustomHashAlgorithm, and returns each digest as
 * lowercase hexadecimal in a HashResult. Every algorithm reads the same memory stream in turn.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class HashCalculator
{
    public static HashResult ComputeHashes(byte[] data)
    {
        using var stream = new MemoryStream(data);
        return ComputeHashes(stream);
    }

    private static HashResult ComputeHashes(Stream stream)
    {
        string? sha1Hex = null, sha256Hex = null, md5Hex = null, customHex = null;

        var algorithms = new (Action<string>, Type)[]
        {
            (c => sha1Hex = c, typeof(SHA1Managed)),
            (c => sha256Hex = c, typeof(SHA256Managed)),
            (c => md5Hex = c, typeof(MD5CryptoServiceProvider)),
            (c => customHex = c, typeof(CustomHashAlgorithm))
        };
        foreach (var (setHex, algorithmType) in algorithms)
        {
            // The algorithm is created from its type and disposed at the end of each iteration.
            using var algorithm = Activator.CreateInstance(algorithmType) as HashAlgorithm;
            // ComputeHash reads the stream to its end, so the stream must be rewound before each
            // algorithm runs.
            stream.Seek(0, SeekOrigin.Begin);
            var hash = algorithm!.ComputeHash(stream);
            var builder = new StringBuilder(2 * hash.Length);
            foreach (var value in hash)
            {
                // Two lowercase hex digits per byte, so 0x0A becomes "0a" and a 20-byte SHA-1
                // digest becomes 40 characters.
                builder.AppendFormat("{0:x2}", value);
            }

            setHex(builder.ToString());
        }

        return new HashResult(sha1Hex, sha256Hex, md5Hex, customHex);
    }
}
