/*
 * Provides the single shared dispatcher that RelayLinkStatusRoot uses. It resolves no subgroup by
 * name and enumerates none, so traversal stops at that root.
 */
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class RelayLinkStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static RelayLinkStatusRootVisitorDispatcher VisitorDispatcher { get; } = new RelayLinkStatusRootVisitorDispatcher();
        public (IBlipDataGroup nextGroup, IBlipDataGroupVisitorDispatcher nextGroupVisitor)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Returns null for every name, so no lookup goes below the root.
            return null;
        }

        public IEnumerable<(IBlipDataGroup nextGroup, IBlipDataGroupVisitorDispatcher nextGroupVisitor)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }
    }
}
