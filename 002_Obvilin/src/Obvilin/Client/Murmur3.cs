namespace Obvilin.Client
{
    /// <summary>
    /// MurmurHash3, x86 32-bit variant.
    /// </summary>
    internal static class Murmur3
    {
        public static uint MurmurHash3_x86_32(byte[] data, uint length, uint seed)
        {
            const uint c1 = 0xcc9e2d51;
            const uint c2 = 0x1b873593;
            uint h1 = seed;
            int blocks = (int)(length / 4);

            for (int i = 0; i < blocks; i++)
            {
                uint k1 = (uint)(data[i * 4] | data[i * 4 + 1] << 8 | data[i * 4 + 2] << 16 | data[i * 4 + 3] << 24);
                k1 *= c1;
                k1 = (k1 << 15) | (k1 >> 17);
                k1 *= c2;
                h1 ^= k1;
                h1 = (h1 << 13) | (h1 >> 19);
                h1 = h1 * 5 + 0xe6546b64;
            }

            uint tail = 0;
            int tailStart = blocks * 4;
            switch (length & 3)
            {
                case 3: tail ^= (uint)data[tailStart + 2] << 16; goto case 2;
                case 2: tail ^= (uint)data[tailStart + 1] << 8; goto case 1;
                case 1:
                    tail ^= data[tailStart];
                    tail *= c1;
                    tail = (tail << 15) | (tail >> 17);
                    tail *= c2;
                    h1 ^= tail;
                    break;
            }

            h1 ^= length;
            h1 ^= h1 >> 16;
            h1 *= 0x85ebca6b;
            h1 ^= h1 >> 13;
            h1 *= 0xc2b2ae35;
            h1 ^= h1 >> 16;
            return h1;
        }
    }
}
