/*
 * Describes a root data group whose only content is a collection of relay-connected servers keyed
 * by Guid. Child instances are declared to match the "RelayConnectedServer/#" pattern, and
 * RelayConnectedServer is the inner type. Traversal goes through a dispatcher that reports no
 * subgroups.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class RelayLinkStatusRoot : IBlipDataGroup, IBlipRootGroup
    {
        public BlipClientKeyedCollection<RelayConnectedServer, Guid> RelayConnectedServers { get; } = new BlipClientKeyedCollection<RelayConnectedServer, Guid>();
        IEnumerable<string> IBlipDataGroup.AllowedChildGroups() => new string[] {
            "RelayConnectedServer/#",
        };

        IEnumerable<string> IBlipDataGroup.AllowedChildInstanceGroups() => new string[] {
            "RelayConnectedServer/#",
        };

        /// <summary>
        /// Reports no fixed child groups, since the servers are held only in RelayConnectedServers.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.ChildGroups() => Array.Empty<IBlipDataGroup>();

        IEnumerable<Type> IBlipDataGroup.InnerTypes() => new Type[] {
            typeof(RelayConnectedServer),
        };

        /// <summary>
        /// A blank slate is a fresh root, whose RelayConnectedServers starts empty.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.PerformCreateBlankSlateChild()
        {
            return new RelayLinkStatusRoot();
        }

        bool IBlipDataGroup.ForceCreationByVisitor => false;

        /// <summary>
        /// Traversal goes to the shared RelayLinkStatusRootVisitorDispatcher instance, which finds
        /// and enumerates no subgroups.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher
            => RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
