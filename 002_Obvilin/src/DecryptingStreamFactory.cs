/*
 * Wraps a stream so that reads pass through a TransformReadStream and then a ChunkedReadStream.
 * The transform's key is built from blob joined to the Base64-decoded client string, together with
 * the constant 65537.
 */
using System;
using System.IO;

static class DecryptingStreamFactory
{
    static readonly SyncSettings publicExponent = SyncSettings.ValueOf(65537ul);
    /// <summary>
    /// One decoder instance is shared by every stream this factory creates.
    /// </summary>
    static readonly ChunkDecoder sharedDecoder = new ChunkDecoder();

    public static Stream CreateDecryptingStream(Stream stream, byte[] blob, string clientBase64)
    {
        var clientRaw = Convert.FromBase64String(clientBase64);
        // blob comes first and the client bytes follow, so swapping the order gives a different
        // key.
        var okayData = new byte[blob.Length + clientRaw.Length];
        Buffer.BlockCopy(blob, 0, okayData, 0, blob.Length);
        Buffer.BlockCopy(clientRaw, 0, okayData, blob.Length, clientRaw.Length);

        var modulus = new SyncSettings(1, okayData);
        var key = new FlaggedPair(false, modulus, publicExponent);
        var transform = new PaddedBlockTransform(new ByteSource(false, key, false));

        var thresholds = new ScanThresholds();
        // The ceiling is tied to the transform's output block size.
        thresholds.SetCeiling(transform.GetOutputBlockSize());

        return new ChunkedReadStream(new TransformReadStream(stream, transform), thresholds, sharedDecoder, false);
    }
}
