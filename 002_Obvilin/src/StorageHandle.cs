/*
 * Holds a growable byte sequence inside a SecureString, one character per byte. SetByte writes at
 * an index and pads any gap with zero bytes. TryReadByte copies the string to unmanaged memory,
 * reads a single character, and then zeroes and frees the copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal sealed class StorageHandle : IBitReader, IDisposable
{
	private SecureString _sec = new SecureString();

	public StorageHandle()
	{
	}
	public int GetCount()
	{
		return _sec.Length;
	}
	public IBitReader Clone() { return new StorageHandle(); }
	public void TryReadByte(int ix, out byte randomByte)
	{
		if (ix < 0 || ix >= GetCount())
		{
			throw new ArgumentOutOfRangeException();
		}

		IntPtr ptrToMemoryToZero = IntPtr.Zero;
		char c = '\0';
		try
		{
			ptrToMemoryToZero = Marshal.SecureStringToGlobalAllocUnicode(_sec);
			c = (char)(Marshal.ReadInt16(ptrToMemoryToZero, ix * 2));
			randomByte = GetBackByte(c, ix);
		}
		finally
		{
			SecureMemory.Zero(ref c);
			if (ptrToMemoryToZero != IntPtr.Zero) { Marshal.ZeroFreeGlobalAllocUnicode(ptrToMemoryToZero); }
		}
	}
	public void SetByte(int ix, ref byte byteAtEnd)
	{
		int length = _sec.Length;
		while (true)
		{
			if (length > ix)
			{
				_sec.SetAt(ix, ToKeyChar(byteAtEnd, ix));
				break;
			}
			if (length == ix)
			{
				_sec.AppendChar(ToKeyChar(byteAtEnd, length));
				break;
			}
			// For example, with length 2 and ix 4, zero bytes fill indexes 2 and 3, and the next
			// pass appends the byte at 4.
			_sec.AppendChar(ToKeyChar(0, length));
			length += 1;
		}
	}
	// zero must be convertible and it is because it is +1
	private static char ToKeyChar(byte b, int ix) { return (char)(b + 1); }
	private static byte GetBackByte(char c, int ix) { return (byte)(c - 1); }
	public void Reset() { _sec.Clear(); }

	// IDisposable

	public void Dispose()
	{
		_sec.Dispose();
		_sec = null;
	}
}
