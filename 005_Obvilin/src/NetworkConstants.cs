/*
 * Holds network values built once when the type initializes: two IP addresses parsed from
 * string-table entries, and two UTF-8 byte arrays without a byte-order mark. The getters hand out
 * the same array instances on every call, so every caller shares them.
 */
using System.Linq;
using System.Net;
using System.Text;

#nullable enable

public static class NetworkConstants
{
    private static readonly IPAddress primaryAddress = IPAddress.Parse(StringTable.GetPropertyName(-1584607244));

    private static readonly IPAddress secondaryAddress = IPAddress.Parse(StringTable.GetPropertyName(-1584607318));

    private static readonly byte[] headerBytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(StringTable.GetPropertyName(-1584607311));

    /// <summary>
    /// Begins with the header bytes. It relies on headerBytes being set first, which holds because
    /// static field initializers run in declaration order.
    /// </summary>
    private static readonly byte[] combinedBytes = Enumerable.ToArray<byte>(Enumerable.Concat<byte>(GetHeaderBytes(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(StringTable.GetPropertyName(-1584607355))));

    public static IPAddress GetPrimaryAddress()
    {
        return primaryAddress;
    }

    public static IPAddress GetSecondaryAddress()
    {
        return secondaryAddress;
    }

    public static byte[] GetHeaderBytes()
    {
        return headerBytes;
    }

    public static byte[] GetCombinedBytes()
    {
        return combinedBytes;
    }
}
