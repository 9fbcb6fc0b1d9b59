/*
 * Exposes the two properties of a DistributedBlocksInfoStatusRoot group to a property visitor:
 * BucketID as a long and LicenseGroupIDScope as a Guid. It also reports that the group has no
 * subgroups. Each property is handed over as a lens. The lens getter reads the observable value,
 * and its setter writes through the group's value holder under the property's own member name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MessagePack;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared;

#nullable enable


namespace Obvilin.BlipData.ObvilinService.Client
{
	internal class DistributedBlocksInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Single shared instance; the dispatcher keeps no state of its own, so one object serves
		/// every group.
		/// </summary>
		public static DistributedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new DistributedBlocksInfoStatusRootVisitorDispatcher();

		public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			// The group is a leaf, so lookup by any subgroup name yields null.
			return null;
		}

		public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			// Any other group type falls through and nothing is visited.
			if (currentGroup is DistributedBlocksInfoStatusRoot group)
			{
				// The setter does not assign BucketID directly. It fetches the mutable long? slot
				// named by nameof(group.BucketID) from the value holder and updates that slot.
				propertyVisitor.VisitLongProperty<DistributedBlocksInfoStatusRoot>(currentGroup, group, LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.Lookup(-274349465), () => group.BucketID.Value, value => ((IHasValueHolder)group).ValueHolder.GetMutableValue<long?>(nameof(group.BucketID)).Update(value)), values);
				propertyVisitor.VisitGuidProperty<DistributedBlocksInfoStatusRoot>(currentGroup, group, LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.Lookup(-274342026), () => group.LicenseGroupIDScope.Value, value => ((IHasValueHolder)group).ValueHolder.GetMutableValue<Guid?>(nameof(group.LicenseGroupIDScope)).Update(value)), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			if (currentGroup is DistributedBlocksInfoStatusRoot group)
			{
				// Names are matched by plain string equality against the same table keys used in
				// VisitProperties, and the first match visits and returns. A name matching neither
				// returns without visiting anything.
				if (propertyName == StringTable.Lookup(-274349465))
				{
					propertyVisitor.VisitLongProperty<DistributedBlocksInfoStatusRoot>(currentGroup, group, LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.Lookup(-274349465), () => group.BucketID.Value, value => ((IHasValueHolder)group).ValueHolder.GetMutableValue<long?>(nameof(group.BucketID)).Update(value)), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274342026))
				{
					propertyVisitor.VisitGuidProperty<DistributedBlocksInfoStatusRoot>(currentGroup, group, LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.Lookup(-274342026), () => group.LicenseGroupIDScope.Value, value => ((IHasValueHolder)group).ValueHolder.GetMutableValue<Guid?>(nameof(group.LicenseGroupIDScope)).Update(value)), values);
					return;
				}
			}
		}
	}
}
