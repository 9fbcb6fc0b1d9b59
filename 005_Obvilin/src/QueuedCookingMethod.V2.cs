/*
 * Concatenates two or three byte arrays into a new array in argument order, for example [1,2] and
 * [3] give [1,2,3].
 */
using System;

public static class ByteArrayExtensions
{
	public static byte[] Concat(this byte[] first, byte[] second)
	{
		var n = first.Length + second.Length;
		// When every input is empty, the shared Array.Empty instance is returned instead of a new
		// array.
		if (n == 0)
			return Array.Empty<byte>();

		var result = new byte[n];
		first.CopyTo(result, 0);
		second.CopyTo(result, first.Length);
		return result;
	}

	public static byte[] Concat(this byte[] first, byte[] second, byte[] third)
	{
		var n = first.Length + second.Length + third.Length;
		if (n == 0)
			return Array.Empty<byte>();

		var result = new byte[n];

		int i = 0;
		first.CopyTo(result, i);
		i += first.Length;
		second.CopyTo(result, i);
		i += second.Length;
		third.CopyTo(result, i);
		return result;
	}
}
