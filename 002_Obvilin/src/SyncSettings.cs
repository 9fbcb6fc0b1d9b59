using System;
using System.Globalization;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

/// <summary>
/// A non-negative big integer (an RSA modulus or exponent, see FlaggedPair), handed on to
/// BouncyCastle's BigInteger. Bytes are big-endian and unsigned.
/// </summary>
internal sealed class SyncSettings
{
    private readonly BigInteger value;

    public SyncSettings(int sign, byte[] magnitude)
    {
        value = new BigInteger(sign, magnitude);
    }

    private SyncSettings(BigInteger value)
    {
        this.value = value;
    }

    public static SyncSettings ValueOf(ulong value)
    {
        return new SyncSettings(new BigInteger(value.ToString(CultureInfo.InvariantCulture)));
    }

    public int GetBitLength()
    {
        return value.BitLength;
    }

    public int GetByteLength()
    {
        return (value.BitLength + 7) / 8;
    }

    /// <summary>
    /// Writes GetByteLength() bytes at offset and returns that count.
    /// </summary>
    public int WriteTo(byte[] buffer, int offset)
    {
        byte[] bytes = value.ToByteArrayUnsigned();
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        return bytes.Length;
    }

    public SyncSettings ModPow(SyncSettings exponent, SyncSettings modulus)
    {
        return new SyncSettings(value.ModPow(exponent.value, modulus.value));
    }
}
