using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

/// <summary>
/// Reads text values the directory puts into certificate extensions.
/// </summary>
internal static class JsonHelper
{
    /// <summary>
    /// The extension value is a DER UTF8String (tag 0x0C, then its length); a missing extension or
    /// any other encoding gives null.
    /// </summary>
    internal static string? Utf8ValueString(X509Extension? extension)
    {
        if (extension is null)
            return null;
        byte[] value = extension.RawData;
        if (value.Length < 2 || value[0] != 0x0C)
            return null;

        int length = value[1];
        int offset = 2;
        if (length > 0x80)
        {
            // Long form: the low bits give how many length bytes follow.
            int count = length & 0x7F;
            if (count > 2 || value.Length < 2 + count)
                return null;
            length = 0;
            for (int i = 0; i < count; i++)
                length = (length << 8) | value[2 + i];
            offset = 2 + count;
        }
        if (offset + length > value.Length)
            return null;
        return Encoding.UTF8.GetString(value, offset, length);
    }
}
