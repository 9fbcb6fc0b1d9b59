/*
 * Dispatches visits for a GlobalBlockListInfoStatusRoot, which has one property and no subgroups.
 * Both visit methods wrap GlobalBlockListCandidates in a keyed-collection lens. The lens getter
 * reads the collection's Value, and its setter hands a new dictionary to Update, so the visitor
 * works on the live object. Groups of any other type are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    internal class GlobalBlockListInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static GlobalBlockListInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GlobalBlockListInfoStatusRootVisitorDispatcher();

        /// <summary>
        /// No subgroups exist, so every lookup returns null and enumeration yields nothing.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }

        public void VisitProperties(
            IBlipDataGroup currentGroup,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var currentObj = currentGroup as GlobalBlockListInfoStatusRoot;
            if (null != currentObj)
            {
                // The setter casts the incoming value to IReadOnlyDictionary<Guid,
                // GlobalBlockListCandidate>; a value of any other type throws InvalidCastException
                // before Update runs.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, currentObj, LensPropShapeKeyedCollection<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(currentObj, nameof(currentObj.GlobalBlockListCandidates), () => currentObj.GlobalBlockListCandidates.Value, v => currentObj.GlobalBlockListCandidates.Update((IReadOnlyDictionary<Guid, GlobalBlockListCandidate>)v)), values);
            }
        }

        public void VisitSpecificProperty(
            IBlipDataGroup currentGroup,
            string propertyName,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // A null group or a group of another type makes the cast yield null, which skips the
            // visit.
            var currentObj = currentGroup as GlobalBlockListInfoStatusRoot;
            if (null != currentObj)
            {
                // Only the exact, case-sensitive name GlobalBlockListCandidates triggers a visit;
                // any other name returns without calling the visitor.
                if (nameof(currentObj.GlobalBlockListCandidates) == propertyName)
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, currentObj, LensPropShapeKeyedCollection<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(currentObj, nameof(currentObj.GlobalBlockListCandidates), () => currentObj.GlobalBlockListCandidates.Value, v => currentObj.GlobalBlockListCandidates.Update((IReadOnlyDictionary<Guid, GlobalBlockListCandidate>)v)), values);
                }
            }
        }
    }
}
