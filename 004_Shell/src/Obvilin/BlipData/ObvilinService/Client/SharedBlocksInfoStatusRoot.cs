/*
 * A group holds two nullable values, a long BucketID and a Guid LicenseGroupIDScope, each behind a
 * current-value wrapper. Through IHasGroupPath it lists both names as sub-items and as properties,
 * reports no subgroups or related shapes, can create a fresh instance of itself, and is not
 * allowed during setup. Visiting is delegated to the shared
 * SharedBlocksInfoStatusRootVisitorDispatcher.
 */
using Newtonsoft.Json;
using Sodium;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class SharedBlocksInfoStatusRoot : IHasGroupPath, IHasValueHolder
    {
        public ICurrentValue<long?> BucketID { get; }
        public ICurrentValue<Guid?> LicenseGroupIDScope { get; }
        IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return @"BucketID"; yield return @"LicenseGroupIDScope"; }
        /// <summary>
        /// These names must stay identical to the strings compared in the dispatcher's
        /// VisitSpecificProperty and used as value-holder keys.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateProperties() { yield return @"BucketID"; yield return @"LicenseGroupIDScope"; }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() { return Array.Empty<IHasGroupPath>(); }
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() => Array.Empty<Type>();
        IHasGroupPath IHasGroupPath.CreateClean() => new SharedBlocksInfoStatusRoot();
        bool IHasGroupPath.AllowedDuringSetup => false;
        GroupPath IHasGroupPath.GroupPath { get; }
        IValueHolder IHasValueHolder.ValueHolder { get; }
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
