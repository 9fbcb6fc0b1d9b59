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
    /// SharedBlocksInfoStatusRoot is; its names are the keys its dispatcher's lenses use.
    /// </summary>
    public class DistributedBlocksInfoStatusRoot : IHasGroupPath, IHasValueHolder
    {
        public ICurrentValue<long?> BucketID { get; }

        public ICurrentValue<Guid?> LicenseGroupIDScope { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return StringTable.Lookup(-274349465);
            yield return StringTable.Lookup(-274342026);
        }

        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return StringTable.Lookup(-274349465);
            yield return StringTable.Lookup(-274342026);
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
