using System;
using System.Runtime.InteropServices;

sealed class NativeCipherContext : IBlockTransform, IDisposable
{
    #region Buffer Encrypter

    protected NativeCrypto.SafeKeyHandle keyHandle;
    protected NativeCrypto.SafeCipherHandle cipherHandle;

    protected int blockSize;
    private int inputBlockSize;
    private int outputBlockSize;

    private byte[] inputBuffer;
    private byte[] outputBuffer;

    private bool buffersAllocated = false;

    /// <summary>
    /// Block sizes derive from the modulus bit length. For a 2048-bit key blockSize is 256;
    /// encryption reads 255-byte blocks and writes 256, decryption the reverse. Reading one byte
    /// less keeps every input value below the modulus.
    /// </summary>
    protected NativeCipherContext(bool encrypt, FlaggedPair key)
    {
        if (null == key) { throw new ArgumentNullException("RSAKey"); }

        int bitLength = key.GetFirst().GetBitLength();
        blockSize = BlockByteLength(bitLength);

        SetInputBlockSize(ComputeInputBlockSize(bitLength, encrypt));
        SetOutputBlockSize(ComputeOutputBlockSize(bitLength, encrypt));

        NativeCrypto.CheckStatus(NativeCrypto.OpenStorageProvider(out keyHandle, StringResolver.GetString(2036263013), 0u));

        String blobType;
        byte[] blob = CreateKeyBlob(key, out blobType);
        NativeCrypto.CheckStatus(NativeCrypto.ImportKey(keyHandle, IntPtr.Zero, blobType, IntPtr.Zero, out cipherHandle, blob, blob.Length, 64u));
    }

    /// <summary>
    /// After one failed creation, every later TryCreate in this process returns null without
    /// retrying.
    /// </summary>
    private static bool available = true;

    /// <summary>
    /// Returns null if P/Invoke failed.
    /// </summary>
    public static NativeCipherContext TryCreate(bool encrypt, FlaggedPair key)
    {
        if (false == available) { return null; }

        // When IsSessionZeroRestricted returns false, this call and all later calls return null.
        if (false == OsVersionChecks.IsSessionZeroRestricted())
        {
            available = false;
            return null;
        }

        NativeCipherContext context = null;

        try { context = new NativeCipherContext(encrypt, key); }
        catch
        {
            if (context != null) { context.Dispose(); }

            available = false;
            return null;
        }

        return context;
    }

    public int GetInputBlockSize()
    {
        return inputBlockSize;
    }

    private void SetInputBlockSize(int a)
    {
        inputBlockSize = a;
    }

    public int GetOutputBlockSize()
    {
        return outputBlockSize;
    }

    private void SetOutputBlockSize(int a)
    {
        outputBlockSize = a;
    }

    private static int ComputeInputBlockSize(int a, bool b)
    {
        if (false == b) { return (a + 7) / 8; }
        else { return (a - 1) / 8; }
    }

    private static int ComputeOutputBlockSize(int a, bool b)
    {
        if (false == b) { return (a - 1) / 8; }
        else { return (a + 7) / 8; }
    }

    private static int BlockByteLength(int a)
    {
        return (a + 7) / 8;
    }

    /// <summary>
    /// The buffers are allocated once per instance and reused by every TransformBlock call. One
    /// instance must therefore not transform on two threads at once.
    /// </summary>
    private void EnsureBuffers()
    {
        if (false == buffersAllocated)
        {
            inputBuffer = new byte[blockSize];
            outputBuffer = new byte[blockSize];

            buffersAllocated = true;
        }
    }

    public int TransformBlock(byte[] a, int b, int c, byte[] d, int e)
    {
        EnsureBuffers();

        byte[] input = inputBuffer;

        // The input is right-aligned and left-padded with zeros. With 256-byte blocks and c = 100,
        // bytes 0 to 155 are cleared and the data starts at 156. If c exceeds blockSize, padding
        // is negative and BlockCopy throws.
        int padding = input.Length - c;
        if (0 < padding)
        {
            Array.Clear(input, 0, padding);
        }

        Buffer.BlockCopy(a, b, input, padding, c);

        int outputLength;
        int offset;
        int written;

        NativeCrypto.CheckStatus(NativeCrypto.Encrypt(cipherHandle, input, input.Length, IntPtr.Zero,
          outputBuffer, blockSize, out written, 1));

        // Only the last outputLength bytes are returned. For example, written = 256 with a
        // 255-byte output block gives offset 1.
        outputLength = GetOutputBlockSize();
        offset       = written - outputLength;

        Buffer.BlockCopy(outputBuffer, offset, d, e, outputLength);

        return outputLength;
    }

    protected byte[] CreateKeyBlob(FlaggedPair key, out String blobType)
    {
        blobType = "RSA_PRIVATE_BLOB";
        return BuildKeyBlob(key);
    }

    protected static byte[] BuildKeyBlob(FlaggedPair key)
    {
        // Blob layout is header, then public exponent, then modulus. A 3-byte exponent and a
        // 256-byte modulus give headerSize + 259 bytes. Each WriteTo return value advances the
        // offset, so the write order must match the lengths set in the header.
        int headerSize = Marshal.SizeOf(typeof(NativeCrypto.KeyBlobHeader));

        byte[] blob = new byte[
             headerSize
             + key.GetSecond().GetByteLength()
             + key.GetFirst().GetByteLength()];

        NativeCrypto.KeyBlobHeader header;
        header = new NativeCrypto.KeyBlobHeader();

        header.Magic = 826364754u;
        header.BitLength = key.GetFirst().GetBitLength();
        header.PublicExponentLength = key.GetSecond().GetByteLength();
        header.ModulusLength = key.GetFirst().GetByteLength();

        WriteStructure(header, blob, 0);

        int offset = headerSize;

        offset += key.GetSecond().WriteTo(blob, offset);
        offset += key.GetFirst().WriteTo(blob, offset);

        return blob;
    }

    /// <summary>
    /// Copies the structure into <paramref name="buffer"/> at <paramref name="offset"/>.
    /// Throws ArgumentException if the structure does not fit.
    /// </summary>
    protected static void WriteStructure(
      NativeCrypto.KeyBlobHeader header, 
      byte[] buffer, 
      int offset)
    {
        int size = Marshal.SizeOf(header);

        // The size is checked before any unmanaged memory is allocated.
        if (offset + size > buffer.Length)
        {
            throw new ArgumentException("vbsNjjErel7W1OQ8WU3A DPAPIImports.Crypt32._ConvertBufferToNative arrBuffer is too small or iOffset is too large.");
        }

        // Thread.Abort is deferred until a finally block completes, so an abort cannot stop this
        // code between the allocation and the free.
        try { }
        finally
        {
            IntPtr pointer = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(header, pointer, false);

            Marshal.Copy(pointer, buffer, offset, size);

            Marshal.DestroyStructure(pointer, typeof(NativeCrypto.KeyBlobHeader));
            Marshal.FreeHGlobal(pointer);
        }
    }

    /// <summary>
    /// Handles are nulled after disposal, so calling Dispose again does nothing.
    /// </summary>
    public void Dispose()
    {
        if (null != keyHandle)
        {
            keyHandle.Dispose();
            keyHandle = null;
        }
        if (null != cipherHandle)
        {
            cipherHandle.Dispose();
            cipherHandle = null;
        }
    }

    #endregion
}
