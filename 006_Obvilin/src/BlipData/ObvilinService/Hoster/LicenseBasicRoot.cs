/*
 * Holds the host's license state as one root-level group under IHasGroupPath. Its members are the
 * current token, an optional account GUID, a license status, a flag for trouble reaching the
 * license server, and an optional run-until time. It reports no subgroups and no related shape
 * types, so LicenseStatus is absent from EnumerateRelatedShapes. CreateClean returns a new blank
 * instance, and a shared static dispatcher handles visitors.
 */
using System;
using System.Collections.Generic;
using Obvilin.ScheduleData;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Sys = System;
#pragma warning disable CS1591

namespace Obvilin.BlipData.ObvilinService.Hoster
{
	public class LicenseBasicRoot : IHasGroupPath
	{
		public BlipHostedValue<string> CurrentLicenseToken { get; }
		public BlipHostedValue<Sys.Guid?> AccountID { get; }
		public BlipHostedValue<Obvilin.BlipData.Common.LicenseStatus> LicenseStatus { get; }
		/// <summary>
		/// The nullable types Guid?, bool? and DateTime? let these values be unset, which is
		/// distinct from an empty Guid, false or a default date.
		/// </summary>
		public BlipHostedValue<bool?> ProblemReachingLicenseServer { get; }
		public BlipHostedValue<Sys.DateTime?> AllowRunningUntil { get; }

		GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Empty;

		/// <summary>
		/// The names follow declaration order, and the same five names appear in
		/// EnumerateProperties.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "CurrentLicenseToken";
			yield return "AccountID";
			yield return "LicenseStatus";
			yield return "ProblemReachingLicenseServer";
			yield return "AllowRunningUntil";
		}
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "CurrentLicenseToken";
			yield return "AccountID";
			yield return "LicenseStatus";
			yield return "ProblemReachingLicenseServer";
			yield return "AllowRunningUntil";
		}
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}
		IEnumerable<Sys.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			return Array.Empty<Sys.Type>();
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new LicenseBasicRoot();
		}

		/// <summary>
		/// Of the three groups shown, only this one reports false here.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup => false;

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => LicenseBasicRootVisitorDispatcher.VisitorDispatcher;
	}
}
