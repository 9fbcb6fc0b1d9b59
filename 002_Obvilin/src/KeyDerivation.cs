using System;
using System.Security.Cryptography;
using System.Threading;

/// <summary>
/// Uses Rfc2898DeriveBytes and falls back to Pbkdf2Bytes once construction or GetBytes throws. The
/// static flag makes the switch process-wide and permanent.
/// </summary>
internal sealed class KeyDerivation : DeriveBytes
{
	private static bool _useFallback;
	private DeriveBytes _inner;
	private readonly byte[] _password;
	private readonly byte[] _salt;
	private readonly int _iterations;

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
			// The fallback is a fresh instance, so output restarts from the first derived bytes.
			_inner = new Pbkdf2Bytes(_password, _salt, _iterations);
			bytes = _inner.GetBytes(cb);
		}
		return bytes;
	}

	public override void Reset()
	{
		// Derivation cannot be restarted; create a new instance instead.
		throw new NotSupportedException();
	}
}
