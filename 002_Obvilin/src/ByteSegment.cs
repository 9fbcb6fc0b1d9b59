/*
 * Pairs a byte array with a separate length count and returns both exactly as given to the
 * constructor.
 */
using System;

public struct ByteSegment
{
	private readonly byte[] data;
	private readonly Int32 length;

	public ByteSegment(byte[] hash, Int32 bits)
	{
		this.data = hash;
		this.length = bits;
	}

	public byte[] GetData()
	{
		return this.data;
	}

	public Int32 GetLength()
	{
		return this.length;
	}
}
