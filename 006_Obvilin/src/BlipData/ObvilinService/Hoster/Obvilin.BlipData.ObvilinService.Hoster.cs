/*
 * Three partial status-root classes describe their own shape to the Obvilin data layer through
 * IHasGroupPath. Each holds hosted keyed collections, and one also holds a hosted value. Each
 * reports those members by name as both sub-items and properties, lists the element types as
 * related shapes, and has no nested groups. It also creates blank copies of itself, refuses use
 * during setup, and hands out a static visitor dispatcher for its own type.
 */
using System;
using System.Collections.Generic;

using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared.CapturePoints;
using Obvilin.Service.Shared.IO;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
	public partial class IPInfoStatusRoot : IHasGroupPath
	{
		public BlipHostedKeyedCollection<LatestIPObservation, string> LatestIPObservations { get; }

		public BlipHostedKeyedCollection<PardonInfo, string> PardonInfo { get; }

		GroupPath IHasGroupPath.GroupPath { get; }

		/// <summary>
		/// Names come from nameof, so renaming a property keeps these strings in step;
		/// EnumerateProperties yields the same names in the same order.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(LatestIPObservations);
			yield return nameof(PardonInfo);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(LatestIPObservations);
			yield return nameof(PardonInfo);
		}

		/// <summary>
		/// Each root here is a leaf group, so an empty array is returned rather than an iterator.
		/// </summary>
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}

		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(LatestIPObservation);
			// Qualified to name the shape type in Obvilin.BlipData.Common, which shares its name
			// with the PardonInfo property above.
			yield return typeof(Obvilin.BlipData.Common.PardonInfo);
		}

		/// <summary>
		/// Yields a new instance of the same class, so callers get a fresh root of the matching
		/// kind.
		/// </summary>
		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new IPInfoStatusRoot();
		}

		/// <summary>
		/// All three roots return false here.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Every instance returns the same static dispatcher belonging to its class.
		/// </summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				return IPInfoStatusRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}

	public partial class GlobalBlockListInfoStatusRoot : IHasGroupPath
	{
		public BlipHostedKeyedCollection<GlobalBlockListCandidate, Guid> GlobalBlockListCandidates { get; }

		GroupPath IHasGroupPath.GroupPath { get; }

		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(GlobalBlockListCandidates);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(GlobalBlockListCandidates);
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}

		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(GlobalBlockListCandidate);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new GlobalBlockListInfoStatusRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return false;
			}
		}

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				return GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}

	public partial class ReloadInfoStatusRoot : IHasGroupPath
	{
		public BlipHostedKeyedCollection<RulesReloadInfo, Guid> RulesReloadInfos { get; }

		/// <summary>
		/// The nullable bool gives this value a third, unset state besides true and false.
		/// </summary>
		public BlipHostedValue<bool?> IsRuleMatchingOrIPActorBusy { get; }

		GroupPath IHasGroupPath.GroupPath { get; }

		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(RulesReloadInfos);
			yield return nameof(IsRuleMatchingOrIPActorBusy);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(RulesReloadInfos);
			yield return nameof(IsRuleMatchingOrIPActorBusy);
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}

		/// <summary>
		/// Only the collection element type is listed; the bool? value contributes no shape of its
		/// own.
		/// </summary>
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(RulesReloadInfo);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new ReloadInfoStatusRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return false;
			}
		}

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				return ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}
}
