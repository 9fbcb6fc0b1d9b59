/*
 * Routes visitor calls for BlocksRoot. Sub-group lookup and enumeration always come back empty.
 * Property visits pass the one DistributedBlockInfos collection to the property visitor, wrapped
 * in a lens whose getter and setter act on the live BlocksRoot instance.
 */
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    /// <summary>Provides dispatching methods for the visitor pattern.</summary>
    internal class BlocksRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// A single shared instance that keeps no per-call state; BlocksRoot.VisitorDispatcher
        /// returns it.
        /// </summary>
        public static BlocksRootVisitorDispatcher VisitorDispatcher { get; } = new BlocksRootVisitorDispatcher();

        /// <summary>Finds any immediate sub group with groupName underneath currentGroup,
        /// where groupName can be a sub branch separated by periods, eg: a.b.c.</summary>    
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Returns null for every name, including a dotted path such as a.b.c, because
            // BlocksRoot has no child groups.
            return null;
        }

        /// <summary>Enumerates through each immediate sub group underneath currentGroup</summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // Yields no items, since there are no child groups to dispatch to.
            yield break;
        }

        /// <summary>Visits each property on currentGroup</summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // Any group that is not a BlocksRoot is skipped silently and no exception is raised.
            if (currentGroup is BlocksRoot group_BlocksRoot)
            {
                // The lens getter reads DistributedBlockInfos.Value each time it is called. The
                // setter casts v to IReadOnlyDictionary<Guid, DistributedBlockInfo> before Update,
                // so a value of any other type throws InvalidCastException.
                propertyVisitor.VisitShapeKeyedCollectionProperty<BlocksRoot, DistributedBlockInfo, System.Guid>(currentGroup, group_BlocksRoot, LensPropShapeKeyedCollection<BlocksRoot, DistributedBlockInfo, System.Guid>.Create(group_BlocksRoot, nameof(BlocksRoot.DistributedBlockInfos), () => group_BlocksRoot.DistributedBlockInfos.Value, v => group_BlocksRoot.DistributedBlockInfos.Update((IReadOnlyDictionary<System.Guid, DistributedBlockInfo>)v)), values);
            }
        }

        /// <summary>Visits just one specific property propertyName on currentGroup</summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // Needs both a BlocksRoot and an exact, case-sensitive name match; for example
            // "distributedBlockInfos" matches nothing and the call just returns.
            if (currentGroup is BlocksRoot group_BlocksRoot && propertyName == nameof(BlocksRoot.DistributedBlockInfos))
                propertyVisitor.VisitShapeKeyedCollectionProperty<BlocksRoot, DistributedBlockInfo, System.Guid>(currentGroup, group_BlocksRoot, LensPropShapeKeyedCollection<BlocksRoot, DistributedBlockInfo, System.Guid>.Create(group_BlocksRoot, nameof(BlocksRoot.DistributedBlockInfos), () => group_BlocksRoot.DistributedBlockInfos.Value, v => group_BlocksRoot.DistributedBlockInfos.Update((IReadOnlyDictionary<System.Guid, DistributedBlockInfo>)v)), values);
            else
                return;
        }
    }
}
