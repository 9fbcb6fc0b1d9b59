/*
 * Computes an MD5 digest as a HashAlgorithm. HashCore feeds bytes to Update, which buffers partial
 * 64-byte blocks and runs Transform on each full block. HashFinal pads the message, appends its
 * length in bits and encodes the four state words into a 16-byte digest. The Md5State instance
 * carries the running words, the 64-bit bit count and the partial block between calls. After
 * HashFinal the instance refuses more data until Initialize resets it.
 */
using System;
using System.Security.Cryptography;

internal sealed class Md5Hasher : HashAlgorithm
{
    /// <summary>
    /// Set once any data has been hashed since the last reset; the Hash getter reads it together
    /// with hasDigest.
    /// </summary>
    private bool hasData;
    /// <summary>
    /// Set by HashFinal; HashCore throws while it is true, so the instance must go through
    /// Initialize before reuse.
    /// </summary>
    private bool isFinalized;
    /// <summary>
    /// True while digest holds the result for the data fed so far; HashCore clears it as soon as
    /// new data arrives.
    /// </summary>
    private bool hasDigest;
    /// <summary>
    /// A byte 0x80 followed by 63 zero bytes, built by the static constructor; Finish takes between
    /// 1 and 64 bytes from its start.
    /// </summary>
    private static byte[] padding;

    private readonly Md5State state = new();

    /// <summary>
    /// Reused for every hash and returned directly by Hash, so a caller holding this array sees it
    /// overwritten by the next HashFinal.
    /// </summary>
    private readonly byte[] digest = new byte[16];

    private sealed class Md5State
    {
        /// <summary>
        /// The four 32-bit chaining values, seeded by InitState and added to after each Transform.
        /// </summary>
        public readonly uint[] words;

        /// <summary>
        /// Total message length in bits as a 64-bit number split into two words: [0] holds the low
        /// word and [1] the high word.
        /// </summary>
        public readonly uint[] bitCount;

        /// <summary>
        /// Holds the bytes of a block that is not yet full; how full it is comes from bitCount and
        /// is not stored separately.
        /// </summary>
        public readonly byte[] buffer;

        public Md5State()
        {
            words = new uint[4];
            bitCount = new uint[2];
            buffer = new byte[64];
        }

        /// <summary>
        /// Called at the end of Finish, so no message bytes or intermediate values stay in the
        /// state.
        /// </summary>
        public void Clear()
        {
            Array.Clear(words, 0, words.Length);
            Array.Clear(bitCount, 0, bitCount.Length);
            Array.Clear(buffer, 0, buffer.Length);
        }
    }

    static Md5Hasher()
    {
        padding = new byte[64];
        padding[0] = 0x80;
    }

    public Md5Hasher() => Reset();

    public override void Initialize() => Reset();

    /// <summary>
    /// The block buffer is not cleared here because a zero bit count makes Update overwrite it
    /// before any of it is read.
    /// </summary>
    private void Reset()
    {
        InitState(state);
        hasData = false;
        isFinalized = false;
    }

    protected override void HashCore(byte[] array,
        int ibStart, int cbSize)
    {
        if (array == null)
            throw new ArgumentNullException(StringTable.GetPropertyName(-1584629848));
        // After HashFinal, new data is rejected until Initialize clears isFinalized.
        if (isFinalized)
            throw new CryptographicException(StringTable.GetPropertyName(-1584629827));
        hasData = true;
        hasDigest = false;
        Update(state, array, (uint)ibStart, (uint)cbSize);
    }

    /// <summary>
    /// Marks the instance finished, lets Finish wipe the state, and then returns the digest through
    /// Hash.
    /// </summary>
    protected override byte[] HashFinal()
    {
        isFinalized = true;
        Finish(digest, state);
        hasDigest = true;
        return Hash;
    }

    public override byte[] Hash
    {
        get
        {
            // HashFinal sets hasDigest even when no data was hashed, so an empty input still
            // yields a digest here.
            if (!hasData && !hasDigest)
                throw new NullReferenceException();
            // This case means data was fed after the last HashFinal and has not yet been
            // finalized.
            if (!hasDigest)
                throw new CryptographicException(StringTable.GetPropertyName(-1584629908));
            return digest;
        }
    }

