/*
 * Routes a visitor from the StatusRoot group to its six child groups, pairing each child with the
 * dispatcher for its type. FindSubGroup resolves one child from its full path string.
 * EnumerateSubGroups yields all six children in a fixed order for a complete walk. StatusRoot has
 * no properties of its own here, so both property methods do nothing and all status data is
 * reached through the children.
 */
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.BlipData.Common;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System.Collections.Generic;

    internal class StatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared single instance; the class has no fields, so callers can reuse this one object
        /// freely.
        /// </summary>
        public static StatusRootVisitorDispatcher VisitorDispatcher { get; } = new StatusRootVisitorDispatcher();

        /// <summary>
        /// Matches the whole path, not just the last segment: "Root.Status.IPInfo" returns the
        /// IPInfo child, while "IPInfo" or a different casing falls through to null.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                if (group == "Root.Status.ContinuousBlocks")
                {
                    // Returns the child object together with its dispatcher, so the caller can
                    // keep descending without checking types itself.
                    return (typedGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status.GeoIPDatabaseStatus")
                {
                    return (typedGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status.RelayLink")
                {
                    return (typedGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status.IPInfo")
                {
                    return (typedGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status.GlobalBlockListInfo")
                {
                    return (typedGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status.ReloadInfo")
                {
                    return (typedGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);
                }
            }

            // Null also covers a currentGroup that is not a StatusRoot.
            return null;
        }

        /// <summary>
        /// Yields the children in the same order that FindSubGroup checks them; for a group of any
        /// other type the sequence is empty.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is StatusRoot typedGroup)
            {
                yield return (typedGroup.ContinuousBlocks, ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (typedGroup.GeoIPDatabaseStatus, GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (typedGroup.RelayLink, RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (typedGroup.IPInfo, IPInfoStatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (typedGroup.GlobalBlockListInfo, GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (typedGroup.ReloadInfo, ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher);
            }

            yield break;
        }

        /// <summary>
        /// Empty because StatusRoot exposes no properties of its own; a visitor must descend into
        /// the sub-groups to reach status values.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }

        /// <summary>
        /// Ignores every property name, for the same reason.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
    }
}
