/*
 * Provides a stateless dispatcher that lets a property visitor reach the two collections of a
 * ContinuousBlocksStatusRoot without reflection. The dispatcher wraps each collection in a lens
 * made of a getter over Value and a setter through Update, then hands it to the visitor. The
 * visitor can therefore read a collection and replace it in the group. When the group passed in is
 * not a ContinuousBlocksStatusRoot, the visit methods return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    internal class ContinuousBlocksStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One shared instance is enough because the dispatcher keeps no state, and every
        /// ContinuousBlocksStatusRoot returns this same object.
        /// </summary>
        public static ContinuousBlocksStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ContinuousBlocksStatusRootVisitorDispatcher();

        /// <summary>
        /// The group has no subgroups, so every name lookup finds nothing and returns null.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            var __currentGroup = currentGroup as ContinuousBlocksStatusRoot;
            yield break;
        }
        /// <summary>
        /// Visits the string-keyed blocks collection first and the long-keyed observation
        /// collection second, which matches the order of BindingNames. The same values object is
        /// passed through to both visits.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var __currentGroup = currentGroup as ContinuousBlocksStatusRoot;
            if (__currentGroup == null)
                return;
            // The lambdas capture the cast group, so reads and writes through the lens go to that
            // group's collections at the moment they run.
            propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>(currentGroup,
                __currentGroup, LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>.Create(__currentGroup, StringTable.GetPropertyName(-1584583145),
                () => __currentGroup.ContinuousBlocks.Value,
                v => __currentGroup.ContinuousBlocks.Update(v)),
                values);

            propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, Int64>(currentGroup,
                __currentGroup, LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, Int64>.Create(__currentGroup, StringTable.GetPropertyName(-1584582095),
                () => __currentGroup.ContextObservationInfo.Value,
                v => __currentGroup.ContextObservationInfo.Update(v)),
                values);
        }
        /// <summary>
        /// Visits at most one property. It compares propertyName with each StringTable name in turn
        /// and returns after the first match, and a name that matches neither does nothing.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var __currentGroup = currentGroup as ContinuousBlocksStatusRoot;
            if (__currentGroup == null)
                return;
            // The comparison is an ordinal, case-sensitive string equality, so the name must match
            // the table entry exactly.
            if (propertyName == StringTable.GetPropertyName(-1584583145))
            {
                propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>(currentGroup,
                    __currentGroup, LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>.Create(__currentGroup, StringTable.GetPropertyName(-1584583145),
                    () => __currentGroup.ContinuousBlocks.Value,
                    v => __currentGroup.ContinuousBlocks.Update(v)),
                    values);
                return;
            }
            if (propertyName == StringTable.GetPropertyName(-1584582095))
            {
                propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, Int64>(currentGroup,
                    __currentGroup, LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, Int64>.Create(__currentGroup, StringTable.GetPropertyName(-1584582095),
                    () => __currentGroup.ContextObservationInfo.Value,
                    v => __currentGroup.ContextObservationInfo.Update(v)),
                    values);
                return;
            }
        }
    }
}
