/*
 * Produces random 64-bit identifiers whose low 16 bits are zero, and helpers that read, clear or
 * fill those low 16 bits with a tag. NextAlignedId draws a value through NextLongInRange and masks
 * it; AddShiftedTag then adds a 16-bit sequence into the emptied bits, and GetLow16Bits and
 * ClearLow16Bits split such a value back apart.
 */
using System;

internal sealed class RandomTagGenerator
{
    private Random random = new Random();

    public RandomTagGenerator()
    {
    }

    public static long NextLongInRange(Random random,
           long minimumValue, long maximumValue)
    {
        // The result lies in [minimumValue, maximumValue), so an empty or inverted range is
        // rejected.
        if (maximumValue <= minimumValue)
            throw new ArgumentOutOfRangeException(
                     StringTable.GetPropertyName(-1584545190),
                     StringTable.GetPropertyName(-1584545233));
        ulong range = (ulong)(maximumValue - minimumValue);

        ulong randomUint;
        // Draws above the largest multiple of range are redrawn, so the modulo below has no bias.
        do
        {
            byte[]  buf=new byte[8];
            random.NextBytes(buf);
            randomUint = (ulong)BitConverter.ToInt64(buf,0);
        } while (randomUint > ulong.MaxValue - ((ulong.MaxValue % range) + 1) % range);
        return (long)(randomUint % range) + minimumValue;
    }
    public long NextAlignedId()
    {
        // The mask clears the sign bit and the low 16 bits, so the result is a non-negative
        // multiple of 65536 and at least 65536.
        long randomNumber =
            NextLongInRange(random, 65536, 9223372036854710272);

        // setting the last 16 bits to zeros
        randomNumber &= 9223372036854710272;
        return randomNumber;
    }
    public static int GetLow16Bits(long x)
    {
        return (int)(x & 0xFFFF);
    }
    public static long ClearLow16Bits(long x)
    {
        long mask = 9223372036854710272;
        return x & mask;
    }
    /// <summary>
    /// Places the sequence in the low 16 bits. For example, sequence 1 adds
    /// 1.
    /// </summary>
    public static long AddShiftedTag(long x, short sequence)
    {
        // Sequence -1 adds 65535: with x = 131072 this gives 196607, which GetLow16Bits maps to
        // 65535 and ClearLow16Bits maps back to 131072.
        return (x + ((long)sequence & 0xFFFF));
    }
}
