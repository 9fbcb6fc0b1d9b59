using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;

/// <summary>
///     Contains various extension methods.
/// </summary>
public static class CertificateExtensions
{
    /// <summary>
    /// Reads an ASN.1 length from the start of span. It returns the decoded length and the number
    /// of bytes the length took up. The short form is one byte below 0x80, for example 0x05 gives
    /// (5, 1). The long form gives the count of following bytes in the low seven bits, for example
    /// 0x81 0xC8 gives (200, 2).
    /// </summary>
    private static (int Length, int Bytes)? ReadLength(Span<byte> span, int nrOfBytes)
    {
        var length = 0;
        int b = ReadByte(span, ref length);
        if (b < 0)
        {
            return null;
        }

        // 0x80 marks the indefinite-length form, which this reader does not accept, so it returns
        // null.
        if (b == 0x80)
        {
            return null;
        }

        if (b > 0x7F)
        {
            var noBytes = b & 0x7F;
            // More than four length bytes cannot fit in an int, so the reader returns null.
            if (noBytes > 4)
            {
                return null;
            }

            b = 0;
            for (var i = 0; i < noBytes; i++)
            {
                int t = ReadByte(span, ref length);
                if (t < 0)
                {
                    throw new EndOfStreamException(StringTable.GetPropertyName(-1584554187));
                }

                // Big-endian accumulation: each new byte shifts the earlier ones up by eight bits.
                b = (b << 8) | t;
            }

            if (b < 0)
            {
                throw new IOException(StringTable.GetPropertyName(-1584554214));
            }

            // Only the long form is checked against nrOfBytes. A short-form length is at most 127.
            if (b >= nrOfBytes)
            {
                throw new IOException(StringTable.GetPropertyName(-1584554293));
            }
        }

        return (b, length);
    }

    /// <summary>
    ///     Parse's the specified extension's value as a sequence of bytes, converted to a string.
    /// </summary>
    /// <param name="extension">The extension to parse.</param>
    /// <returns>
    ///     The resulting string.
    /// </returns>
    public static string ReadExtensionText(this X509Extension extension)
    {
        // RawData is the encoded extension value, starting with its ASN.1 tag byte.
        var value = extension.RawData;
        // 0x0C is the ASN.1 UTF8String tag. Any other tag returns null.
        if (value[0] == 0xC)
        {
            var valueSpan = ((Span<byte>)value).Slice(1);
            // The span after the tag begins with the length, so the text starts at offset length
            // within it.
            var sizeValue = ReadLength(valueSpan, 65535);
            if (sizeValue.HasValue)
            {
                var (size, length) = sizeValue.Value;
                // Slice throws if the declared size runs past the end of the data.
                var v = valueSpan.Slice(length, size);
                return Encoding.UTF8.GetString(v);
            }
        }

        return null;
    }

    /// <summary>Reads the next byte and advances the position.</summary>
    /// <param name="span">The span.</param>
    /// <param name="length">The length.</param>
    /// <returns>The byte.</returns>
    internal static byte ReadByte(Span<byte> span, ref int length) => span[length++];
}
