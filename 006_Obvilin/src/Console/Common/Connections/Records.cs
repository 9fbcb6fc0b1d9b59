/*
 * Immutable value-equality records for account and license-group IDs, optionally tagged by an
 * endpoint group type.
 */
using System;

namespace Obvilin.Console.Common.Connections
{
	/// <summary>
	/// The shared Null instance holds no ID; records compare by value, so any instance with a null
	/// ID equals it.
	/// </summary>
	public record NullableLicenseGroupID(Guid? LicenseGroupID)
	{ public static NullableLicenseGroupID Null { get; } = new NullableLicenseGroupID((Guid?)null); }

	public record AccountAndLicenseGroup(Guid AccountID, Guid LicenseGroupID);

	public record EndpointAccountGroup(EndpointAccountGroupType Type, AccountAndLicenseGroup GroupInfo);
}
