/*
 * Supplies an IBitReader. It prefers a StorageHandle that passes a write, read and reset
 * self-test, and falls back to a new ByteBuffer when construction throws or the test fails.
 */
using System;
using System.Threading;

internal static class StorageFactory
{
    public static IBitReader CreateStorageHandle()
    {
        return TryCreateHandle() ?? new ByteBuffer();
    }

    static IBitReader TryCreateHandle()
    {
        try
        {
            StorageHandle handle = new StorageHandle();
            if (!PassesSelfTest(handle))
            {
                // Disposed here because a handle that fails the test is never returned to the
                // caller.
                handle.Dispose();
                return null;
            }
            return handle;
        }
        catch (Exception ex) when (!IsThreadTermination(ex))
        {
            // Any other exception leads to the fallback. Thread abort and interrupt are not caught
            // and propagate to the caller.
            return null;
        }
    }

    static bool IsThreadTermination(Exception ex)
    {
        return ex is ThreadAbortException || ex is ThreadInterruptedException;
    }

    static bool PassesSelfTest(IBitReader storage)
    {
        // The bytes 0, 130 and 255 are written to indices 0 to 2. The count must then be exactly
        // 3, each byte must read back unchanged, and Reset must bring the count back to 0.
        byte[] pattern = new byte[] { 0, 130, 255 };
        for (int i = 0; i < pattern.Length; i++)
        {
            byte value = pattern[i];
            storage.SetByte(i, ref value);
        }

        if (storage.GetCount() != pattern.Length)
            return false;

        for (int i = 0; i < pattern.Length; i++)
        {
            byte value;
            storage.TryReadByte(i, out value);
            if (value != pattern[i])
                return false;
        }

        storage.Reset();
        return storage.GetCount() == 0;
    }
}
