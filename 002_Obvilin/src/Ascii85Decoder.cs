/*
 * Decodes Ascii85 text into bytes. Each group of five characters from '!' to 'u' is read as a
 * base-85 number, and WriteValue appends its four big-endian bytes to a memory stream. A short
 * final group is padded and then truncated.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

#nullable enable

static class Ascii85Decoder
{
    /// <summary>
    /// Place weights for the five digits of a group, most significant first, indexed by bulk.
    /// </summary>
    private static readonly uint[] bulkTable = { 85u * 85 * 85 * 85, 85u * 85 * 85, 85u * 85, 85u, 1u };

    public static byte[] Decode(string s)
    {
        if (s == null)
            throw new Exception();
        var outstream = new MemoryStream((s.Length * 4) / 5);
        var bulk = 0;
        uint value = 0;
        try {

        foreach (var c in s)
        {
            // 'z' stands for four zero bytes only at a group boundary, where value is still zero.
            // Inside a group it falls through and is rejected, since 'z' is above 'u'.
            if (c == 'z' && bulk == 0)
            {
                WriteValue(outstream, value, 0);
                continue;
            }
            if (c < '!' || c > 'u')
                throw new Exception();
            // checked makes a group worth more than uint.MaxValue throw OverflowException.
            value = checked(value + bulkTable[bulk] * (uint)(c - 33));
            bulk = (bulk + 1) % 5;
            if (bulk == 0)
            {
                WriteValue(outstream, value, 0);
                value = 0;
            }
        }
        if (bulk == 1)
            throw new Exception();
        else if (bulk > 1)
        {
            // Missing digits are padded with 84, the value of 'u'. With bulk 2, three pads are
            // added and only the top byte is written.
            for (var i = bulk; i < 5; ++i)
                value = checked(value + 84u * bulkTable[i]);
            WriteValue(outstream, value, 5 - bulk);
        }
        return outstream.ToArray();

        } finally {
            outstream.Dispose();
        }
    }

    private static void WriteValue(Stream stream, uint value, int bytesOmitted)
    {
        stream.WriteByte((byte)(value >> 24));
        if (bytesOmitted == 3) return;
        stream.WriteByte((byte)(value >> 16));
        if (bytesOmitted == 2) return;
        stream.WriteByte((byte)(value >> 8));
        if (bytesOmitted == 1) return;
        stream.WriteByte((byte)value);
    }
}
