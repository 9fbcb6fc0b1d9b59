/*
 * Encrypts and decrypts an SMTP password with AES, deriving the key and IV through PBKDF2 from a
 * fixed password constant and a salt. The salt is a fixed prefix plus the lowercase hex of eight
 * random bytes. Only those raw bytes are returned, so callers must store them beside the
 * ciphertext and pass both back to TryDecryptPassword, which rebuilds the identical salt string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obvilin.Service.Shared
{
    public static class SMTPSettingsPasswordEncryption
    {
        const string _baseSalt = "BASE_SALT_PLACEHOLDER";
        const string _derivePassword = "DERIVE_PASSWORD_PLACEHOLDER";
        const int deriveBytesIterations = 100;

        /// <summary>
        /// Writes two lowercase hex digits per byte, so eight bytes become sixteen characters;
        /// encryption and decryption both rely on this exact form.
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        private static byte[]? StringToByteArray(string hex)
        {
            if (String.IsNullOrEmpty(hex))
            {
                return null;
            }

            try
            {
                int NumberChars = hex.Length;
                byte[] bytes = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                return bytes;
            }
            catch
            {
            }
            return null;
        }
        internal static void SelfTest()
        {
            // Round-trips a fixed string so that any failure in key derivation or cipher setup
            // surfaces as an exception; the decrypted text is discarded.
            EncryptedResults? enc = TryEncryptPassword("glass är gott");
            TryDecryptPassword(enc!.Value.PasswordEncrypted, enc!.Value.PasswordSalt);
        }

        public record struct EncryptedResults(byte[] PasswordEncrypted, byte[] PasswordSalt);

        public static EncryptedResults? TryEncryptPassword(string password)
        {
            byte[] randomBytes = new byte[8];
            RandomNumberGenerator.Fill(randomBytes);
            string randomString = ByteArrayToString(randomBytes);

            string saltForEncryption = _baseSalt + randomString;
            byte[] saltBytes = Encodings.UTF8WithoutBOM.GetBytes(saltForEncryption);
            var encryptedResults = new EncryptedResults(
                PasswordEncrypted: Encrypt<AesCryptoServiceProvider>(password, _derivePassword, saltBytes),
                PasswordSalt: randomBytes);
            return encryptedResults;
        }
        public static string? TryDecryptPassword(byte[] encryptedPassword, byte[] passwordSalt)
        {
            string randomString = ByteArrayToString(passwordSalt);
            string saltForEncryption = _baseSalt + randomString;
            byte[] saltBytes = Encodings.UTF8WithoutBOM.GetBytes(saltForEncryption);
            return Decrypt<AesCryptoServiceProvider>(encryptedPassword, _derivePassword, saltBytes);
        }

        static byte[] Encrypt<T>(string value, string password, byte[] saltBytes) where T : SymmetricAlgorithm, new()
        {
            // Uses 100 iterations; changing this count or the constants above leaves previously
            // stored passwords undecryptable.
            var deriveBytes = new Rfc2898DeriveBytes(password, saltBytes, deriveBytesIterations);
            var cryptoProvider = Activator.CreateInstance<T>();

            // The key and IV are read one after the other from a single derivation stream: with
            // AES's default 256-bit key and 128-bit block, that is 32 bytes and then 16 bytes.
            // Decrypt must request them in the same order and sizes, or it derives different
            // values.
            byte[] keyBytes = deriveBytes.GetBytes(cryptoProvider.KeySize >> 3);
            byte[] ivBytes = deriveBytes.GetBytes(cryptoProvider.BlockSize >> 3);

            var transform = cryptoProvider.CreateEncryptor(keyBytes, ivBytes);

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                {
                    // Disposing the writer closes the crypto stream, which flushes the final
                    // padded block into the memory stream. ToArray runs only after that, and a
                    // closed MemoryStream still returns its bytes.
                    using (var writer = new StreamWriter(cryptoStream, Encodings.UTF8WithoutBOM))
                    {
                        writer.Write(value);
                    }
                    return memoryStream.ToArray();
                }
            }
        }
        static string Decrypt<T>(byte[] ciphertext, string password, byte[] saltBytes) where T : SymmetricAlgorithm, new()
        {
            var deriveBytes = new Rfc2898DeriveBytes(password, saltBytes, deriveBytesIterations);
            var cryptoProvider = Activator.CreateInstance<T>();

            byte[] keyBytes = deriveBytes.GetBytes(cryptoProvider.KeySize >> 3);
            byte[] ivBytes = deriveBytes.GetBytes(cryptoProvider.BlockSize >> 3);

            var transform = cryptoProvider.CreateDecryptor(keyBytes, ivBytes);

            using (var memoryStream = new MemoryStream(ciphertext))
            {
                using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                {
                    using (var textStream = new StreamReader(cryptoStream, Encodings.UTF8WithoutBOM))
                    {
                        // A wrong salt or damaged ciphertext does not produce null: it typically
                        // throws a CryptographicException on padding or yields garbled text.
                        return textStream.ReadToEnd();
                    }
                }
            }
        }
    }
}
