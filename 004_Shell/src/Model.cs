using System;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// Message sent when a node is selected
/// </summary>
public sealed record NodeSelectedMessage(Guid NodeID);

/// <summary>
/// CRC32 algorithm
/// </summary>
public sealed class CustomHashAlgorithm : HashAlgorithm
{
    /// <summary>
    /// Table values
    /// </summary>
    private static uint[] table;

    /// <summary>
    /// Seed
    /// </summary>
    private readonly uint seed;

    /// <summary>
    /// Hash table
    /// </summary>
    private readonly uint[] hashtable;

    /// <summary>
    /// Hash
    /// </summary>
    private uint hash;

    /// <inheritdoc />
    public CustomHashAlgorithm() : this(0xedb88320, 0xffffffff)
    {
    }

    /// <summary>
    /// Creates an instance
    /// </summary>
    /// <param name="polynomial">Polynomial</param>
    /// <param name="seed">Seed</param>
    public CustomHashAlgorithm(uint polynomial, uint seed)
    {
        this.hashtable = InitializeTable(polynomial);

        // Setting hash as well lets a new instance compute without calling Initialize first.
        this.seed = hash = seed;
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        // Resets the running value so the instance can be reused for another input.
        this.hash = this.seed;
    }

    /// <inheritdoc />
    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        this.hash = CalculateHash(this.hashtable, this.hash, array, ibStart, cbSize);
    }

    /// <inheritdoc />
    protected override byte[] HashFinal()
    {
        // The final complement undoes the all-ones seed. For the ASCII text "123456789" the
        // default settings give 0xCBF43926, emitted as CB F4 39 26.
        var actual = UInt32ToBigEndianBytes(~this.hash);

        HashValue = actual;

        return actual;
    }

    /// <inheritdoc />
    public override int HashSize => 32;

    /// <summary>
    /// Computes CRC32
    /// </summary>
    /// <param name="buffer">Buffer</param>
    public static uint ComputeChecksum(byte[] buffer)
    {
        return ComputeChecksum(uint.MaxValue, buffer);
    }

    /// <summary>
    /// Computes CRC32
    /// </summary>
    /// <param name="seed">Seed</param>
    /// <param name="buffer">Buffer</param>
    public static uint ComputeChecksum(uint seed, byte[] buffer)
    {
        return ComputeChecksum(0xedb88320, seed, buffer);
    }

    /// <summary>
    /// Computes CRC32
    /// </summary>
    /// <param name="polynomial">Polynomial</param>
    /// <param name="seed">Seed</param>
    /// <param name="buffer">Buffer</param>
    public static uint ComputeChecksum(uint polynomial, uint seed, byte[] buffer)
    {
        // A null buffer throws here when Length is read.
        return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Initializes table
    /// </summary>
    /// <param name="polynomial">Polynomial</param>
    private static uint[] InitializeTable(uint polynomial)
    {
        // Only the default polynomial's table is cached; any other polynomial is rebuilt on every
        // call.
        if (polynomial == 0xedb88320 && table != null)
        {
            return table;
        }

        var tables = new uint[0x100];

        for (var n = 0; n < 0x100; n++)
        {
            var temp = (uint)n;

            // One shift per bit, least significant bit first, as the reflected CRC-32 form
            // requires.
            for (var i = 0; i < 8; i++)
            {
                if ((temp & 1) == 1)
                {
                    temp = (temp >> 1) ^ polynomial;
                }
                else
                {
                    temp >>= 1;
                }
            }

            tables[n] = temp;
        }

        if (polynomial == 0xedb88320)
        {
            table = tables;
        }

        return tables;
    }

    /// <summary>
    /// Calculate hash
    /// </summary>
    /// <param name="table">Table</param>
    /// <param name="seed">Seed</param>
    /// <param name="buffer">Buffer</param>
    /// <param name="start">Start index</param>
    /// <param name="size">size</param>
    private static uint CalculateHash(uint[] table, uint seed, IList<byte> buffer, int start, int size)
    {
        var hash = seed;

        // An empty range returns the seed unchanged, so an empty buffer with the default seed
        // checksums to 0.
        for (var i = start; i < start + size; i++)
        {
            // & binds tighter than ^, so the index is the byte XOR the low byte of hash and always
            // stays within 0..255.
            hash = (hash >> 8) ^ table[buffer[i] ^ (int)hash & 0xff];
        }

        return hash;
    }

    /// <summary>
    /// Converts UInt32 to big endian bytes
    /// </summary>
    /// <param name="value">Value</param>
    private static byte[] UInt32ToBigEndianBytes(uint value)
    {
        var result = System.BitConverter.GetBytes(value);

        // Reversing on little-endian machines makes the output most-significant byte first on
        // every platform.
        if (System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(result);
        }

        return result;
    }
}

/// <summary>
/// Collection of brush palettes
/// </summary>
public sealed record ItemCollection2
{
    /// <summary>
    /// Items
    /// </summary>
    private IReadOnlyList<BrushPalette> items;

    /// <summary>
    /// Creates an instance
    /// </summary>
    /// <param name="items">Items</param>
    public ItemCollection2(IReadOnlyList<BrushPalette> items)
    {
        // Record equality compares this field, so SetItems changes how the instance compares.
        this.items = items;
    }

    /// <summary>
    /// Gets items
    /// </summary>
    public IReadOnlyList<BrushPalette> GetItems() => items;

    /// <summary>
    /// Sets items
    /// </summary>
    /// <param name="items">Items</param>
    public void SetItems(IReadOnlyList<BrushPalette> items) => this.items = items;

    /// <summary>
    /// Reads items
    /// </summary>
    /// <param name="items">Items</param>
    public void ReadItems(out IReadOnlyList<BrushPalette> items) => items = GetItems();
}
