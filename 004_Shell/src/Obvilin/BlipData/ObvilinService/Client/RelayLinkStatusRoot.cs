/*
 * Describes a status group whose single group field is a Guid-keyed collection of relay-connected
 * servers. It is linked to a visitor dispatcher that reports no subgroups.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public partial class RelayLinkStatusRoot : BlipDataGroup, ICollectionProvider
    {
        public BlipClientKeyedCollection<RelayConnectedServer, Guid> RelayConnectedServers
        {
            get;
        }

        IEnumerable<String> BlipDataGroup.GroupFieldPropertyNames()
        {
            // The same looked-up name is returned here and by EnumerateSettingNames, so the
            // collection field is also the group's only setting.
            yield return StringTable.Lookup(-274343120);
        }

        IEnumerable<String> BlipDataGroup.EnumerateSettingNames()
        {
            yield return StringTable.Lookup(-274343120);
        }

        IEnumerable<BlipDataGroup> BlipDataGroup.GetSubGroups()
        {
            return Array.Empty<BlipDataGroup>();
        }

        IEnumerable<Type> BlipDataGroup.IndexFieldDataTypes()
        {
            // Holds one entry, the element type of the one collection field.
            yield return typeof(RelayConnectedServer);
        }

        BlipDataGroup BlipDataGroup.CreateGroup()
        {
            return new RelayLinkStatusRoot();
        }

        Boolean BlipDataGroup.IsDynamic => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
