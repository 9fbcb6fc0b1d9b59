using System;

/// <summary>
/// Raw RSA on whole blocks with one key (FlaggedPair: modulus first, exponent second): each input
/// block, read as a big-endian number, is raised to the exponent modulo the modulus. Block sizes
/// are NativeCipherContext's: encrypting reads one byte less than the modulus and writes its full
/// length, decrypting the reverse. When asked to, it hands the blocks to NativeCipherContext if
/// one can be created, and computes them itself otherwise.
/// </summary>
internal sealed class ByteSource : IBlockTransform, IDisposable
{
    private readonly bool encrypting;

    private readonly FlaggedPair key;

    private readonly int inputBlockSize;

    private readonly int outputBlockSize;

    private NativeCipherContext native;

    public ByteSource(bool encrypting, FlaggedPair key, bool tryNative)
    {
        if (key == null) throw new ArgumentNullException("key");
        this.encrypting = encrypting;
        this.key = key;
        int bitLength = key.GetFirst().GetBitLength();
        inputBlockSize = encrypting ? (bitLength - 1) / 8 : (bitLength + 7) / 8;
        outputBlockSize = encrypting ? (bitLength + 7) / 8 : (bitLength - 1) / 8;
        if (tryNative) native = NativeCipherContext.TryCreate(encrypting, key);
    }

    public bool IsEncrypting()
    {
        return encrypting;
    }

    public int GetInputBlockSize()
    {
        return inputBlockSize;
    }

    public int GetOutputBlockSize()
    {
        return outputBlockSize;
    }

    /// <summary>
    /// Writes one output block, zero-filled on the left; as NativeCipherContext, a result longer
    /// than the output block keeps its last bytes.
    /// </summary>
    public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
    {
        if (native != null) return native.TransformBlock(input, inputOffset, inputCount, output, outputOffset);

        byte[] block = new byte[inputCount];
        Buffer.BlockCopy(input, inputOffset, block, 0, inputCount);
        SyncSettings result = new SyncSettings(1, block).ModPow(key.GetSecond(), key.GetFirst());

        byte[] bytes = new byte[result.GetByteLength()];
        result.WriteTo(bytes, 0);
        int length = Math.Min(bytes.Length, outputBlockSize);
        Array.Clear(output, outputOffset, outputBlockSize - length);
        Buffer.BlockCopy(bytes, bytes.Length - length, output, outputOffset + outputBlockSize - length, length);
        return outputBlockSize;
    }

    public void Dispose()
    {
        if (native != null)
        {
            native.Dispose();
            native = null;
        }
    }
}
