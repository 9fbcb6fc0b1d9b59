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
    /// <summary>
    /// Status of shared blocking: the bucket and the licence-group scope it applies to. Both values
    /// are nullable, so "not yet known" is kept apart from zero or an empty Guid.
    /// </summary>
    public class SharedBlocksInfoStatusRoot : BlipDataGroup, ICollectionProvider
    {
        public ICurrentValue<long?> BucketID { get; }
        public ICurrentValue<Guid?> LicenseGroupIDScope { get; }
        /// <summary>
        /// Both name lists yield the same two names, as this group has no nested groups or hidden
        /// properties.
        /// </summary>
        IEnumerable<string> BlipDataGroup.GetPropertyNames() { yield return @"BucketID"; yield return @"LicenseGroupIDScope"; }
        IEnumerable<string> BlipDataGroup.GetAllPropertyNames() { yield return @"BucketID"; yield return @"LicenseGroupIDScope"; }
        IEnumerable<BlipDataGroup> BlipDataGroup.GetSubGroups() { return Array.Empty<BlipDataGroup>(); }
        IEnumerable<Type> BlipDataGroup.GetMappedTypes() => Array.Empty<Type>();
        /// <summary>
        /// Gives a fresh, unset instance of the same type for callers that must build a group
        /// before filling it in.
        /// </summary>
        BlipDataGroup BlipDataGroup.CreateEmpty() => new SharedBlocksInfoStatusRoot();
        bool BlipDataGroup.IsSystemGroup() => false;
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
