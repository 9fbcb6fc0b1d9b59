/*
 * Exposes a status group that holds two keyed collections to generic group-walking code through
 * IBlipDataGroup: continuous blocks keyed by string, and context observations keyed by long. The
 * interface members are explicit, so they can be reached only through the interface.
 * VisitorDispatcher hands traversal over to the matching dispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class ContinuousBlocksStatusRoot : IBlipDataGroup, IBlipDataRoot
    {
        public BlipClientKeyedCollection<ContinuousBlockInfo, string> ContinuousBlocks { get; }

        public BlipClientKeyedCollection<ContextObservationInfo, long> ContextObservationInfo { get; }

        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return StringTable.GetPropertyName(-1584583145);
            yield return StringTable.GetPropertyName(-1584582095);
        }

        /// <summary>
        /// Yields the same two names as GetPropertyNames, in the same order.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetGroupNames()
        {
            yield return StringTable.GetPropertyName(-1584583145);
            yield return StringTable.GetPropertyName(-1584582095);
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups()
        {
            // The two collections are reported as item types, not as child groups, so this yields
            // nothing.
            yield break;
        }

        IEnumerable<Type> IBlipDataGroup.GetItemGroupTypes()
        {
            yield return typeof(ContinuousBlockInfo);
            yield return typeof(ContextObservationInfo);
        }

        /// <summary>
        /// Returns a fresh instance whenever an empty group of this type is asked for.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateEmptyGroup()
        {
            return new ContinuousBlocksStatusRoot();
        }

        bool IBlipDataGroup.IsRootGroup()
        {
            return false;
        }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
