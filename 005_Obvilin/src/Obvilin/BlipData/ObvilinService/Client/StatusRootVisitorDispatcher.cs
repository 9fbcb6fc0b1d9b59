/*
 * Maps a StatusRoot to its eight named child groups, pairing each child object with the singleton
 * dispatcher that walks that child's own subgroups. FindSubGroup resolves one child by name, while
 * EnumerateSubGroups yields every child in the same fixed order as the name checks. A caller
 * descends the tree one level at a time by calling the returned dispatcher with the returned
 * group. Any group that is not a StatusRoot has no children here.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	internal class StatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		// Singleton pattern: No need to create another instance of the visitor.
		public static StatusRootVisitorDispatcher VisitorDispatcher { get; } = new StatusRootVisitorDispatcher();

		public StatusRootVisitorDispatcher()
		{
		}

		/// <summary>
		/// Returns null both when currentGroup is not a StatusRoot and when the name matches none
		/// of the eight constants; for example, "RelayLink" returns target.RelayLink paired with
		/// RelayLinkStatusRootVisitorDispatcher's shared instance.
		/// </summary>
		public (IBlipDataGroup groupObject, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			if (currentGroup is StatusRoot target)
			{
				const string group_ContinuousBlocks = "ContinuousBlocks";
				const string group_GeoIPDatabaseStatus = "GeoIPDatabaseStatus";
				const string group_RelayLink = "RelayLink";
				const string group_IPInfo = "IPInfo";
				const string group_GlobalBlockListInfo = "GlobalBlockListInfo";
				const string group_ReloadInfo = "ReloadInfo";
				const string group_DistributedBlocksInfo = "DistributedBlocksInfo";
				const string group_SharedBlocksInfo = "SharedBlocksInfo";

				// String == is an ordinal, case-sensitive comparison, so "relaylink" or "RelayLink
				// " matches nothing and falls through to null.
				if (group == group_ContinuousBlocks)
				{
					return (target.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_GeoIPDatabaseStatus)
				{
					return (target.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_RelayLink)
				{
					return (target.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_IPInfo)
				{
					return (target.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_GlobalBlockListInfo)
				{
					return (target.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_ReloadInfo)
				{
					return (target.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_DistributedBlocksInfo)
				{
					return (target.DistributedBlocksInfo, DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}

				if (group == group_SharedBlocksInfo)
				{
					return (target.SharedBlocksInfo, SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher);
				}
			}

			return null;
		}

		/// <summary>
		/// This is a lazy iterator: the type test runs only when enumeration starts, and a group
		/// that is not a StatusRoot gives an empty sequence rather than an error.
		/// </summary>
		public IEnumerable<(IBlipDataGroup groupObject, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			if (currentGroup is StatusRoot target)
			{
				// Each property is read only when the enumerator reaches it, so the values reflect
				// the StatusRoot at that moment.
				yield return (target.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.DistributedBlocksInfo, DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher);

				yield return (target.SharedBlocksInfo, SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher);
			}
		}
	}
}
