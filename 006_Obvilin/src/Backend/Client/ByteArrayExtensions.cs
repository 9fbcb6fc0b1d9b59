using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Helpers that join byte arrays in the order given. Any null argument throws.
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static byte[] ConcatenateBytes(
            this byte[] first,
            byte[] second)
        {
            var merged = first.Length + second.Length;
            // Returns the shared empty array when both inputs are empty, so callers must not write
            // to or lock on the result.
            if (merged == 0)
            {
                return Array.Empty<byte>();
            }

            byte[] bytes = new byte[merged];

            first.CopyTo(
                bytes,
                0);

            // The second array is written immediately after the first. For lengths 3 and 2, it
            // occupies indices 3 and 4.
            second.CopyTo(
                bytes,
                first.Length);

            return bytes;
        }

        public static byte[] ConcatenateBytes(
            this byte[] first,
            byte[] second,
            byte[] third)
        {
            // The lengths are summed as int. Inputs whose total exceeds int.MaxValue would
            // overflow.
            var merged = first.Length + second.Length + third.Length;
            if (merged == 0)
            {
                return Array.Empty<byte>();
            }

            byte[] bytes = new byte[merged];
            // Tracks the write position. With lengths 12, 4 and 16, the three parts start at 0, 12
            // and 16.
            var copiedOffset = 0;

            first.CopyTo(
                bytes,
                copiedOffset);
            copiedOffset += first.Length;

            second.CopyTo(
                bytes,
                copiedOffset);
            copiedOffset += second.Length;

            third.CopyTo(
                bytes,
                copiedOffset);

            return bytes;
        }
    }
}
