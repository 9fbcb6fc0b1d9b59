/*
 * Rents byte arrays from the shared ArrayPool and wipes them on return, either just the used
 * prefix or the whole array.
 */
using System;
using System.Buffers;

using System.Security.Cryptography;

internal static class BufferPool
{
    /// <summary>
    /// The pool may hand back an array longer than minimumLength, so callers keep track of their
    /// own length.
    /// </summary>
    internal static byte[] Rent(int minimumLength) => ArrayPool<byte>.Shared.Rent(minimumLength);

    internal static void Return(ArraySegment<byte> segment) => Return(segment.Array, segment.Count);

    /// <summary>
    /// A negative usedLength asks the pool to clear the whole array, zero skips wiping, and a
    /// positive value zeroes only the bytes from index 0 up to usedLength.
    /// </summary>
    internal static void Return(byte[] buffer, int usedLength)
    {
        bool clearAll = usedLength < 0;
        if (!clearAll && usedLength != 0)
            CryptographicOperations.ZeroMemory(buffer.AsSpan(0, usedLength));
        ArrayPool<byte>.Shared.Return(buffer, clearAll);
    }
}
