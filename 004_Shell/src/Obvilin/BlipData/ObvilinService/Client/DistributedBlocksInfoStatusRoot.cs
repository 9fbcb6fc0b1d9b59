using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Status of blocks shared from other installations; both values are nullable, so null means no
    /// value is set. 005's client copy (on its older group base) ported onto the built group base, as
    /// SharedBlocksInfoStatusRoot is; its names are its properties' (the tree's populator fills the
    /// properties by name, from the value holder).
    /// </summary>
    public class DistributedBlocksInfoStatusRoot : IHasGroupPath, IHasValueHolder
    {
        public ICurrentValue<long?> BucketID { get; }

        public ICurrentValue<Guid?> LicenseGroupIDScope { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return @"BucketID";
            yield return @"LicenseGroupIDScope";
        }

        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return @"BucketID";
            yield return @"LicenseGroupIDScope";
        }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() => Array.Empty<IHasGroupPath>();

        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() => Array.Empty<Type>();

        IHasGroupPath IHasGroupPath.CreateClean() => new DistributedBlocksInfoStatusRoot();

        bool IHasGroupPath.AllowedDuringSetup => false;

        GroupPath IHasGroupPath.GroupPath { get; }

        IValueHolder IHasValueHolder.ValueHolder { get; }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
