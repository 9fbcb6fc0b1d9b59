/*
 * Routes a visitor from the StatusRoot group down to its six subgroups, pairing each child group
 * object with the dispatcher for that child's type, such as
 * ContinuousBlocksStatusRootVisitorDispatcher. StatusRoot reports no properties of its own here. A
 * visitor therefore reaches data only by descending through FindSubGroup or EnumerateSubGroups and
 * then using the child dispatcher returned with each group. Every dispatcher handed out is a
 * shared static instance, so no per-call state is created while navigating.
 */
using Obvilin.BlipData.ObvilinService;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// BLIP client-side visitor dispatcher for blip metadata model group StatusRoot.
	/// </summary>
	internal class StatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Stateless shared instance, returned by whatever parent dispatcher resolves a StatusRoot.
		/// </summary>
		public static StatusRootVisitorDispatcher VisitorDispatcher { get; } = new StatusRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			var castGroup = currentGroup as StatusRoot;
			
			if (castGroup != null)
			{
				// Group names are full dotted paths, matched case-sensitively.
				// "Root.Status.RelayLink" returns the RelayLink child and its dispatcher. A bare
				// "RelayLink", a different casing, an unknown path, or a currentGroup that is not
				// a StatusRoot gives null.
				if (group == "Root.Status.ContinuousBlocks")
				{
					return (castGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Root.Status.GeoIPDatabaseStatus")
				{
					return (castGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Root.Status.RelayLink")
				{
					return (castGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Root.Status.IPInfo")
				{
					return (castGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Root.Status.GlobalBlockListInfo")
				{
					return (castGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Root.Status.ReloadInfo")
				{
					return (castGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}
			}
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			var castGroup = currentGroup as StatusRoot;
			if (castGroup != null)
			{
				// Yields all six children in the same order FindSubGroup tests them. If
				// currentGroup is not a StatusRoot, the sequence is empty.
				yield return (castGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (castGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (castGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (castGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (castGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (castGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);
			}
		}

		/// <summary>
		/// Both property methods ignore their arguments and never call the visitor, so data below
		/// StatusRoot is reached only through the subgroup dispatchers.
		/// </summary>
		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
		}
	}
}
