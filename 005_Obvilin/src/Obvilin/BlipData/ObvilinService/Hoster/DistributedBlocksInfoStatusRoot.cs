/*
 * Describes a data group with two nullable hosted values: a long bucket ID and a Guid
 * license-group scope. The alias makes IBlipDataGroup here mean IHasGroupPath, so the members
 * below implement that interface. The class lists the same two names as both sub-items and
 * properties, and it has no subgroups or related shapes.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class DistributedBlocksInfoStatusRoot : IBlipDataGroup
    {
        GroupPath IBlipDataGroup.GroupPath { get; }
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher
        {
            get { return DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher; }
        }
        public BlipHostedValue<System.Nullable<Int64>> BucketID { get; }
        public BlipHostedValue<System.Nullable<System.Guid>> LicenseGroupIDScope { get; }
        /// <summary>
        /// Sub-items and properties yield the same two StringTable keys in the same order, so both
        /// lists change together.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.EnumerateSubItems()
        {
            yield return StringTable.GetPropertyName(-1584583482);
            yield return StringTable.GetPropertyName(-1584586244);
        }
        IEnumerable<string> IBlipDataGroup.EnumerateProperties()
        {
            yield return StringTable.GetPropertyName(-1584583482);
            yield return StringTable.GetPropertyName(-1584586244);
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups() => Array.Empty<IBlipDataGroup>();
        IEnumerable<Type> IBlipDataGroup.EnumerateRelatedShapes() => Array.Empty<Type>();
        /// <summary>
        /// Builds a fresh instance for callers that need an empty copy of this group.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateClean() => new DistributedBlocksInfoStatusRoot();
        /// <summary>
        /// Setup code cannot use this group.
        /// </summary>
        bool IBlipDataGroup.AllowedDuringSetup => false;
    }
}
