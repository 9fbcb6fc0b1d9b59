/*
 * Exposes a status group with two nullable observable values, a bucket ID and a license group ID
 * scope, through explicit IBlipDataGroup members. It reports no child groups and no item types, so
 * walkers see only its two names. Traversal is handed off to
 * DistributedBlocksInfoStatusRootVisitorDispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class DistributedBlocksInfoStatusRoot : IBlipDataGroup, IBlipDataRoot
    {
        public StateObservable<long?> BucketID { get; }

        public StateObservable<Guid?> LicenseGroupIDScope { get; }

        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return StringTable.GetPropertyName(-1584583482);
            yield return StringTable.GetPropertyName(-1584586244);
        }

        /// <summary>
        /// Reports the same two names as GetPropertyNames, in the same order.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetGroupNames()
        {
            yield return StringTable.GetPropertyName(-1584583482);
            yield return StringTable.GetPropertyName(-1584586244);
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups()
        {
            yield break;
        }

        /// <summary>
        /// Neither value is a keyed collection, so no item types are yielded.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetItemGroupTypes()
        {
            yield break;
        }

        IBlipDataGroup IBlipDataGroup.CreateEmptyGroup()
        {
            return new DistributedBlocksInfoStatusRoot();
        }

        bool IBlipDataGroup.IsRootGroup()
        {
            return false;
        }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
