/*
 * Turns a value and a salt into an encoded byte array. EncodeObject serializes both with ToBytes
 * and hands them to EncodeBytes. EncodeBytes pads the data to a whole number of the transform's
 * input blocks, mixes it with the salt through BlockMixer, and then runs each input block through
 * the supplied IBlockTransform into the matching output block. Integers are serialized big-endian,
 * and arrays are serialized by concatenating the encodings of their elements.
 */
#region Using Directives

using System;

#endregion

internal static class BytesEncoder
{
  #region public static byte[] EncodeObject(object v, ulong salt, IBlockTransform lengthEntropyFunction)
  public static byte[] EncodeObject(object v, ulong salt, IBlockTransform lengthEntropyFunction)
  {
    var vbytes = BytesEncoder.ToBytes(v);
    var saltbytes = BytesEncoder.ToBytes(salt);

    return BytesEncoder.EncodeBytes(vbytes, saltbytes, lengthEntropyFunction);
  }
  #endregion

  #region public static byte[] EncodeBytes(byte[] v, byte[] salt, IBlockTransform lengthEntropyFunction)
  public static byte[] EncodeBytes(byte[] v, byte[] salt, IBlockTransform lengthEntropyFunction)
  {
    const int DataBlockSize = 4;
    var t = v.Length;
    // Empty input throws before the transform's block sizes are read.
    if (t == 0)
    {
      throw new ArgumentException();
    }

    var inputDataBlockSize = lengthEntropyFunction.GetInputBlockSize();
    var outputDataBlockSize = lengthEntropyFunction.GetOutputBlockSize();

    // Despite its name, blocksOfFour holds the data length modulo the input block size, and count
    // is the length divided by the block size, rounded up; for 20 bytes with 16-byte blocks these
    // are 4 and 2.
    var blocksOfFour = t % inputDataBlockSize;
    var count = (t + (inputDataBlockSize - 1)) / inputDataBlockSize;
    byte[] vv;

    if (blocksOfFour == 0)
    {
      // The data is already a whole number of blocks, so it is copied as is, which keeps the
      // mixing below from altering the caller's array.
      vv = new byte[t];
      Buffer.BlockCopy(v, 0, vv, 0, t);
    }
    else
    {
      // Padding comes from one block of bytes derived from the data and the salt. With a single
      // block, those bytes become the buffer; otherwise they fill the last block of a zeroed
      // buffer. The data is then copied over the front, so derived bytes survive only after the
      // data: 20 bytes with 16-byte blocks give a 32-byte buffer whose bytes 20 to 31 are derived.
      var iterCount = BytesEncoder.Iteration_Count(blocksOfFour);
      var generator = new KeyDerivation(v, salt, iterCount);
      var vvv = generator.GetBytes(inputDataBlockSize);

      if (count == 1)
      {
        vv = vvv;
      }
      else
      {
        vv = new byte[inputDataBlockSize * count];
        Buffer.BlockCopy(vvv, 0, vv, inputDataBlockSize * (count - 1), inputDataBlockSize);
      }

      Buffer.BlockCopy(v, 0, vv, 0, v.Length);
    }

    // Mixing covers the buffer length rounded down to a multiple of four; a 32-byte buffer is
    // mixed in full, while a 30-byte one leaves its last two bytes unmixed.
    BlockMixer.Mix(vv, 0, vv.Length / DataBlockSize * DataBlockSize, salt);

    // The input block at offset inputSize times i becomes the output block at offset outputSize
    // times i, so the result length is count times the output block size.
    var result = new byte[outputDataBlockSize * count];

    for (var i = 0; i < count; i++)
    {
      lengthEntropyFunction.TransformBlock(vv, inputDataBlockSize * i, inputDataBlockSize, result, outputDataBlockSize * i);
    }

    return result;
  }
  #endregion

