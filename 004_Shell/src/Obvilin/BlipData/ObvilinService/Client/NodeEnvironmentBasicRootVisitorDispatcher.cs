/*
 * Dispatcher for NodeEnvironmentBasicRoot groups. It reports no subgroups: FindSubGroup returns
 * null for any name and EnumerateSubGroups yields nothing. A single shared instance is exposed
 * statically, and that is the instance the group's VisitorDispatcher property returns.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;


namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class 
        NodeEnvironmentBasicRootVisitorDispatcher
        : IBlipDataGroupVisitorDispatcher
    {
        public NodeEnvironmentBasicRootVisitorDispatcher()
        {
        }

        /// <summary>
        /// The class has no instance fields, so this one instance is shared by every group.
        /// </summary>
        public static
        NodeEnvironmentBasicRootVisitorDispatcher
        VisitorDispatcher
        {
            get;
        }
            = new NodeEnvironmentBasicRootVisitorDispatcher();

        public
        (BlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher subGroupVisitorDispatcher)?
        FindSubGroup(BlipDataGroup currentGroup, string group)
        {
            // Returns null for every name, ConnectedTags included.
            return null;
        }

        public
        IEnumerable<(BlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher subGroupVisitorDispatcher)>
        EnumerateSubGroups(BlipDataGroup currentGroup)
        {
            // Always yields an empty sequence.
            yield break;
        }
    } // NodeEnvironmentBasicRootVisitorDispatcher
} // Obvilin.BlipData.ObvilinService.Client