    /// <summary>
    /// 16 bytes times 8 gives 128 bits.
    /// </summary>
    public override int HashSize => digest.Length * 8;

    /// <summary>
    /// Bitwise choice: takes y where x is 1 and z where x is 0.
    /// </summary>
    private static uint F(uint x, uint y, uint z) =>
        x & y | ~x & z;

    /// <summary>
    /// Bitwise choice: takes x where z is 1 and y where z is 0.
    /// </summary>
    private static uint G(uint x, uint y, uint z) =>
        x & z | y & ~z;

    /// <summary>
    /// Bitwise parity of the three inputs.
    /// </summary>
    private static uint H(uint x, uint y, uint z) => x ^ y ^ z;

    /// <summary>
    /// Combines y with the OR of x and the complement of z by XOR.
    /// </summary>
    private static uint I(uint x, uint y, uint z) => y ^ (x | ~z);

    /// <summary>
    /// Subtraction binds tighter than shift, so the right shift is by 32 - bits; the shift counts
    /// used here run from 4 to 23.
    /// </summary>
    private static uint RotateLeft(uint value, int bits) => value << bits | value >> 32 - bits;

    /// <summary>
    /// One step: a becomes b + RotateLeft(a + F(b,c,d) + x + constant, shift), and every addition
    /// wraps modulo 2^32; GG, HH and II below differ only in the mixing function.
    /// </summary>
    private static void FF(ref uint a,
        uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        a += F(b, c, d) + x + constant;
        a = RotateLeft(a, shift);
        a += b;
    }

    private static void GG(ref uint a,
        uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        a += G(b, c, d) + x + constant;
        a = RotateLeft(a, shift);
        a += b;
    }

    private static void HH(ref uint a,
        uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        a += H(b, c, d) + x + constant;
        a = RotateLeft(a, shift);
        a += b;
    }

    private static void II(ref uint a,
        uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        a += I(b, c, d) + x + constant;
        a = RotateLeft(a, shift);
        a += b;
    }

    /// <summary>
    /// Seeds the four chaining words with fixed starting values and zeroes the bit count, which
    /// empties the block buffer for Update.
    /// </summary>
    private static void InitState(Md5State context)
    {
        context.bitCount[0] = context.bitCount[1] = 0;
        context.words[0] = 0x67452301;
        context.words[1] = 0xefcdab89;
        context.words[2] = 0x98badcfe;
        context.words[3] = 0x10325476;
    }

    private static void Update(Md5State context,
        byte[] input, uint offset, uint length)
    {
        // Bytes already buffered = (bit count / 8) mod 64; for example, after 80 bytes the count
        // is 640 bits, 640 >> 3 = 80 and 80 & 63 = 16.
        uint index = context.bitCount[0] >> 3 & 63;

        // Adds the new bits to the low word and carries 1 into the high word if the sum wrapped;
        // length << 3 loses the top three bits of length, which are added back through length >>
        // 29.
        if ((context.bitCount[0] += length << 3) < length << 3) context.bitCount[1]++;
        context.bitCount[1] += length >> 29;
        // Number of bytes needed to complete the buffered block.
        uint partLength = 64 - index;
        uint processed = 0;
        // Example with 10 bytes buffered and 100 new ones: partLength is 54, so 54 bytes complete
        // the buffer and one block is transformed; 54 + 63 < 100 is false, so the loop is skipped
        // and the last 46 bytes go to buffer index 0.
        if (length >= partLength)
        {
            Buffer.BlockCopy(input, (int)offset, context.buffer, (int)index, (int)partLength);
            Transform(context.words, context.buffer, 0);
            processed = partLength;
            // Further full blocks are transformed straight from input without copying; processed +
            // 63 < length means at least 64 bytes remain.
            while (processed + 63 < length)
            {
                Transform(context.words, input, offset + processed);
                processed += 64;
            }
            index = 0;
        }
        // Stores the leftover tail of fewer than 64 bytes; when no block was completed, this
        // appends the whole input after the bytes already buffered.
        Buffer.BlockCopy(input, (int)(offset + processed), context.buffer, (int)index, (int)(length - processed));
    }

