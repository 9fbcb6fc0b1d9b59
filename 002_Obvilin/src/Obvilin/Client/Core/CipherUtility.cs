using System;
using System.Security.Cryptography;
using System.Text;

namespace Obvilin.Client
{
    /// <summary>
    /// Secrets kept on this machine (the SMTP password in the settings, the licence id in the
    /// uninstall-info file next to the program) are protected with the machine's data-protection
    /// key, so any process on this machine can read them back and no other machine can. The SMTP
    /// password's salt is the extra entropy. Results are Base64 text.
    /// </summary>
    internal static class CipherUtility
    {
        public static string EncryptSMTPPassword(string password, string salt)
        {
            return Protect(password, salt);
        }

        public static string DecryptSMTPPassword(string encryptedPassword, string salt)
        {
            if (string.IsNullOrEmpty(encryptedPassword))
                return null;
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword), Entropy(salt), DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(plain);
        }

        public static string EncryptCID(string cid)
        {
            return Protect(cid, null);
        }

        private static string Protect(string text, string salt)
        {
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), Entropy(salt), DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(protectedBytes);
        }

        private static byte[] Entropy(string salt)
        {
            return salt == null ? null : Encoding.UTF8.GetBytes(salt);
        }
    }
}
