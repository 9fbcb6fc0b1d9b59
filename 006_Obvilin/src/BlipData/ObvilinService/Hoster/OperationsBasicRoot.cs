/*
 * Describes the host's operational state as a single root-level IHasGroupPath group. It covers
 * start time, setup phase, upgrade status and options, blocking providers, service and engine
 * flags, and the desired account-wide name. Two members are string-keyed collections of shape
 * types, and three more hold a single shape value. The four shape types named in
 * EnumerateRelatedShapes are exactly the ones in the enumerated members, and PreviousUpgradeResult
 * is left out of every enumeration. The group is allowed during setup and routes visitors through
 * its own static dispatcher.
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
	public class OperationsBasicRoot : IHasGroupPath
	{
		public BlipHostedValue<Sys.DateTime?> LatestStartTime { get; }
		public BlipHostedValue<string> SetupPhase { get; }
		public BlipHostedValue<string> OngoingUpgradeStatusID { get; }
		public BlipHostedValue<bool?> RunningAsService { get; }
		public BlipHostedValue<bool?> EngineStarted { get; }
		public BlipHostedValue<string> ActiveBlockingProvider { get; }
		public BlipHostedKeyedCollection<Obvilin.BlipData.Common.AvailableBlockingProvider, string> AvailableBlockingProviders { get; }
		public BlipHostedValue<string> SpecialModes { get; }
		public BlipHostedValue<string> DesiredAccountWideName { get; }
		public BlipHostedValue<bool?> RDPSpecialDetectionAvailable { get; }
		public BlipHostedKeyedCollection<Obvilin.BlipData.Common.AvailableUpgradeOption, string> AvailableUpgradeOptions { get; }
		public BlipHostedValue<Obvilin.BlipData.Common.StartedUpgradeOption> StartedUpgradeOption { get; }
		public BlipHostedValue<Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure> AttemptedUpgradeOptionFailure { get; }
		public BlipHostedValue<bool?> SupportsUpgrading { get; }
		/// <summary>
		/// Kept on the host only: the shape names its members through the hidden-strings table, so
		/// it cannot be snapshotted and is not among the synchronized items.
		/// </summary>
		public BlipHostedValue<Obvilin.BlipData.Common.PreviousUpgradeResult> PreviousUpgradeResult { get; } = new BlipHostedValue<Obvilin.BlipData.Common.PreviousUpgradeResult>(null);

		/// <summary>
		/// Like its two siblings, this group sits at the empty path and has no subgroups, so its
		/// tree is one level deep.
		/// </summary>
		GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Empty;

		/// <summary>
		/// Both name lists hold the same fourteen names in declaration order, one for each public
		/// property except PreviousUpgradeResult.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "LatestStartTime";
			yield return "SetupPhase";
			yield return "OngoingUpgradeStatusID";
			yield return "RunningAsService";
			yield return "EngineStarted";
			yield return "ActiveBlockingProvider";
			yield return "AvailableBlockingProviders";
			yield return "SpecialModes";
			yield return "DesiredAccountWideName";
			yield return "RDPSpecialDetectionAvailable";
			yield return "AvailableUpgradeOptions";
			yield return "StartedUpgradeOption";
			yield return "AttemptedUpgradeOptionFailure";
			yield return "SupportsUpgrading";
		}
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "LatestStartTime";
			yield return "SetupPhase";
			yield return "OngoingUpgradeStatusID";
			yield return "RunningAsService";
			yield return "EngineStarted";
			yield return "ActiveBlockingProvider";
			yield return "AvailableBlockingProviders";
			yield return "SpecialModes";
			yield return "DesiredAccountWideName";
			yield return "RDPSpecialDetectionAvailable";
			yield return "AvailableUpgradeOptions";
			yield return "StartedUpgradeOption";
			yield return "AttemptedUpgradeOptionFailure";
			yield return "SupportsUpgrading";
		}
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}
		/// <summary>
		/// These are the element types of the two keyed collections plus the types of
		/// StartedUpgradeOption and AttemptedUpgradeOptionFailure. PreviousUpgradeResult's type is
		/// omitted, which matches its absence from the name lists.
		/// </summary>
		IEnumerable<Sys.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(Obvilin.BlipData.Common.AvailableBlockingProvider);
			yield return typeof(Obvilin.BlipData.Common.AvailableUpgradeOption);
			yield return typeof(Obvilin.BlipData.Common.StartedUpgradeOption);
			yield return typeof(Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure);
		}

		/// <summary>
		/// The new instance comes from the parameterless constructor, so its PreviousUpgradeResult
		/// also starts out wrapping null.
		/// </summary>
		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new OperationsBasicRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup => true;

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => OperationsBasicRootVisitorDispatcher.VisitorDispatcher;
	}
}
