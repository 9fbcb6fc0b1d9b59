/*
 * Supplies the shared dispatcher for walking an OperationsBasicRoot group's subgroups. That group
 * type holds none, so lookup by name and enumeration both come back empty, and any traversal ends
 * at this node.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class OperationsBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static OperationsBasicRootVisitorDispatcher VisitorDispatcher { get; } = new OperationsBasicRootVisitorDispatcher();

        public (BlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, String group)
        {
            //OperationsBasicRoot type has no groups.
            return null;
        }

        public IEnumerable<(BlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
        {
            //OperationsBasicRoot type has no groups.
            yield break;
        }
    }
}
