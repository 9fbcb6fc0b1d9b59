/*
 * Describes a data group that holds one keyed collection of RelayConnectedServer items keyed by
 * Guid, together with a stateless dispatcher that lets a property visitor reach that collection.
 * The group reports no nested subgroups, so visiting goes straight to its properties. The
 * dispatcher checks the group's type, then gives the visitor a lens. The lens getter reads the
 * collection's Value, and its setter passes a new value to Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// A visitor dispatcher for RelayLinkStatusRoot
    /// </summary>
    internal class RelayLinkStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One shared instance; the dispatcher keeps no state, so every RelayLinkStatusRoot returns
        /// this same object from its VisitorDispatcher property.
        /// </summary>
        public static RelayLinkStatusRootVisitorDispatcher VisitorDispatcher { get; } = new RelayLinkStatusRootVisitorDispatcher();

        public (IBlipDataGroup SubGroup, IBlipDataGroupVisitorDispatcher SubGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // The group has no nested subgroups, so a lookup by any name yields null.
            return null;
        }

        public IEnumerable<(IBlipDataGroup SubGroup, IBlipDataGroupVisitorDispatcher VisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // Yields an empty sequence, so callers walking subgroups stop at this group.
            yield break;
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            
            // Groups of any other type are skipped, and the visitor receives no call.
            if (currentGroup is RelayLinkStatusRoot group0)
            {
                propertyVisitor.VisitShapeKeyedCollectionProperty<RelayLinkStatusRoot, RelayConnectedServer, Guid>(currentGroup, group0, LensPropShapeKeyedCollection<RelayLinkStatusRoot, RelayConnectedServer, Guid>.Create(group0, nameof(RelayLinkStatusRoot.RelayConnectedServers), () => group0.RelayConnectedServers.Value, v => group0.RelayConnectedServers.Update(v)),
                    values);
            }
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is RelayLinkStatusRoot group0)
            {
                // The string comparison is ordinal and case-sensitive, so any other spelling of
                // the name is ignored and nothing is visited.
                if (propertyName == nameof(RelayLinkStatusRoot.RelayConnectedServers))
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<RelayLinkStatusRoot, RelayConnectedServer, Guid>(currentGroup, group0, LensPropShapeKeyedCollection<RelayLinkStatusRoot, RelayConnectedServer, Guid>.Create(group0, nameof(RelayLinkStatusRoot.RelayConnectedServers), () => group0.RelayConnectedServers.Value, v => group0.RelayConnectedServers.Update(v)),
                        values);
                }
            }
        }
    }

    /// <summary>
    /// A attribute shape class for RelayLinkStatusRoot
    /// </summary>
    public class RelayLinkStatusRoot : IBlipDataGroup
    {
        public Obvilin.Service.Shared.BlipData.BlipHostedKeyedCollection<RelayConnectedServer, Guid> RelayConnectedServers { get; } = null!;
        /// <summary>
        /// The same name appears both as a property name and as a group name; the dispatcher above
        /// handles it only as a keyed-collection property.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return "RelayConnectedServers";
        }
        IEnumerable<string> IBlipDataGroup.GetGroupNames()
        {
            yield return "RelayConnectedServers";
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }
        IEnumerable<Type> IBlipDataGroup.GetKeyedCollectionItemTypes()
        {
            yield return typeof(RelayConnectedServer);
        }
        IBlipDataGroup IBlipDataGroup.CreateNewGroup()
        {
            // Returns a new, separate instance; nothing from this instance is carried over to it.
            return new RelayLinkStatusRoot();
        }
        bool IBlipDataGroup.CanBranch => false;
        /// <summary>
        /// The visitor dispatcher of this model class
        /// </summary>
        public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher;
    }

}
