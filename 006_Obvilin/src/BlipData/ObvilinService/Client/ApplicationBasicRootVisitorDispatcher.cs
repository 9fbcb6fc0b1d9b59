/*
 * Exposes the ApplicationBasicRoot group to a generic visitor through one shared dispatcher
 * instance. The dispatcher reports that the group has no subgroups. It passes each of the group's
 * four properties (three strings and one keyed collection of InitializationError) to a property
 * visitor as a lens. Each string lens reads through the group's typed property and writes through
 * its ValueHolder, looking the mutable value up by the same name the lens is labelled with.
 * VisitProperties walks every property in a fixed order, VisitSpecificProperty picks one by name,
 * and both do nothing when the group is not an ApplicationBasicRoot.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Linq;
using System;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// System used to visit a ApplicationBasicRoot.
    /// </summary>
    internal class ApplicationBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Gets singleton.
        /// </summary>
        public static ApplicationBasicRootVisitorDispatcher VisitorDispatcher { get; } = new ApplicationBasicRootVisitorDispatcher();
        /// <summary>
        /// Always returns null, whatever name is asked for, so a lookup never finds a child group
        /// under this one.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.ApplicationBasicRoot;
            // The array literal has no entries, so the Where filter has nothing to test and the
            // enumeration finishes without yielding anything, which agrees with FindSubGroup.
            foreach (var item in new (IHasGroupPath, IBlipDataGroupVisitorDispatcher)[]
            {
            }.Where(x => x != default))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Calls the visitor once per property, in a fixed order, and passes the values argument
        /// straight through to each call.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.ApplicationBasicRoot;
            // The as cast gives null for a group of any other type, and for a null group, so the
            // visit then does nothing instead of throwing.
            if (group != null)
            {
                // The getter is a closure that runs whenever the lens reads, so it sees the
                // current Version rather than a value captured here. The setter finds the mutable
                // string by the literal "Version", so that literal, the lens name and the matching
                // branch below are kept identical.
                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                    group, "Version",
                    getter: () => ((ApplicationBasicRoot)group).Version.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("Version").Update(v)),
                    values);

                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                    group, "Architecture",
                    getter: () => ((ApplicationBasicRoot)group).Architecture.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("Architecture").Update(v)),
                    values);

                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                    group, "ApplicationID",
                    getter: () => ((ApplicationBasicRoot)group).ApplicationID.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("ApplicationID").Update(v)),
                    values);

                // Unlike the string lenses, the keyed collection is fetched from the ValueHolder
                // at once while the arguments are evaluated. The lens is handed that collection
                // object, of InitializationError items keyed by string, rather than a getter.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<ApplicationBasicRoot, Obvilin.BlipData.Common.InitializationError, string>.Create(
                    group, "InitializationErrors",
                    keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.InitializationError, string>("InitializationErrors")),
                    values);

            }
        }

        /// <summary>
        /// Builds, for one named property, the same lens that VisitProperties builds. Names are
        /// compared with ordinal, case-sensitive equality, so "version" or an unknown name visits
        /// nothing.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.ApplicationBasicRoot;
            if (group != null)
            {
                if (propertyName == "Version")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                        group, "Version",
                        getter: () => ((ApplicationBasicRoot)group).Version.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("Version").Update(v)),
                        values);
                }
                else if (propertyName == "Architecture")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                        group, "Architecture",
                        getter: () => ((ApplicationBasicRoot)group).Architecture.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("Architecture").Update(v)),
                        values);
                }
                else if (propertyName == "ApplicationID")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<ApplicationBasicRoot>.Create(
                        group, "ApplicationID",
                        getter: () => ((ApplicationBasicRoot)group).ApplicationID.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("ApplicationID").Update(v)),
                        values);
                }
                else if (propertyName == "InitializationErrors")
                {
                    // This is the last branch. Any name not matched above falls through without
                    // calling the visitor.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<ApplicationBasicRoot, Obvilin.BlipData.Common.InitializationError, string>.Create(
                        group, "InitializationErrors",
                        keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.InitializationError, string>("InitializationErrors")),
                        values);
                }
            }
        }
    }
}
