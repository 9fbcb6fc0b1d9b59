/*
 * Supplies a shared dispatcher for a group with no navigable subgroups: a lookup by name always
 * returns null, and enumeration yields nothing.
 */
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class OperationsBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static OperationsBasicRootVisitorDispatcher VisitorDispatcher { get; } = new OperationsBasicRootVisitorDispatcher();
        public (IBlipDataGroup nextGroup, IBlipDataGroupVisitorDispatcher nextGroupVisitor)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Null for every name and every currentGroup, so callers always get "not found".
            return null;
        }

        public IEnumerable<(IBlipDataGroup nextGroup, IBlipDataGroupVisitorDispatcher nextGroupVisitor)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }
    }
}