  #region private static int Iteration_Count(int blocksOfFour)
  /// <summary>
  /// A remainder below 8 gets 200 derivation iterations and any other remainder gets 1.
  /// </summary>
  private static int Iteration_Count(int blocksOfFour)
  {
    if (blocksOfFour < 8)
    {
      return 200;
    }

    return 1;
  }
  #endregion

  #region public static byte[] ToBytes(object o)
  /// <summary>
  /// sbyte and byte give one byte, int and uint give four, long and ulong give eight. A byte[] is
  /// returned as the same instance, and other arrays are encoded element by element. Null or any
  /// other type throws InvalidOperationException.
  /// </summary>
  public static byte[] ToBytes(object o)
  {
    var sb = o is sbyte;
    if (sb)
    {
      return new[] { (byte) (sbyte) o };
    }

    var b = o is byte;
    if (b)
    {
      return new[] { (byte) o };
    }

    var i = o is int;
    if (i)
    {
      return BytesEncoder.GetIntObjectBytes((int) o);
    }

    var ui = o is uint;
    if (ui)
    {
      return BytesEncoder.GetUIntObjectBytes((uint) o);
    }

    var l = o is long;
    if (l)
    {
      return BytesEncoder.GetLongObjectBytes((long) o);
    }

    var ul = o is ulong;
    if (ul)
    {
      return BytesEncoder.GetUlongObjectBytes((ulong) o);
    }

    var a = o as byte[];
    if (a != null)
    {
      return a;
    }

    var s = o as Array;
    if (s != null)
    {
      using (var stmem = new System.IO.MemoryStream())
      {
        foreach (var obj in s)
        {
          var result = BytesEncoder.ToBytes(obj);

          stmem.Write(result, 0, result.Length);
        }

        return stmem.ToArray();
      }
    }

    throw new InvalidOperationException();
  }
  #endregion

  #region private static byte[] GetIntObjectBytes(int i)
  private static byte[] GetIntObjectBytes(int i)
  {
    // Most significant byte first: 0x01020304 gives 01 02 03 04, and -1 gives four 0xFF bytes.
    var ibytes = new[] { (byte) 0, (byte) 0, (byte) 0, (byte) i };
    ibytes[2] = (byte) (i >> 8);
    ibytes[1] = (byte) (i >> 16);
    ibytes[0] = (byte) (i >> 24);

    return ibytes;
  }
  #endregion

  #region private static byte[] GetUIntObjectBytes(uint i)
  private static byte[] GetUIntObjectBytes(uint i)
  {
    var ibytes = new[] { (byte) 0, (byte) 0, (byte) 0, (byte) i };
    ibytes[2] = (byte) (i >> 8);
    ibytes[1] = (byte) (i >> 16);
    ibytes[0] = (byte) (i >> 24);

    return ibytes;
  }
  #endregion

  #region private static byte[] GetLongObjectBytes(long l)
  private static byte[] GetLongObjectBytes(long l)
  {
    // Same big-endian order over eight bytes, byte 0 holding bits 56 to 63.
    var ibytes = new byte[8];
    ibytes[7] = (byte) l;
    ibytes[6] = (byte) (l >> 8);
    ibytes[5] = (byte) (l >> 16);
    ibytes[4] = (byte) (l >> 24);
    ibytes[3] = (byte) (l >> 32);
    ibytes[2] = (byte) (l >> 40);
    ibytes[1] = (byte) (l >> 48);
    ibytes[0] = (byte) (l >> 56);

    return ibytes;
  }
  #endregion

  #region private static byte[] GetUlongObjectBytes(ulong l)
  private static byte[] GetUlongObjectBytes(ulong l)
  {
    var ibytes = new byte[8];
    ibytes[7] = (byte) l;
    ibytes[6] = (byte) (l >> 8);
    ibytes[5] = (byte) (l >> 16);
    ibytes[4] = (byte) (l >> 24);
    ibytes[3] = (byte) (l >> 32);
    ibytes[2] = (byte) (l >> 40);
    ibytes[1] = (byte) (l >> 48);
    ibytes[0] = (byte) (l >> 56);

    return ibytes;
  }
  #endregion
}
