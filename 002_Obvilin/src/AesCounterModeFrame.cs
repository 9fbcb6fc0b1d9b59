using System;
using System.Security.Cryptography;

/// <summary>
/// Base of FrameReader: AES in counter mode under a key and a nonce. Every call of Transform starts at
/// counter 0, so the same bytes always transform the same way (which is why FrameReader can
/// decrypt the length prefix on its own and then the whole frame from its start again).
/// </summary>
internal abstract class AesCounterModeFrame
{
    private readonly byte[] key;
    private readonly long nonce;

    protected AesCounterModeFrame(byte[] key, long nonce)
    {
        if (key == null)
            throw new ArgumentNullException("key");
        this.key = key;
        this.nonce = nonce;
    }

    /// <summary>
    /// Reads a little-endian 32-bit integer at offset.
    /// </summary>
    internal static int ReadInt32LittleEndian(byte[] buffer, int offset)
    {
        return buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
    }

    /// <summary>
    /// The length of a frame on the wire: the 4-byte length prefix and the payload.
    /// </summary>
    internal static int FrameLength(int payloadLength)
    {
        return payloadLength + 4;
    }

    /// <summary>
    /// Encrypts or decrypts data (the same operation in counter mode); the counter block is the
    /// nonce followed by the block number.
    /// </summary>
    internal byte[] Transform(byte[] data, bool encrypt)
    {
        byte[] result = new byte[data.Length];
        using (Aes aes = Aes.Create())
        {
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            using (ICryptoTransform transform = aes.CreateEncryptor(key, null))
            {
                byte[] counter = new byte[16];
                byte[] stream = new byte[16];
                Buffer.BlockCopy(BitConverter.GetBytes(nonce), 0, counter, 0, 8);
                for (int offset = 0; offset < data.Length; offset += 16)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes((long)(offset / 16)), 0, counter, 8, 8);
                    transform.TransformBlock(counter, 0, 16, stream, 0);
                    for (int i = offset; i < data.Length && i < offset + 16; i++)
                        result[i] = (byte)(data[i] ^ stream[i - offset]);
                }
            }
        }
        return result;
    }
}
