/*
 * Wraps a nullable Guid in a record for value equality, and Empty holds a null ID.
 */
using System;

public sealed record LicenseGroupKey2(Guid? LicenseGroupID)
{
	public static LicenseGroupKey2 Empty { get; } = new LicenseGroupKey2(default(Guid?));
}
