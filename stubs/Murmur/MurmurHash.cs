// Stand-in for the murmurhash package (not served on NuGet): MurmurHash.Create32 and Create128 as HashAlgorithms
// over MurmurHash3 (x86 32-bit and x64 128-bit), computed by the served HashDepot package. Written from the project's callers.
using System.IO;
using System.Security.Cryptography;

namespace Murmur
{
    public static class MurmurHash
    {
        public static HashAlgorithm Create32(uint seed = 0, bool managed = true) => new Murmur3(seed, false);

        public static HashAlgorithm Create128(uint seed = 0, bool managed = true) => new Murmur3(seed, true);

        sealed class Murmur3 : HashAlgorithm
        {
            readonly uint _seed;
            readonly bool _wide;
            readonly MemoryStream _data = new MemoryStream();

            public Murmur3(uint seed, bool wide)
            {
                _seed = seed;
                _wide = wide;
                HashSizeValue = wide ? 128 : 32;
            }

            public override void Initialize() => _data.SetLength(0);

            protected override void HashCore(byte[] array, int ibStart, int cbSize) => _data.Write(array, ibStart, cbSize);

            protected override byte[] HashFinal()
            {
                var bytes = _data.ToArray();
                return _wide ? HashDepot.MurmurHash3.Hash128(bytes, _seed) : System.BitConverter.GetBytes(HashDepot.MurmurHash3.Hash32(bytes, _seed));
            }
        }
    }
}
