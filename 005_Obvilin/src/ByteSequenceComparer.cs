/*
 * Orders byte sequences lexicographically. Compare unwraps two ReadOnlyMemory values to spans and
 * hands them to CompareSpans, so memory and span callers get the same ordering; one shared
 * instance is exposed for reuse.
 */
using System;
using System.Buffers;
using System.Collections.Generic;

#nullable enable

internal sealed class ByteSequenceComparer : IComparer<ReadOnlyMemory<byte>>
{
    private static readonly ByteSequenceComparer instance = new ByteSequenceComparer();

    internal static ByteSequenceComparer Instance => instance;

    public ByteSequenceComparer() { }

    /// <inheritdoc />
    public int Compare(ReadOnlyMemory<byte> x, ReadOnlyMemory<byte> y)
    {
        return CompareSpans(x.Span, y.Span);
    }

    /// <summary>
    /// Only the sign of the result matters. The first differing byte decides, so {1,5} against
    /// {1,3} returns 2. If one sequence is a prefix of the other, the shorter sorts first, so {1}
    /// against {1,0} returns -1.
    /// </summary>
    internal static int CompareSpans(ReadOnlySpan<byte> x, ReadOnlySpan<byte> y)
    {
        int length = Math.Min(x.Length, y.Length);
        for (int i = 0; i < length; i++)
        {
            byte left = x[i];
            byte right = y[i];
            int diff = left - right;
            if (diff != 0)
            {
                return diff;
            }
        }
        int lengthDiff = x.Length - y.Length;
        if (lengthDiff != 0)
        {
            return lengthDiff;
        }
        return 0;
    }
}
