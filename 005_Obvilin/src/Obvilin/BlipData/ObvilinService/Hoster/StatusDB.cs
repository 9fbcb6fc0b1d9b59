/*
 * Defines status data groups that describe themselves through IBlipDataGroup, so tooling can walk
 * them by name. SharedBlocksInfoStatusRoot holds two nullable hosted values. Its dispatcher, one
 * shared static instance, hands them to a property visitor through lenses that read Value and
 * write through Update. StatusRoot nests eight child groups, SharedBlocksInfoStatusRoot among
 * them, plus one keyed collection of ShadowAccountIPListEntry. The strings the tooling members
 * return are the names visitors go by, so they must stay in step with the names given to the
 * lenses and matched in the switch.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using NodaTime;

using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// A leaf group: GetChildGroups and GetListTypes return empty arrays, so its only content is
    /// the two properties its dispatcher visits.
    /// </summary>
    public class SharedBlocksInfoStatusRoot : IBlipDataGroup
    {
        public BlipHostedValue<long?> BucketID { get; }
        public BlipHostedValue<Guid?> LicenseGroupIDScope { get; }

        #region Tooling aids
        /// <summary>
        /// Every instance returns the same static dispatcher, which keeps no per-group state and
        /// works on whatever group is passed to it.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher;

        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Design time variable")]
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            // "BucketId" is the exposed name for BucketID, and both visit methods use this same
            // spelling. The switch matches case-sensitively, so renaming the string here means
            // renaming it there too.
            yield return "BucketId";
            yield return "LicenseGroupIDScope";
        }

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IEnumerable<string> IBlipDataGroup.GetAliasNames()
        {
            yield return "BucketId";
            yield return "LicenseGroupIDScope";
        }

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups() => Array.Empty<IBlipDataGroup>();

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IEnumerable<Type> IBlipDataGroup.GetListTypes() => Array.Empty<Type>();

        /// <summary>
        /// Returns a new instance of this type, not a copy of the current one.
        /// </summary>
        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IBlipDataGroup IBlipDataGroup.CreateGroup() => new SharedBlocksInfoStatusRoot();

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        bool IBlipDataGroup.IsHidden => false;
        #endregion
    }

    internal class SharedBlocksInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public SharedBlocksInfoStatusRootVisitorDispatcher() { }

        public static SharedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new SharedBlocksInfoStatusRootVisitorDispatcher();

        /// <summary>
        /// Always null, since this group has no subgroups to find by name.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Yields nothing: the iterator ends without producing a single pair.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            _ = currentGroup as SharedBlocksInfoStatusRoot;

            yield break;
        }

        /// <summary>
        /// Visits both properties in the order GetPropertyNames lists them; a group of any other
        /// type is skipped without error.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is SharedBlocksInfoStatusRoot all)
            {
                // The lens closures capture `all`, so the getter reads BucketID.Value when it is
                // called and the setter writes through Update on this same instance.
                propertyVisitor.VisitLongProperty<SharedBlocksInfoStatusRoot>(currentGroup, all, LensPropLong<SharedBlocksInfoStatusRoot>.Create(all, "BucketId",
                    () => all.BucketID.Value,
                    v => all.BucketID.Update(v)
                ), values);
                propertyVisitor.VisitGuidProperty<SharedBlocksInfoStatusRoot>(currentGroup, all, LensPropGuid<SharedBlocksInfoStatusRoot>.Create(all, "LicenseGroupIDScope",
                    () => all.LicenseGroupIDScope.Value,
                    v => all.LicenseGroupIDScope.Update(v)
                ), values);
            }
        }

        /// <summary>
        /// Unlike VisitProperties, this reaches at most one property; an unknown name, or a group
        /// of another type, visits nothing.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is SharedBlocksInfoStatusRoot all)
            {
                switch (propertyName)
                {
                    // Exact, case-sensitive match: "BucketId" hits this case, while "BucketID",
                    // the C# property name, falls through and nothing is visited.
                    case "BucketId":
                        propertyVisitor.VisitLongProperty<SharedBlocksInfoStatusRoot>(currentGroup, all, LensPropLong<SharedBlocksInfoStatusRoot>.Create(all, "BucketId",
                            () => all.BucketID.Value,
                            v => all.BucketID.Update(v)
                        ), values);
                        break;
                    case "LicenseGroupIDScope":
                        propertyVisitor.VisitGuidProperty<SharedBlocksInfoStatusRoot>(currentGroup, all, LensPropGuid<SharedBlocksInfoStatusRoot>.Create(all, "LicenseGroupIDScope",
                            () => all.LicenseGroupIDScope.Value,
                            v => all.LicenseGroupIDScope.Update(v)
                        ), values);
                        break;
                }
            }
        }
    }
}
namespace Obvilin.BlipData.ObvilinService.Hoster
{

    /// <summary>
    /// Root of the status tree: child groups are reached through GetChildGroups, while the shadow
    /// account entries are reported as a list.
    /// </summary>
    public class StatusRoot : IBlipDataGroup
    {
        public ContinuousBlocksStatusRoot ContinuousBlocks { get; }
        public GeoIPDatabaseStatusStatusRoot GeoIPDatabaseStatus { get; }
        public RelayLinkStatusRoot RelayLink { get; }
        public IPInfoStatusRoot IPInfo { get; }
        public GlobalBlockListInfoStatusRoot GlobalBlockListInfo { get; }
        public ReloadInfoStatusRoot ReloadInfo { get; }
        public DistributedBlocksInfoStatusRoot DistributedBlocksInfo { get; }
        public SharedBlocksInfoStatusRoot SharedBlocksInfo { get; }
        /// <summary>
        /// Entries are keyed by Guid.
        /// </summary>
        public BlipHostedKeyedCollection<ShadowAccountIPListEntry, Guid> ShadowAccountIPListEntries { get; }

        #region Tooling aids
        /// <summary>
        /// The order matches the first eight names in GetPropertyNames; ShadowAccountIPListEntries
        /// is not a group and so does not appear here.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups()
        {
            yield return ContinuousBlocks;
            yield return GeoIPDatabaseStatus;
            yield return RelayLink;
            yield return IPInfo;
            yield return GlobalBlockListInfo;
            yield return ReloadInfo;
            yield return DistributedBlocksInfo;
            yield return SharedBlocksInfo;
        }
        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Design time variable")]
        IEnumerable<Type> IBlipDataGroup.GetListTypes()
        {
            // The single list type, matching the element type of ShadowAccountIPListEntries.
            yield return typeof(ShadowAccountIPListEntry);
        }
        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Design time variable")]
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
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

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IEnumerable<string> IBlipDataGroup.GetAliasNames()
        {
            // Only the list property gets an alias; none of the child groups do.
            yield return "ShadowAccountIPListEntries";
        }

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        IBlipDataGroup IBlipDataGroup.CreateGroup() => new StatusRoot();

        [SuppressMessage("Style", "IDE0051:Remove unused private members")]
        bool IBlipDataGroup.IsHidden => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => StatusRootVisitorDispatcher.VisitorDispatcher;
        #endregion
    }
}
