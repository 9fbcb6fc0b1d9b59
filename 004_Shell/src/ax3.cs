using System;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// Use GetConstantTime for secrets so timing does not reveal where arrays differ; GetDefault stops
/// at the first mismatch.
/// </summary>
public sealed class ByteArrayComparer : IEqualityComparer<byte[]>
{
	private readonly bool IsCryptographicEquality;

	private ByteArrayComparer(bool constantTime)
	{
		IsCryptographicEquality = constantTime;
	}

	private static readonly ByteArrayComparer constantTimeComparer = new ByteArrayComparer(true);
	private static readonly ByteArrayComparer defaultComparer = new ByteArrayComparer(false);

	public static ByteArrayComparer GetConstantTime()
	{
		return constantTimeComparer;
	}

	public static ByteArrayComparer GetDefault()
	{
		return defaultComparer;
	}

	public bool Equals(byte[] left, byte[] right)
	{
		if (IsCryptographicEquality)
			return CryptographicOperations.FixedTimeEquals(left, right);
		// Checking the length first keeps the loop from indexing past the shorter array.
		if (left.Length != right.Length)
			return false;
		if (left.Length == 0)
			return true;
		for (var index = 0; index < left.Length; index++) {
			var leftByte = left[index];
			var rightByte = right[index];
			if (leftByte != rightByte)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Length goes into the hash too, and equal arrays hash the same under both modes.
	/// </summary>
	public int GetHashCode(byte[] bytes)
	{
		var hash = new System.HashCode();
		hash.Add(bytes.Length);
		foreach (var item in bytes) {
			hash.Add(item);
		}
		return hash.ToHashCode();
	}
}

public sealed class LicenseGroupKey
{
	private readonly Guid? licenseGroupId;
	private readonly string label;

	public LicenseGroupKey(Guid? groupId, string groupLabel)
	{
		licenseGroupId = groupId;
		label = groupLabel;
	}

	/// <summary>
	/// Shared instance with no group id, returned by GetEmpty.
	/// </summary>
	private static readonly LicenseGroupKey empty = new LicenseGroupKey(null, StringTable.Lookup(-274409984));
	public Guid? LicenseGroupID => licenseGroupId;
	public string Label => label;

	public static LicenseGroupKey GetEmpty()
	{
		return empty;
	}
}
