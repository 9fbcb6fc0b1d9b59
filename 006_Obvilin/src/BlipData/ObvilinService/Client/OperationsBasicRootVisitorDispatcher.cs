/*
 * Exposes the OperationsBasicRoot group to a generic visitor through one shared dispatcher
 * instance that reports no subgroups. It passes each of the group's fourteen properties to a
 * property visitor as a typed lens. The properties are one DateTime, five strings, four bools, two
 * keyed collections and two shape values, and each kind goes to its matching Visit method. Scalar
 * and shape lenses read through the group's typed properties and write through its ValueHolder by
 * property name, while keyed collections are taken from the ValueHolder when the lens is built.
 * VisitProperties walks all fourteen in a fixed order, and VisitSpecificProperty builds only the
 * one named.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Linq;
using System;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// System used to visit a OperationsBasicRoot.
    /// </summary>
    internal class OperationsBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Gets singleton.
        /// </summary>
        public static OperationsBasicRootVisitorDispatcher VisitorDispatcher { get; } = new OperationsBasicRootVisitorDispatcher();
        /// <summary>
        /// Always returns null for any name, so this group acts as a leaf: no name resolves to a
        /// child group or dispatcher.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }
        /// <summary>
        /// Yields nothing for any input, so a tree walk gets no children from this group, in line
        /// with FindSubGroup.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.OperationsBasicRoot;
            // With no entries, the Where filter that would drop default tuples has nothing to
            // test, and the loop body never runs.
            foreach (var item in new (IHasGroupPath, IBlipDataGroupVisitorDispatcher)[]
            {
            }.Where(x => x != default))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Visits every property in one fixed order with one visitor call each, and passes the
        /// values argument on unchanged to every call alongside the lens.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.OperationsBasicRoot;
            // Any group that is not an OperationsBasicRoot, null included, makes the as cast
            // return null, and the method then returns without visiting anything.
            if (group != null)
            {
                // The getter is a closure evaluated on each read, so later changes to
                // LatestStartTime are seen. The setter writes the DateTime? value found by the
                // literal name, which must match the name given to the lens.
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<OperationsBasicRoot>.Create(
                    group, "LatestStartTime",
                    getter: () => ((OperationsBasicRoot)group).LatestStartTime.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<DateTime?>("LatestStartTime").Update(v)),
                    values);

                // Every string lens follows one pattern: it reads the typed property's Value and
                // writes by calling Update on the mutable string fetched under the same name.
                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                    group, "SetupPhase",
                    getter: () => ((OperationsBasicRoot)group).SetupPhase.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("SetupPhase").Update(v)),
                    values);

                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                    group, "OngoingUpgradeStatusID",
                    getter: () => ((OperationsBasicRoot)group).OngoingUpgradeStatusID.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("OngoingUpgradeStatusID").Update(v)),
                    values);

                // The mutable value is requested as bool? rather than bool, which is the nullable
                // form every bool property in this dispatcher uses.
                propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                    group, "RunningAsService",
                    getter: () => ((OperationsBasicRoot)group).RunningAsService.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("RunningAsService").Update(v)),
                    values);

                // Built the same way as RunningAsService, but it reads and writes its own entry
                // under the name "EngineStarted".
                propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                    group, "EngineStarted",
                    getter: () => ((OperationsBasicRoot)group).EngineStarted.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("EngineStarted").Update(v)),
                    values);

                // A single string, visited separately from the AvailableBlockingProviders
                // collection that comes next; nothing in this dispatcher links the two.
                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                    group, "ActiveBlockingProvider",
                    getter: () => ((OperationsBasicRoot)group).ActiveBlockingProvider.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("ActiveBlockingProvider").Update(v)),
                    values);

                // The keyed collection of AvailableBlockingProvider items, keyed by string, is
                // fetched from the ValueHolder immediately while the arguments are evaluated. The
                // lens receives that collection object instead of a deferred getter.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableBlockingProvider, string>.Create(
                    group, "AvailableBlockingProviders",
                    keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.AvailableBlockingProvider, string>("AvailableBlockingProviders")),
                    values);

                // SpecialModes is carried as one string, not as a collection, so it uses the plain
                // string lens.
                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                    group, "SpecialModes",
                    getter: () => ((OperationsBasicRoot)group).SpecialModes.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("SpecialModes").Update(v)),
                    values);

                // The literal "DesiredAccountWideName" appears twice here and twice in
                // VisitSpecificProperty, and all four occurrences must agree so that reads, writes
                // and lookup by name refer to the same property.
                propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                    group, "DesiredAccountWideName",
                    getter: () => ((OperationsBasicRoot)group).DesiredAccountWideName.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("DesiredAccountWideName").Update(v)),
                    values);

                // Another bool? lens. Its value comes only from the RDPSpecialDetectionAvailable
                // property of this group and is not derived here.
                propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                    group, "RDPSpecialDetectionAvailable",
                    getter: () => ((OperationsBasicRoot)group).RDPSpecialDetectionAvailable.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("RDPSpecialDetectionAvailable").Update(v)),
                    values);

                // This is the second keyed collection: AvailableUpgradeOption items keyed by
                // string, fetched eagerly in the same way as AvailableBlockingProviders.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableUpgradeOption, string>.Create(
                    group, "AvailableUpgradeOptions",
                    keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.AvailableUpgradeOption, string>("AvailableUpgradeOptions")),
                    values);

                // Shape lenses add getResetValue, a lambda that runs only when the lens invokes
                // it, not when the lens is built. At that point it returns
                // StartedUpgradeOption.CreateBlankSlate().
                propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.StartedUpgradeOption>.Create(
                    group, "StartedUpgradeOption",
                    getter: () => ((OperationsBasicRoot)group).StartedUpgradeOption.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<Obvilin.BlipData.Common.StartedUpgradeOption>("StartedUpgradeOption").Update(v),
                    getResetValue: () => Obvilin.BlipData.Common.StartedUpgradeOption.CreateBlankSlate()),
                    values);

                // Same shape pattern, but the reset lambda calls
                // AttemptedUpgradeOptionFailure.CreateBlankSlate(), so each shape resets to a
                // blank value of its own type.
                propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>.Create(
                    group, "AttemptedUpgradeOptionFailure",
                    getter: () => ((OperationsBasicRoot)group).AttemptedUpgradeOptionFailure.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>("AttemptedUpgradeOptionFailure").Update(v),
                    getResetValue: () => Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure.CreateBlankSlate()),
                    values);

                // The last property in the fixed visiting order, handled by the same bool? lens
                // pattern as the other bools.
                propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                    group, "SupportsUpgrading",
                    getter: () => ((OperationsBasicRoot)group).SupportsUpgrading.Value,
                    setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("SupportsUpgrading").Update(v)),
                    values);

            }
        }

        /// <summary>
        /// Visits a single property chosen by name, using the same lens VisitProperties would build
        /// for it. An unknown name or a group of another type visits nothing. For example,
        /// "EngineStarted" reaches the fifth branch and makes one VisitBoolProperty call.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var group = currentGroup as Obvilin.BlipData.ObvilinService.Client.OperationsBasicRoot;
            // As in VisitProperties, a failed cast skips every branch, so a wrong group type is
            // ignored rather than reported.
            if (group != null)
            {
                // The chain tests names in the order VisitProperties visits them, so
                // "SupportsUpgrading" is matched only after fourteen ordinal, case-sensitive
                // comparisons.
                if (propertyName == "LatestStartTime")
                {
                    // Identical to the LatestStartTime lens in VisitProperties. A change to either
                    // copy has to be repeated in the other.
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<OperationsBasicRoot>.Create(
                        group, "LatestStartTime",
                        getter: () => ((OperationsBasicRoot)group).LatestStartTime.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<DateTime?>("LatestStartTime").Update(v)),
                        values);
                }
                else if (propertyName == "SetupPhase")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                        group, "SetupPhase",
                        getter: () => ((OperationsBasicRoot)group).SetupPhase.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("SetupPhase").Update(v)),
                        values);
                }
                else if (propertyName == "OngoingUpgradeStatusID")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                        group, "OngoingUpgradeStatusID",
                        getter: () => ((OperationsBasicRoot)group).OngoingUpgradeStatusID.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("OngoingUpgradeStatusID").Update(v)),
                        values);
                }
                else if (propertyName == "RunningAsService")
                {
                    // Same bool? write path as in VisitProperties, so a value set through this
                    // lens and one set through the full visit reach the same entry.
                    propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                        group, "RunningAsService",
                        getter: () => ((OperationsBasicRoot)group).RunningAsService.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("RunningAsService").Update(v)),
                        values);
                }
                else if (propertyName == "EngineStarted")
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                        group, "EngineStarted",
                        getter: () => ((OperationsBasicRoot)group).EngineStarted.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("EngineStarted").Update(v)),
                        values);
                }
                else if (propertyName == "ActiveBlockingProvider")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                        group, "ActiveBlockingProvider",
                        getter: () => ((OperationsBasicRoot)group).ActiveBlockingProvider.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("ActiveBlockingProvider").Update(v)),
                        values);
                }
                else if (propertyName == "AvailableBlockingProviders")
                {
                    // The collection is fetched from the ValueHolder only when this branch is
                    // taken, so other names never touch it.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableBlockingProvider, string>.Create(
                        group, "AvailableBlockingProviders",
                        keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.AvailableBlockingProvider, string>("AvailableBlockingProviders")),
                        values);
                }
                else if (propertyName == "SpecialModes")
                {
                    // Matches only the exact text "SpecialModes"; the comparison ignores neither
                    // case nor surrounding whitespace.
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                        group, "SpecialModes",
                        getter: () => ((OperationsBasicRoot)group).SpecialModes.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("SpecialModes").Update(v)),
                        values);
                }
                else if (propertyName == "DesiredAccountWideName")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<OperationsBasicRoot>.Create(
                        group, "DesiredAccountWideName",
                        getter: () => ((OperationsBasicRoot)group).DesiredAccountWideName.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<string>("DesiredAccountWideName").Update(v)),
                        values);
                }
                else if (propertyName == "RDPSpecialDetectionAvailable")
                {
                    // The name here must stay spelled exactly as in the Create call and in
                    // GetMutableValue, or a lookup by name would miss this branch.
                    propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                        group, "RDPSpecialDetectionAvailable",
                        getter: () => ((OperationsBasicRoot)group).RDPSpecialDetectionAvailable.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("RDPSpecialDetectionAvailable").Update(v)),
                        values);
                }
                else if (propertyName == "AvailableUpgradeOptions")
                {
                    // Same eager collection fetch as AvailableBlockingProviders, with
                    // AvailableUpgradeOption items keyed by string.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, group, LensPropShapeKeyedCollectionIncrementalUpdates<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableUpgradeOption, string>.Create(
                        group, "AvailableUpgradeOptions",
                        keyedCollection: ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.AvailableUpgradeOption, string>("AvailableUpgradeOptions")),
                        values);
                }
                else if (propertyName == "StartedUpgradeOption")
                {
                    // The reset lambda is rebuilt with the lens on every call here, and
                    // CreateBlankSlate runs only if the visitor asks the lens for a reset value.
                    propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.StartedUpgradeOption>.Create(
                        group, "StartedUpgradeOption",
                        getter: () => ((OperationsBasicRoot)group).StartedUpgradeOption.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<Obvilin.BlipData.Common.StartedUpgradeOption>("StartedUpgradeOption").Update(v),
                        getResetValue: () => Obvilin.BlipData.Common.StartedUpgradeOption.CreateBlankSlate()),
                        values);
                }
                else if (propertyName == "AttemptedUpgradeOptionFailure")
                {
                    // Uses the AttemptedUpgradeOptionFailure blank slate for resets, kept apart
                    // from the StartedUpgradeOption branch above.
                    propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>.Create(
                        group, "AttemptedUpgradeOptionFailure",
                        getter: () => ((OperationsBasicRoot)group).AttemptedUpgradeOptionFailure.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>("AttemptedUpgradeOptionFailure").Update(v),
                        getResetValue: () => Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure.CreateBlankSlate()),
                        values);
                }
                else if (propertyName == "SupportsUpgrading")
                {
                    // The final branch. A name matching none of the fourteen ends the method with
                    // no visitor call.
                    propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<OperationsBasicRoot>.Create(
                        group, "SupportsUpgrading",
                        getter: () => ((OperationsBasicRoot)group).SupportsUpgrading.Value,
                        setter: v => ((ValueHolder)((IHasValueHolder)group).ValueHolder).GetMutableValue<bool?>("SupportsUpgrading").Update(v)),
                        values);
                }
            }
        }
    }
}
