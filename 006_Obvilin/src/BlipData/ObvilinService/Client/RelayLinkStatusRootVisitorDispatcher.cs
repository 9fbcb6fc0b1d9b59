/*
 * Exposes a RelayLinkStatusRoot model to the blip-data visitor framework; its only property is the
 * RelayConnectedServers collection, and it has no sub-groups. Both VisitProperties and
 * VisitSpecificProperty fetch that collection from the model's value holder, wrap it in an
 * incremental-update lens and pass it to the property visitor.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Obvilin.Protocol.Model;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using Obvilin.BlipData.Common;

    internal class RelayLinkStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static RelayLinkStatusRootVisitorDispatcher VisitorDispatcher { get; } = new RelayLinkStatusRootVisitorDispatcher();

        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            // Returns null for every name: no sub-groups exist under this root.
            return null;
        }

        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var model = (currentGroup as RelayLinkStatusRoot)!;

            // Yields an empty sequence of child groups.
            yield break;
        }

        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as RelayLinkStatusRoot;
            // Groups of any other type return before any visit.
            if (model == null)
            {
                return;
            }

            {
                // Items are RelayConnectedServer entries keyed by System.Guid, and the collection
                // is fetched under the property's own name.
                var lens = LensPropShapeKeyedCollectionIncrementalUpdates<RelayLinkStatusRoot, RelayConnectedServer, System.Guid>.Create(model, nameof(RelayLinkStatusRoot.RelayConnectedServers),
                    ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<RelayConnectedServer, System.Guid>(nameof(RelayLinkStatusRoot.RelayConnectedServers)));
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
            }

            return;
        }

        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as RelayLinkStatusRoot;
            if (model == null)
            {
                return;
            }

            // Only "RelayConnectedServers" leads to a visit; any other name, including one that
            // differs only in case, does nothing.
            switch (propertyName)
            {
                case nameof(model.RelayConnectedServers):
                    {
                        var lens = LensPropShapeKeyedCollectionIncrementalUpdates<RelayLinkStatusRoot, RelayConnectedServer, System.Guid>.Create(model, nameof(RelayLinkStatusRoot.RelayConnectedServers),
                            ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<RelayConnectedServer, System.Guid>(nameof(RelayLinkStatusRoot.RelayConnectedServers)));
                        propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
                    }

                    break;
            }

            return;
        }
    }
}
