/*
 * Single-byte text encoding limited to a set of ASCII codes held in a lookup table. Each allowed
 * character maps to the byte of the same value, and each allowed byte maps back to that character.
 * A constructor fills the table once. The encode and decode paths only read it: they check each
 * unit and either copy it or hand it to the fallback.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// Single-byte encoding that accepts only a chosen set of ASCII characters.
/// </summary>
internal abstract class AsciiRangeEncoding : TranscodingEncoding
{
    /// <summary>
    /// Indexed by character or byte value, where true marks a value that may pass. Any value at or
    /// past the table's length is rejected.
    /// </summary>
    private readonly bool[] allowed;

    /// <summary>
    /// Marks every value from first to last, both inclusive, so last must stay below 128 for the
    /// index to fit.
    /// </summary>
    protected AsciiRangeEncoding(byte first, byte last)
    {
        bool[] table = new bool[128];
        for (byte value = first; value <= last; value++)
        {
            table[value] = true;
        }

        allowed = table;
    }

    protected AsciiRangeEncoding(IEnumerable<char> characters)
    {
        bool[] table = new bool[127];
        foreach (char ch in characters)
        {
            // A character the table cannot index is refused up front instead of being skipped.
            if (ch >= table.Length)
            {
                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584546784));
            }

            table[ch] = true;
        }

        allowed = table;
    }

    /// <summary>
    /// Each character takes exactly one byte, so counts carry over unchanged in both directions.
    /// </summary>
    public override int GetMaxByteCount(int charCount)
    {
        return charCount;
    }

    public override int GetMaxCharCount(int byteCount)
    {
        return byteCount;
    }

    /// <summary>
    /// When write is false the loop only validates and counts, and bytes is left untouched.
    /// </summary>
    protected override int EncodeCore(ReadOnlySpan<char> chars, Span<byte> bytes, bool write)
    {
        if (chars.IsEmpty)
        {
            return 0;
        }

        for (int index = 0; index < chars.Length; index++)
        {
            char ch = chars[index];
            if (ch >= allowed.Length || !allowed[ch])
            {
                // The encoder fallback receives the rejected character and its index. If the
                // fallback returns, a CryptographicException still ends the call, so no partial
                // output is reported.
                EncoderFallback.CreateFallbackBuffer().Fallback(ch, index);
                throw new CryptographicException();
            }

            if (write)
            {
                bytes[index] = (byte)ch;
            }
        }

        return chars.Length;
    }

    protected override int DecodeCore(ReadOnlySpan<byte> bytes, Span<char> chars, bool write)
    {
        if (bytes.IsEmpty)
        {
            return 0;
        }

        for (int index = 0; index < bytes.Length; index++)
        {
            byte value = bytes[index];
            if (value >= allowed.Length || !allowed[value])
            {
                DecoderFallback.CreateFallbackBuffer().Fallback(new[] { value }, index);
                throw new CryptographicException();
            }

            if (write)
            {
                chars[index] = (char)value;
            }
        }

        return bytes.Length;
    }
}