    private static void Finish(byte[] output, Md5State context)
    {
        byte[] bits = new byte[8];
        // The length is encoded before padding because the padding Updates below change bitCount.
        Encode(bits, context.bitCount, 8);
        uint index = context.bitCount[0] >> 3 & 63;
        // Pads until the buffered count reaches 56 mod 64, leaving room for the 8 length bytes:
        // index 46 pads 10 bytes, and index 60 pads 60 because 60 + 60 = 120 = 64 + 56.
        uint padLength = index < 56 ? 56 - index : 120 - index;
        Update(context, padding, 0, padLength);
        // The 8 length bytes fill the final block, so Update transforms it and leaves the buffer
        // empty.
        Update(context, bits, 0, 8);
        // Writes the four words little-endian into the 16-byte output before Clear wipes the
        // running state.
        Encode(output, context.words, 16);
        context.Clear();
    }

    /// <summary>
    /// Compresses one 64-byte block starting at offset in four rounds of 16 steps, each round with
    /// its own mixing function, shift set and order of message words, and then adds the results
    /// into the chaining words.
    /// </summary>
    private static void Transform(uint[] words, byte[] block, uint offset)
    {
        uint a = words[0];
        uint b = words[1];
        uint c = words[2];
        uint d = words[3];
        uint[] x = new uint[16];
        // Reads the block as 16 little-endian 32-bit words.
        Decode(x, block, offset, 64);
        // The register roles rotate each step (a, d, c, b), so each register is updated four times
        // per round.
        FF(ref a, b, c, d, x[0], 7, 0xd76aa478);
        FF(ref d, a, b, c, x[1], 12, 0xe8c7b756);
        FF(ref c, d, a, b, x[2], 17, 0x242070db);
        FF(ref b, c, d, a, x[3], 22, 0xc1bdceee);
        FF(ref a, b, c, d, x[4], 7, 0xf57c0faf);
        FF(ref d, a, b, c, x[5], 12, 0x4787c62a);
        FF(ref c, d, a, b, x[6], 17, 0xa8304613);
        FF(ref b, c, d, a, x[7], 22, 0xfd469501);
        FF(ref a, b, c, d, x[8], 7, 0x698098d8);
        FF(ref d, a, b, c, x[9], 12, 0x8b44f7af);
        FF(ref c, d, a, b, x[10], 17, 0xffff5bb1);
        FF(ref b, c, d, a, x[11], 22, 0x895cd7be);
        FF(ref a, b, c, d, x[12], 7, 0x6b901122);
        FF(ref d, a, b, c, x[13], 12, 0xfd987193);
        FF(ref c, d, a, b, x[14], 17, 0xa679438e);
        FF(ref b, c, d, a, x[15], 22, 0x49b40821);
        // Round two reads message words in steps of 5 starting at 1: 1, 6, 11, 0, 5 and so on,
        // modulo 16.
        GG(ref a, b, c, d, x[1], 5, 0xf61e2562);
        GG(ref d, a, b, c, x[6], 9, 0xc040b340);
        GG(ref c, d, a, b, x[11], 14, 0x265e5a51);
        GG(ref b, c, d, a, x[0], 20, 0xe9b6c7aa);
        GG(ref a, b, c, d, x[5], 5, 0xd62f105d);
        GG(ref d, a, b, c, x[10], 9, 0x02441453);
        GG(ref c, d, a, b, x[15], 14, 0xd8a1e681);
        GG(ref b, c, d, a, x[4], 20, 0xe7d3fbc8);
        GG(ref a, b, c, d, x[9], 5, 0x21e1cde6);
        GG(ref d, a, b, c, x[14], 9, 0xc33707d6);
        GG(ref c, d, a, b, x[3], 14, 0xf4d50d87);
        GG(ref b, c, d, a, x[8], 20, 0x455a14ed);
        GG(ref a, b, c, d, x[13], 5, 0xa9e3e905);
        GG(ref d, a, b, c, x[2], 9, 0xfcefa3f8);
        GG(ref c, d, a, b, x[7], 14, 0x676f02d9);
        GG(ref b, c, d, a, x[12], 20, 0x8d2a4c8a);
        // Round three reads message words in steps of 3 starting at 5: 5, 8, 11, 14, 1 and so on.
        HH(ref a, b, c, d, x[5], 4, 0xfffa3942);
        HH(ref d, a, b, c, x[8], 11, 0x8771f681);
        HH(ref c, d, a, b, x[11], 16, 0x6d9d6122);
        HH(ref b, c, d, a, x[14], 23, 0xfde5380c);
        HH(ref a, b, c, d, x[1], 4, 0xa4beea44);
        HH(ref d, a, b, c, x[4], 11, 0x4bdecfa9);
        HH(ref c, d, a, b, x[7], 16, 0xf6bb4b60);
        HH(ref b, c, d, a, x[10], 23, 0xbebfbc70);
        HH(ref a, b, c, d, x[13], 4, 0x289b7ec6);
        HH(ref d, a, b, c, x[0], 11, 0xeaa127fa);
        HH(ref c, d, a, b, x[3], 16, 0xd4ef3085);
        HH(ref b, c, d, a, x[6], 23, 0x04881d05);
        HH(ref a, b, c, d, x[9], 4, 0xd9d4d039);
        HH(ref d, a, b, c, x[12], 11, 0xe6db99e5);
        HH(ref c, d, a, b, x[15], 16, 0x1fa27cf8);
        HH(ref b, c, d, a, x[2], 23, 0xc4ac5665);
        // Round four reads message words in steps of 7 starting at 0: 0, 7, 14, 5, 12 and so on.
        II(ref a, b, c, d, x[0], 6, 0xf4292244);
        II(ref d, a, b, c, x[7], 10, 0x432aff97);
        II(ref c, d, a, b, x[14], 15, 0xab9423a7);
        II(ref b, c, d, a, x[5], 21, 0xfc93a039);
        II(ref a, b, c, d, x[12], 6, 0x655b59c3);
        II(ref d, a, b, c, x[3], 10, 0x8f0ccc92);
        II(ref c, d, a, b, x[10], 15, 0xffeff47d);
        II(ref b, c, d, a, x[1], 21, 0x85845dd1);
        II(ref a, b, c, d, x[8], 6, 0x6fa87e4f);
        II(ref d, a, b, c, x[15], 10, 0xfe2ce6e0);
        II(ref c, d, a, b, x[6], 15, 0xa3014314);
        II(ref b, c, d, a, x[13], 21, 0x4e0811a1);
        II(ref a, b, c, d, x[4], 6, 0xf7537e82);
        II(ref d, a, b, c, x[11], 10, 0xbd3af235);
        II(ref c, d, a, b, x[2], 15, 0x2ad7d2bb);
        II(ref b, c, d, a, x[9], 21, 0xeb86d391);
        // Adding the block's result to the previous words makes each block depend on every block
        // before it.
        words[0] += a;
        words[1] += b;
        words[2] += c;
        words[3] += d;
        // Wipes the decoded message words before the array is dropped.
        Array.Clear(x, 0, x.Length);
    }

