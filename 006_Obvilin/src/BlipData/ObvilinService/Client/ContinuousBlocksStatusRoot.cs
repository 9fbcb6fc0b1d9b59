/*
 * Models a group of two keyed client collections, continuous block entries keyed by string and
 * context observations keyed by long. Its explicit IHasGroupPath members describe its shape to
 * generic walkers: item and property names, nested groups and collection element types.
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
public class ContinuousBlocksStatusRoot: IHasGroupPath, IHasValueHolder
{
	public BlipClientKeyedCollection<ContinuousBlockInfo, string> ContinuousBlocks {get;}
	public BlipClientKeyedCollection<ContextObservationInfo, long> ContextObservationInfo {get;}
		GroupPath IHasGroupPath.GroupPath {get;}
		/// <summary>
		/// Names are yielded in the same order as the two properties are declared, and
		/// EnumerateProperties repeats the same list.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "ContinuousBlocks";
			yield return "ContextObservationInfo";
		}
		
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "ContinuousBlocks";
			yield return "ContextObservationInfo";
		}
		
		/// <summary>
		/// Returns an empty sequence because both members are collections, not nested groups.
		/// </summary>
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}
		
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(ContinuousBlockInfo);
			yield return typeof(ContextObservationInfo);
		}
		IHasGroupPath IHasGroupPath.CreateClean() => new ContinuousBlocksStatusRoot();
		bool IHasGroupPath.AllowedDuringSetup => false;
		public IValueHolder ValueHolder {get;}
			public IBlipDataGroupVisitorDispatcher VisitorDispatcher
			=>ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher;
		}
}
