/*
 * Describes part of a client's status data as groups that can be walked by name.
 * SharedBlocksInfoStatusRoot holds two observable nullable values, and StatusRoot joins eight
 * child status roots with a Guid-keyed collection of shadow-account IP entries. Each group reports
 * its names, child groups and keyed element types through IBlipDataGroup. Its VisitorDispatcher
 * property returns a shared stateless dispatcher. The dispatcher hands each value to a property
 * visitor as a lens, a named getter and setter pair bound to one live instance.
 */
namespace Obvilin.BlipData.ObvilinService.Client {
    using System;
    using System.Collections.Generic;
    using Obvilin.BlipData.Common;
    using Obvilin.Service.Shared.BlipData;
    
    
    /// <summary>
    /// A leaf group with two values, no child groups and no keyed collections.
    /// </summary>
    public class SharedBlocksInfoStatusRoot : IBlipDataGroup, IBlipDataRoot {
        
        /// <summary>
        /// Null means no value is held. The dispatcher reads and writes this through GetValue and
        /// SetValue, so visitors see changes made to the observable.
        /// </summary>
        public StateObservable<global::System.Nullable<long>> BucketID {
            get;
        }
        
        public StateObservable<global::System.Nullable<global::System.Guid>> LicenseGroupIDScope {
            get;
        }
        
        /// <summary>
        /// Gives the same names, in the same order, that VisitProperties and VisitSpecificProperty
        /// handle.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> IBlipDataGroup.BlipDataGroup_GetNames() {
            yield return "BucketID";
            yield return "LicenseGroupIDScope";
        }
        
        System.Collections.Generic.IEnumerable<string> IBlipDataGroup.BlipDataGroup_GetGroupNames() {
            yield return "BucketID";
            yield return "LicenseGroupIDScope";
        }
        
        /// <summary>
        /// Empty, so a walk over child groups ends at this group.
        /// </summary>
        System.Collections.Generic.IEnumerable<IBlipDataGroup> IBlipDataGroup.BlipDataGroup_GetGroups() {
            return global::System.Array.Empty<IBlipDataGroup>();
        }
        
        System.Collections.Generic.IEnumerable<global::System.Type> IBlipDataGroup.BlipDataGroup_GetKeyedCollectionTypes() {
            return global::System.Array.Empty<global::System.Type>();
        }
        
