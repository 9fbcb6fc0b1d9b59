/*
 * Describes a group with a single Guid-keyed collection property, DistributedBlockInfos. It
 * reports that name as both its sub item and its property, has no child groups, and lists
 * DistributedBlockInfo as its related shape. Visiting is handed to the shared
 * BlocksRootVisitorDispatcher instance, and CreateClean returns a new BlocksRoot.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    ///<summary>Node for all blocks currently available</summary>
    public class BlocksRoot : IBlipDataGroup
    {
        GroupPath IBlipDataGroup.GroupPath { get; }
        ///<summary>Key-value store where key is each block id and value is the DistributedBlockInfo that describes it</summary>
        public BlipHostedKeyedCollection<DistributedBlockInfo, Guid> DistributedBlockInfos { get; }
        /// <summary>
        /// The yielded name must equal nameof(BlocksRoot.DistributedBlockInfos), which the
        /// dispatcher matches against in VisitSpecificProperty.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.EnumerateSubItems()
        {
            yield return ("DistributedBlockInfos");
        }
        IEnumerable<string> IBlipDataGroup.EnumerateProperties()
        {
            yield return ("DistributedBlockInfos");
        }
        /// <summary>
        /// There are no child groups, which agrees with the dispatcher's EnumerateSubGroups
        /// yielding nothing.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups()
        {
            return System.Array.Empty<IBlipDataGroup>();
        }
        /// <summary>
        /// The collection's element type is the only related shape.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.EnumerateRelatedShapes()
        {
            yield return typeof(DistributedBlockInfo);
        }
        IBlipDataGroup IBlipDataGroup.CreateClean()
        {
            return new BlocksRoot();
        }
        /// <summary>
        /// Reports false, so this group is marked as not allowed during setup.
        /// </summary>
        bool IBlipDataGroup.AllowedDuringSetup
        {
            get { return false; }
        }
        ///<summary>Provides dispatching methods for the visitor pattern</summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => BlocksRootVisitorDispatcher.VisitorDispatcher;
    }
}
