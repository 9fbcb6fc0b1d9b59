/*
 * Provides the single shared dispatcher for RelayLinkStatusRoot groups. FindSubGroup returns null
 * for every name and EnumerateSubGroups yields nothing, which matches the empty GetSubGroups
 * result, so visitors stop descending there.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class RelayLinkStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One static instance serves every group because the dispatcher keeps no state.
        /// </summary>
        public static RelayLinkStatusRootVisitorDispatcher VisitorDispatcher { get; } = new RelayLinkStatusRootVisitorDispatcher();

        public (BlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, String group)
        {
            //RelayLinkStatusRoot type has no groups.
            return null;
        }

        public IEnumerable<(BlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
        {
            //RelayLinkStatusRoot type has no groups.
            yield break;
        }
    }
}
