using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public sealed class ByteArrayComparer : IEqualityComparer<byte[]>
{
	private readonly bool constantTime;

	private ByteArrayComparer(bool constantTime)
	{
		this.constantTime = constantTime;
	}

	/// <summary>
	/// Both instances are stateless singletons shared across all callers.
	/// </summary>
	private static readonly ByteArrayComparer ConstantTimeInstance = new ByteArrayComparer(true);
	private static readonly ByteArrayComparer DefaultInstance = new ByteArrayComparer(false);

	public static ByteArrayComparer GetConstantTime()
	{
		return ConstantTimeInstance;
	}

	public static ByteArrayComparer GetDefault()
	{
		return DefaultInstance;
	}

	public bool Equals(byte[] x, byte[] y)
	{
		if (this.constantTime)
			return CryptographicOperations.FixedTimeEquals(x, y);

		// The default path exits early on length or first mismatch, so its timing depends on the
		// data.
		if (x.Length != y.Length)
			return false;
		if (x.Length == 0)
			return true;

		for (int i = 0; i < x.Length; i++)
		{
			if (x[i] != y[i])
				return false;
		}
		return true;
	}

	public int GetHashCode(byte[] obj)
	{
		var hash = default(HashCode);
		// Length is mixed in so arrays of different lengths are less likely to collide.
		hash.Add(obj.Length);
		foreach (byte value in obj)
		{
			hash.Add(value);
		}
		return hash.ToHashCode();
	}
}
