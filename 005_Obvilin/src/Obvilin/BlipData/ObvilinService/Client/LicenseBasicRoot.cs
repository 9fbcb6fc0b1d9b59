/*
 * Holds basic license state as five observable values: the current token, account ID, license
 * status, whether the license server could be reached, and a time limit for running. Its interface
 * members report the five property names as both sub-group and dynamic names. They report no
 * sub-group types or instances, and visiting goes through a shared static dispatcher.
 */
namespace Obvilin.BlipData.ObvilinService.Client;

using System;
using System.Collections.Generic;
using Common;

using Obvilin.Service.Shared.BlipData;

public class LicenseBasicRoot : IBlipDataGroup, IBlipDataRoot
{
	/// <summary>
	/// Nullable, so the observable can hold no token at all.
	/// </summary>
	public StateObservable<string?> CurrentLicenseToken { get; }

	public StateObservable<Guid?> AccountID { get; }

	public StateObservable<LicenseStatus> LicenseStatus { get; }

	public StateObservable<bool?> ProblemReachingLicenseServer { get; }

	public StateObservable<DateTime?> AllowRunningUntil { get; }

	public IBlipDataGroupVisitorDispatcher VisitorDispatcher => LicenseBasicRootVisitorDispatcher.VisitorDispatcher;

	IEnumerable<string> IBlipDataGroup.GetSubGroupNames()
	{
		// Keys resolve to names through StringTable, and this order matches
		// GetDynamicPropertyNames below.
		yield return StringTable.GetPropertyName(-1584586643);
		yield return StringTable.GetPropertyName(-1584582284);
		yield return StringTable.GetPropertyName(-1584584530);
		yield return StringTable.GetPropertyName(-1584586633);
		yield return StringTable.GetPropertyName(-1584586672);
	}

	IEnumerable<string> IBlipDataGroup.GetDynamicPropertyNames()
	{
		yield return StringTable.GetPropertyName(-1584586643);
		yield return StringTable.GetPropertyName(-1584582284);
		yield return StringTable.GetPropertyName(-1584584530);
		yield return StringTable.GetPropertyName(-1584586633);
		yield return StringTable.GetPropertyName(-1584586672);
	}

	IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroupsForSerializationPurposesOnly() => Array.Empty<IBlipDataGroup>();

	/// <summary>
	/// Empty because every member is a plain observable value rather than a nested group.
	/// </summary>
	IEnumerable<Type> IBlipDataGroup.GetImmediateSubGroupTypes() => Array.Empty<Type>();

	/// <summary>
	/// Returns a new instance on each call, never this one.
	/// </summary>
	IBlipDataGroup IBlipDataGroup.NewEmptyInstance() => new LicenseBasicRoot();

	bool IBlipDataGroup.IsDynamic => false;
}
