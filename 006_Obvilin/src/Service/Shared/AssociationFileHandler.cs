/*
 * Writes and reads a small line-based UTF-8 text file that carries an association key and a Y/N
 * remember flag. TryGenerateFile emits a header line and two key=value lines. TryParseFile
 * reverses this, skipping comments, blank lines and unknown keys, and also returns a 128-bit
 * Murmur hash of the exact bytes it read. Both methods share the key names and the validation
 * rule, so a generated file parses back to the same data.
 */
using System;
using System.Reactive.Disposables;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Murmur;

namespace Obvilin.Service.Shared
{
    internal static class AssociationFileHandler
    {
        const string magicInit = "com.obvilin.association-file";
        const string associationKey = "association-key";
        const string remember = nameof(remember);
        /// <summary>
        /// Inputs longer than this many bytes are rejected before they are decoded or hashed.
        /// </summary>
        public const int MaxConsideredBytes = 4096;

        /// <summary>
        /// Accepts 4 to 50 characters made only of ASCII letters, digits and hyphens; for example
        /// "ab-12" passes, while "abc" and "ab_12" fail.
        /// </summary>
        private static bool IsValidAssociationKey(string key)
        {
            return Regex.IsMatch(key, @"^([a-zA-Z0-9-]{4,50})$");
        }
        /// <summary>
        /// Trims the value, then matches Y or N ignoring case, so " y " gives true; anything else,
        /// including "yes", gives null.
        /// </summary>
        private static bool? ParseBoolean(string value)
        {
            string parsed = value.Trim();
            if (parsed.Equals("Y", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (parsed.Equals("N", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the key is invalid. The closing comment line is a fresh GUID fragment,
        /// so repeated calls with equal data give different bytes and different hashes.
        /// </summary>
        public static byte[]? TryGenerateFile(Data data)
        {
            // See if the AssociationKey looks correct.
            if (!IsValidAssociationKey(data.AssociationKey))
            {
                return null;
            }

            // Generate the file.
            string fileStr =
                $"{magicInit}\n" +
                $"{associationKey}={data.AssociationKey}\n" +
                $"{remember}={(data.Remember ? "Y" : "N")}\n" +
                $"# {Guid.NewGuid().ToString().Split('-')[0]}";
            return Encodings.UTF8WithoutBOM.GetBytes(fileStr);
        }
        public static DataFromFile? TryParseFile(byte[] data)
        {
            // If the file is too big, return null.
            if (data.Length > MaxConsideredBytes)
            {
                return null;
            }

            string str = Encodings.UTF8WithoutBOM.GetString(data);

            using var md5 = MurmurHash.Create128();
            byte[] result = md5.ComputeHash(data);

            StringBuilder sb = new StringBuilder(result.Length * 2);
            foreach (byte b in result)
                sb.AppendFormat("{0:x2}", b);

            string murmurHash = sb.ToString();

            // Read each line.
            string[] rows = str.Split('\n');
            if (rows.Length < 2) { return null; }
            // Compared without trimming: with CRLF line endings the first row keeps its carriage
            // return, so the file is rejected.
            if (rows[0] != magicInit) { return null; }

            string? associationKeyParsed = null;
            bool? rememberParsed = null;

            for (int rowI = 1; rowI < rows.Length; rowI++)
            {
                string row = rows[rowI];
                if (row.StartsWith('#')) { continue; }
                if (string.IsNullOrWhiteSpace(row)) { continue; }
                string[] keyValue = row.Split('=', 2);
                if (keyValue.Length == 2)
                {
                    string key = keyValue[0].Trim();
                    string value = keyValue[1].Trim();
                    if (key == associationKey)
                    {
                        // A second association-key line rejects the file only once a valid value
                        // has been stored; an invalid value is dropped and leaves the slot open.
                        if (associationKeyParsed != null) { return null; }
                        if (IsValidAssociationKey(value)) { associationKeyParsed = value; }
                    }
                    else if (key == remember)
                    {
                        if (rememberParsed != null) { return null; }
                        bool? rememberParsedVal = ParseBoolean(value);
                        if (rememberParsedVal != null) { rememberParsed = rememberParsedVal; }
                    }
                }
            }
            // Both entries must have produced a valid value, or the result is null.
            if (associationKeyParsed != null && rememberParsed != null)
            {
                return new DataFromFile(
                    new Data(associationKeyParsed, rememberParsed.Value),
                    MurmurHash: murmurHash);
            }
            return null;
        }
        public record Data(string AssociationKey, bool Remember);
        public record DataFromFile(Data Data, string MurmurHash);
    }
}
