/*
 * Routes a generic visitor through a StatusRoot group: named lookups and full walks of its eight
 * subgroups, each paired with its own dispatcher, plus reads and writes of its one collection
 * property. Each member first checks that it was handed a StatusRoot. For any other group, lookups
 * return null, walks yield nothing and property visits do nothing. The dispatcher holds no state,
 * so a single shared instance serves every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
#pragma warning disable 649
#pragma warning disable 660,661
    internal class StatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// This one instance is what callers get back when they reach a StatusRoot, so no further
        /// instances are needed.
        /// </summary>
        public static StatusRootVisitorDispatcher VisitorDispatcher { get; } = new StatusRootVisitorDispatcher();

        /// <summary>
        /// Each case is matched with nameof, so the strings follow renames of the properties. For
        /// example, "RelayLink" returns typedGroup.RelayLink together with the RelayLink
        /// dispatcher. An unknown name, or a group that is not a StatusRoot, returns null.
        /// </summary>
        public (IBlipDataGroup @subGroup, IBlipDataGroupVisitorDispatcher VisitorDispatcher )? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                switch (group)
                {
                    case nameof(StatusRoot.ContinuousBlocks):
                        return ( typedGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.GeoIPDatabaseStatus):
                        return ( typedGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.RelayLink):
                        return ( typedGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.IPInfo):
                        return ( typedGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.GlobalBlockListInfo):
                        return ( typedGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.ReloadInfo):
                        return ( typedGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.DistributedBlocksInfo):
                        return ( typedGroup.DistributedBlocksInfo, DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                    case nameof(StatusRoot.SharedBlocksInfo):
                        return ( typedGroup.SharedBlocksInfo, SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                }
            }

            return null;
        }

        /// <summary>
        /// This is a lazy iterator that yields the same eight pairs that FindSubGroup can return,
        /// always in this fixed order. A subgroup added to one method has to be added to the other
        /// as well.
        /// </summary>
        public IEnumerable<(IBlipDataGroup @subGroup, IBlipDataGroupVisitorDispatcher VisitorDispatcher )> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                yield return ( typedGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.DistributedBlocksInfo, DistributedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher );
                yield return ( typedGroup.SharedBlocksInfo, SharedBlocksInfoStatusRootVisitorDispatcher.VisitorDispatcher );
            }
        }

        /// <summary>
        /// ShadowAccountIPListEntries is the only property visited here. It is wrapped in a
        /// Guid-keyed lens whose getter reads Value and whose setter calls Update. That lets the
        /// visitor read or replace the collection without knowing about StatusRoot.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typedGroup, LensPropShapeKeyedCollection<StatusRoot, ShadowAccountIPListEntry, System.Guid>.Create(typedGroup, nameof(StatusRoot.ShadowAccountIPListEntries),
                    getter: () => typedGroup.ShadowAccountIPListEntries.Value,
                    setter: v => typedGroup.ShadowAccountIPListEntries.Update(v)), values);
                // Leaves as soon as the only property has been visited.
                return;
            }
        }

        /// <summary>
        /// Builds the same lens as VisitProperties, but only when the name matches. Any other name,
        /// or a group that is not a StatusRoot, does nothing and gives the caller no signal.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                switch (propertyName)
                {
                    case (nameof(StatusRoot.ShadowAccountIPListEntries)):
                        propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typedGroup, LensPropShapeKeyedCollection<StatusRoot, ShadowAccountIPListEntry, System.Guid>.Create(typedGroup, nameof(StatusRoot.ShadowAccountIPListEntries),
                            getter: () => typedGroup.ShadowAccountIPListEntries.Value,
                            setter: v => typedGroup.ShadowAccountIPListEntries.Update(v)), values);
                        return;
                }
            }
        }
    }
}
#pragma warning restore 649
#pragma warning restore 660,661