        /// <summary>
        /// Builds a new, separate instance of the same type, not a copy of this one.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.BlipDataGroup_CreateNewAtRoot() {
            return new SharedBlocksInfoStatusRoot();
        }
        
        bool IBlipDataGroup.BlipDataGroup_IsKeyedItem {
            get {
                return false;
            }
        }
        
        /// <summary>
        /// Gives the same static dispatcher to every instance, which works because the dispatcher
        /// keeps no state of its own.
        /// </summary>
        public global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher {
            get {
                return SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
    
    /// <summary>
    /// Maps the two values of SharedBlocksInfoStatusRoot to typed visitor calls. It takes the group
    /// as a parameter on each call instead of keeping it.
    /// </summary>
    internal class SharedBlocksInfoStatusRootVisitorDispatcher : global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher {
        
        /// <summary>
        /// Created once when the class is initialised and shared by all SharedBlocksInfoStatusRoot
        /// instances.
        /// </summary>
        public static SharedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher {
            get;
        } = new SharedBlocksInfoStatusRootVisitorDispatcher();
        
        /// <summary>
        /// Returns null for any name, because this group has no child groups.
        /// </summary>
        public global::System.Nullable<(IBlipDataGroup Child, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher Dispatcher)> FindSubGroup(IBlipDataGroup currentGroup, string group) {
            return default;
        }
        
        public System.Collections.Generic.IEnumerable<(IBlipDataGroup Child, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher Dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup) {
            var g = currentGroup as global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot;
            yield break;
        }
        
        /// <summary>
        /// If currentGroup is not a SharedBlocksInfoStatusRoot, nothing is visited. Otherwise
        /// BucketID goes to VisitLongProperty and LicenseGroupIDScope to VisitGuidProperty, in that
        /// order. The values argument, which may be null, is passed on as it is.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
            var g = currentGroup as global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot;
            if ((g != null)) {
                // The lambdas capture g, so the lens reads the value when it is called. If
                // BucketID is set to 42 after this call, the getter returns 42.
                propertyVisitor.VisitLongProperty(currentGroup, g, LensPropLong<global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot>.Create(g, "BucketID", () => g.BucketID.GetValue(), (value) => g.BucketID.SetValue(value)), values);
                propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot>.Create(g, "LicenseGroupIDScope", () => g.LicenseGroupIDScope.GetValue(), (value) => g.LicenseGroupIDScope.SetValue(value)), values);
            }
        }
        
        /// <summary>
        /// Visits at most one property. The match uses string equality, so it is exact and
        /// case-sensitive. For example "bucketid", or any other name not listed, leads to no visit.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
            var g = currentGroup as global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot;
            if ((g != null)) {
                if ((propertyName == "BucketID")) {
                    propertyVisitor.VisitLongProperty(currentGroup, g, LensPropLong<global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot>.Create(g, "BucketID", () => g.BucketID.GetValue(), (value) => g.BucketID.SetValue(value)), values);
                    return;
                }
                if ((propertyName == "LicenseGroupIDScope")) {
                    propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot>.Create(g, "LicenseGroupIDScope", () => g.LicenseGroupIDScope.GetValue(), (value) => g.LicenseGroupIDScope.SetValue(value)), values);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// The top-level status group. Its child roots form the nested groups, and shadow-account IP
    /// entries are held in a collection keyed by Guid.
    /// </summary>
    public class StatusRoot : IBlipDataGroup, IBlipDataRoot {
        
        public global::Obvilin.BlipData.ObvilinService.Client.ContinuousBlocksStatusRoot ContinuousBlocks {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.GeoIPDatabaseStatusStatusRoot GeoIPDatabaseStatus {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.RelayLinkStatusRoot RelayLink {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.IPInfoStatusRoot IPInfo {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.GlobalBlockListInfoStatusRoot GlobalBlockListInfo {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.ReloadInfoStatusRoot ReloadInfo {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.DistributedBlocksInfoStatusRoot DistributedBlocksInfo {
            get;
        }
        
        public global::Obvilin.BlipData.ObvilinService.Client.SharedBlocksInfoStatusRoot SharedBlocksInfo {
            get;
        }
        
        /// <summary>
        /// Entries are keyed by a Guid. This is the only member listed by
        /// BlipDataGroup_GetGroupNames and BlipDataGroup_GetKeyedCollectionTypes.
        /// </summary>
        public global::Obvilin.Service.Shared.BlipData.BlipClientKeyedCollection<global::Obvilin.BlipData.Common.ShadowAccountIPListEntry, System.Guid> ShadowAccountIPListEntries {
            get;
        }
        
        /// <summary>
        /// Lists all nine member names, the eight child roots first and then the keyed collection.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> IBlipDataGroup.BlipDataGroup_GetNames() {
            yield return "ContinuousBlocks";
            yield return "GeoIPDatabaseStatus";
            yield return "RelayLink";
            yield return "IPInfo";
            yield return "GlobalBlockListInfo";
            yield return "ReloadInfo";
            yield return "DistributedBlocksInfo";
            yield return "SharedBlocksInfo";
            yield return "ShadowAccountIPListEntries";
        }
        
        /// <summary>
        /// Only the keyed collection is listed here. The eight child roots are not.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> IBlipDataGroup.BlipDataGroup_GetGroupNames() {
            yield return "ShadowAccountIPListEntries";
        }
        
        /// <summary>
        /// Yields the eight child roots in the same order as their names. The keyed collection is
        /// not yielded.
        /// </summary>
        System.Collections.Generic.IEnumerable<IBlipDataGroup> IBlipDataGroup.BlipDataGroup_GetGroups() {
            yield return ContinuousBlocks;
            yield return GeoIPDatabaseStatus;
            yield return RelayLink;
            yield return IPInfo;
            yield return GlobalBlockListInfo;
            yield return ReloadInfo;
            yield return DistributedBlocksInfo;
            yield return SharedBlocksInfo;
        }
        
        /// <summary>
        /// The element type of ShadowAccountIPListEntries, which is this root's one keyed
        /// collection.
        /// </summary>
        System.Collections.Generic.IEnumerable<global::System.Type> IBlipDataGroup.BlipDataGroup_GetKeyedCollectionTypes() {
            yield return typeof(global::Obvilin.BlipData.Common.ShadowAccountIPListEntry);
        }
        
        IBlipDataGroup IBlipDataGroup.BlipDataGroup_CreateNewAtRoot() {
            return new StatusRoot();
        }
        
        /// <summary>
        /// False, since this group is a root and not an entry in a keyed collection.
        /// </summary>
        bool IBlipDataGroup.BlipDataGroup_IsKeyedItem {
            get {
                return false;
            }
        }
        
        public global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher {
            get {
                return StatusRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
}
