/*
 * Produces PBKDF2 key bytes as a stream. Rfc2898DeriveBytes is tried first, and Pbkdf2Bytes takes
 * over when building or reading from it throws. The switch is a static flag, so after one failure
 * every instance in the process uses the fallback. _position counts the bytes handed out so far,
 * and Reset is not supported.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

internal sealed class KeyDerivation : DeriveBytes
{
	private static bool _useFallback;
	private DeriveBytes _inner;
	private readonly byte[] _password;
	private readonly byte[] _salt;
	private readonly int _iterations;
	private int _position;

	public KeyDerivation(byte[] password, byte[] salt, int iterations)
	{
		_password = password;
		_salt = salt;
		_iterations = iterations;
		if (!Volatile.Read(ref _useFallback))
		{
			try
			{
				_inner = new Rfc2898DeriveBytes(password, salt, iterations);
			}
			catch
			{
				Volatile.Write(ref _useFallback, true);
			}
		}
		if (_inner == null) _inner = new Pbkdf2Bytes(password, salt, iterations);
	}

	public override byte[] GetBytes(int cb)
	{
		byte[] bytes = null;
		if (!Volatile.Read(ref _useFallback))
		{
			try
			{
				bytes = _inner.GetBytes(cb);
			}
			catch
			{
				Volatile.Write(ref _useFallback, true);
			}
		}
		if (bytes == null)
		{
			// The fallback's output starts from the first derived bytes on every call, so the bytes
			// already handed out are skipped and each call continues the stream.
			if (!(_inner is Pbkdf2Bytes)) _inner = new Pbkdf2Bytes(_password, _salt, _iterations);
			bytes = new byte[cb];
			// For example, with 32 bytes already read and cb 16, 48 bytes are derived and the last
			// 16 are returned.
			Buffer.BlockCopy(_inner.GetBytes(_position + cb), _position, bytes, 0, cb);
		}
		// Advanced on both paths, so a later switch to the fallback still knows where the stream
		// stands.
		_position += cb;
		return bytes;
	}

	public override void Reset()
	{
		throw new NotSupportedException();
	}
}
