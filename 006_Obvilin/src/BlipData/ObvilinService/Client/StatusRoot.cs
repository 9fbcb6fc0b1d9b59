/*
 * Forms the top of a status tree whose six members are nested status groups rather than
 * collections. Its IHasGroupPath members therefore report them as sub-items and sub-groups, with
 * no properties and no related shapes. A walker can start here and descend through
 * EnumerateSubGroups into each child, such as ContinuousBlocksStatusRoot, which lists its own
 * collections.
 */
#pragma warning disable CS0169, CS0649, IDE1006, IDE0008
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
public class StatusRoot: IHasGroupPath
{
	public ContinuousBlocksStatusRoot ContinuousBlocks {get;}
	public GeoIPDatabaseStatusStatusRoot GeoIPDatabaseStatus {get;}
	public RelayLinkStatusRoot RelayLink {get;}
	public IPInfoStatusRoot IPInfo {get;}
	public GlobalBlockListInfoStatusRoot GlobalBlockListInfo {get;}
	public ReloadInfoStatusRoot ReloadInfo {get;}
		GroupPath IHasGroupPath.GroupPath {get;}
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "ContinuousBlocks";
			yield return "GeoIPDatabaseStatus";
			yield return "RelayLink";
			yield return "IPInfo";
			yield return "GlobalBlockListInfo";
			yield return "ReloadInfo";
		}
		
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			return Array.Empty<string>();
		}
		
		/// <summary>
		/// Yields the current property values in the same order as the names above, so the n-th
		/// name matches the n-th group.
		/// </summary>
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			yield return ContinuousBlocks;
			yield return GeoIPDatabaseStatus;
			yield return RelayLink;
			yield return IPInfo;
			yield return GlobalBlockListInfo;
			yield return ReloadInfo;
		}
		
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			return Array.Empty<Type>();
		}
		IHasGroupPath IHasGroupPath.CreateClean() => new StatusRoot();
		bool IHasGroupPath.AllowedDuringSetup => false;
			public IBlipDataGroupVisitorDispatcher VisitorDispatcher
			=>StatusRootVisitorDispatcher.VisitorDispatcher;
		}
}
