/*
 * Acts as the dispatcher for ContinuousBlocksStatusRoot. It resolves no sub-group by name and
 * enumerates none, whatever group is passed in, so a traversal that goes through it stops at this
 * level.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class ContinuousBlocksStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The dispatcher keeps no state, so this one instance is shared by every caller.
        /// </summary>
        public static ContinuousBlocksStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ContinuousBlocksStatusRootVisitorDispatcher();

        public (IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitFilter)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        public IEnumerable<(IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitFilter)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is ContinuousBlocksStatusRoot root)
            {
            }
            yield break;
        }
    }
}