    /// <summary>
    /// Writes each uint as four little-endian bytes; length is the output byte count, which is 8 or
    /// 16 at the two call sites and so always a multiple of 4.
    /// </summary>
    private static void Encode(byte[] output, uint[] input, uint length)
    {
        uint wordIndex = 0;
        for (uint byteIndex = 0; byteIndex < length; byteIndex += 4)
        {
            output[byteIndex] = (byte)(input[wordIndex] & 0xff);
            output[byteIndex + 1] = (byte)(input[wordIndex] >> 8 & 0xff);
            output[byteIndex + 2] = (byte)(input[wordIndex] >> 16 & 0xff);
            output[byteIndex + 3] = (byte)(input[wordIndex] >> 24 & 0xff);
            wordIndex++;
        }
    }

    /// <summary>
    /// Inverse of Encode: starting at offset, byte offset + 4k becomes the low byte of word k, and
    /// length bytes are read in all.
    /// </summary>
    private static void Decode(uint[] output, byte[] input, uint offset, uint length)
    {
        uint wordIndex = 0;
        for (uint byteIndex = 0; byteIndex < length; byteIndex += 4)
        {
            output[wordIndex] = input[offset + byteIndex] | (uint)input[offset + byteIndex + 1] << 8 |
                (uint)input[offset + byteIndex + 2] << 16 | (uint)input[offset + byteIndex + 3] << 24;
            wordIndex++;
        }
    }
}
