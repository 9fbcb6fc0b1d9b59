namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class MD
    {
        /// <summary>
        /// The MD5 hash of the bytes as upper-case hexadecimal.
        /// </summary>
        public static string GetMD5Hash(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes.
        /// </summary>
        public static string GetMD5Hash(string text)
        {
            return GetMD5Hash(Encoding.UTF8.GetBytes(text));
        }
    }
}
