/*
 * Holds one set of SMTP connection values, with the password kept as salt and encrypted bytes, all
 * fixed at construction. Unlike the keyed records it has no shape key. Equality is by value
 * through the typed Equals, which compares the strings and nullables directly and the two byte
 * arrays through BytesEqual by content. CreateBlankSlate builds an instance with every value null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.BlipData.Common
{
    public class SMTPSettings : BlipDataShapeInstance, IEquatable<SMTPSettings>
    {
        public SMTPSettings(string host, long? port, string tLSMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom, Guid? changeID)
        {
            Host = host;
            Port = port;
            TLSMode = tLSMode;
            Username = username;
            PasswordSalt = passwordSalt;
            PasswordEncrypted = passwordEncrypted;
            SendFrom = sendFrom;
            ChangeID = changeID;
        }

        public string Host { get; }
        public long? Port { get; }
        public string TLSMode { get; }
        public string Username { get; }
        public byte[] PasswordSalt { get; }
        public byte[] PasswordEncrypted { get; }
        public string SendFrom { get; }
        public Guid? ChangeID { get; }

        /// <summary>
        /// Fixed identifier string for this shape; EnumerateSubItems below yields eight more in a
        /// set order.
        /// </summary>
        internal static string ShapeName => "A9ADDAE0-9267-499E-8EC0-9B0AC1789823";

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "62C92A8F-31E9-454C-B1AD-C1DB937A2205";
            yield return "06990EA6-9547-4026-9FE5-4BC16AA8761A";
            yield return "342B3DE1-0E62-4B59-8FAD-3E869EABF405";
            yield return "7EC49183-62CA-4BF3-999F-43F6AC348F42";
            yield return "3B3FE772-46C9-48AB-95AE-D9923F933FA1";
            yield return "C5FBF460-0B83-4FDF-A377-F2EB1AA52257";
            yield return "20FAB390-E24D-4B4E-940A-A9D11A283141";
            yield return "A22D860D-B3E4-4E46-8D50-3B0B6E9B900D";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SMTPSettings _obj))
                return false;

            return Equals(_obj);
        }

        /// <summary>
        /// Two nulls are equal, one null is unequal, and only two non-null settings reach Equals.
        /// </summary>
        public static bool operator ==(SMTPSettings a, SMTPSettings b)
        {
            if ((a is object) && (b is object))
                return a.Equals(b);
            else if ((a is null) && (b is null))
                return true;
            else
                return false;
        }

        public static bool operator !=(SMTPSettings a, SMTPSettings b)
            => !(a == b);

        public bool Equals(SMTPSettings other)
        {
            if (Host != other.Host) return false;
            if (Port != other.Port) return false;
            if (TLSMode != other.TLSMode) return false;
            if (Username != other.Username) return false;
            // Salt and encrypted password are compared by content, not reference, so settings
            // rebuilt from the same stored bytes compare equal.
            if (!BytesEqual(PasswordSalt, other.PasswordSalt)) return false;
            if (!BytesEqual(PasswordEncrypted, other.PasswordEncrypted)) return false;
            if (SendFrom != other.SendFrom) return false;
            if (ChangeID != other.ChangeID) return false;
            return true;
        }

        /// <summary>
        /// Both null gives true and exactly one null gives false; otherwise the arrays must match
        /// element by element, so {1, 2} against {1, 2, 3} is false.
        /// </summary>
        private static bool BytesEqual(byte[] a, byte[] b)
        {
            if (a is null || b is null) return a is null && b is null;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Every value is null, so any two blank slates are equal under Equals.
        /// </summary>
        public static SMTPSettings CreateBlankSlate()
        {
            return new SMTPSettings(null, null, null, null, null, null, null, null);
        }
    }
}
