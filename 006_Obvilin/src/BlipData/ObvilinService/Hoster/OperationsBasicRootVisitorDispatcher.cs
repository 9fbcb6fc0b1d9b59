/*
 * Exposes the fourteen values of an OperationsBasicRoot group to a property visitor. Each value is
 * wrapped in a lens whose getter reads the value's Value and whose setter calls its Update.
 * VisitProperties passes every lens to the visitor in one fixed sequence. VisitSpecificProperty
 * finds a single lens by name through a chain of string comparisons, each ending in return. Both
 * begin with an as cast, so a group of another type gets no visit and no error. The lens kind
 * follows the value type: strings, nullable bools, DateTime values visited as UTC, shaped records,
 * and string-keyed immutable dictionaries of shaped records. The group is a leaf, since sub-group
 * lookup returns null and enumeration yields an empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using System.Collections.Immutable;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Has no fields, so its results depend only on the arguments passed in.
    /// </summary>
    internal class OperationsBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// This is the single instance the dispatcher is reached through; the class holds no state,
        /// so extra instances would act the same.
        /// </summary>
        public static OperationsBasicRootVisitorDispatcher VisitorDispatcher { get; } = new OperationsBasicRootVisitorDispatcher();

        /// <summary>
        /// Returns null whatever name is asked for, so descending by path below this group stops
        /// here.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Because this is an iterator, the cast below runs only once enumeration begins, and the
        /// sequence is empty whether or not the group is an OperationsBasicRoot.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var typed = currentGroup as OperationsBasicRoot;
            if (typed != null)
            {
            }
            yield break;
        }

        /// <summary>
        /// Visits all fourteen properties in a fixed order; a visitor that reads or writes them together
        /// sees them in this sequence. When adding a property, add it here and in
        /// VisitSpecificProperty, or single-property access and bulk access will disagree.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // If the cast fails, no property is visited and the method returns normally, so a
            // group handed to the wrong dispatcher shows up only as missing properties.
            var typed = currentGroup as OperationsBasicRoot;
            if (typed != null)
            {
                // Each lens captures typed in its lambdas, so a visitor that reads or writes later
                // acts on the live group instance rather than on a value copied here.
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, typed, LensPropDateTimeUTC<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.LatestStartTime),
                    () => typed.LatestStartTime.Value,
                    (DateTime? v) => typed.LatestStartTime.Update(v)
                ), values);

                // Several values are plain strings; their setters take any string, including null,
                // and no check on content appears here before Update is called.
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SetupPhase),
                    () => typed.SetupPhase.Value,
                    (string v) => typed.SetupPhase.Update(v)
                ), values);

                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.OngoingUpgradeStatusID),
                    () => typed.OngoingUpgradeStatusID.Value,
                    (string v) => typed.OngoingUpgradeStatusID.Update(v)
                ), values);

                // The setter takes bool?, so a visitor can store null as well as true or false;
                // the other bool lenses and the DateTime lens take nullable values in the same
                // way.
                propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.RunningAsService),
                    () => typed.RunningAsService.Value,
                    (bool? v) => typed.RunningAsService.Update(v)
                ), values);

                propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.EngineStarted),
                    () => typed.EngineStarted.Value,
                    (bool? v) => typed.EngineStarted.Update(v)
                ), values);

                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.ActiveBlockingProvider),
                    () => typed.ActiveBlockingProvider.Value,
                    (string v) => typed.ActiveBlockingProvider.Update(v)
                ), values);

                // This is a keyed-collection lens: the value is an ImmutableDictionary from a
                // string key to AvailableBlockingProvider, and the setter hands the whole
                // dictionary to a single Update call.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typed, LensPropShapeKeyedCollection<OperationsBasicRoot, AvailableBlockingProvider, string>.Create(typed, nameof(OperationsBasicRoot.AvailableBlockingProviders),
                    () => typed.AvailableBlockingProviders.Value,
                    (ImmutableDictionary<string, AvailableBlockingProvider> v) => typed.AvailableBlockingProviders.Update(v)
                ), values);

                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SpecialModes),
                    () => typed.SpecialModes.Value,
                    (string v) => typed.SpecialModes.Update(v)
                ), values);

                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.DesiredAccountWideName),
                    () => typed.DesiredAccountWideName.Value,
                    (string v) => typed.DesiredAccountWideName.Update(v)
                ), values);

                propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.RDPSpecialDetectionAvailable),
                    () => typed.RDPSpecialDetectionAvailable.Value,
                    (bool? v) => typed.RDPSpecialDetectionAvailable.Update(v)
                ), values);

                // Same keyed-collection form as AvailableBlockingProviders, here holding
                // AvailableUpgradeOption records keyed by string.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typed, LensPropShapeKeyedCollection<OperationsBasicRoot, AvailableUpgradeOption, string>.Create(typed, nameof(OperationsBasicRoot.AvailableUpgradeOptions),
                    () => typed.AvailableUpgradeOptions.Value,
                    (ImmutableDictionary<string, AvailableUpgradeOption> v) => typed.AvailableUpgradeOptions.Update(v)
                ), values);

                // A shaped value gets a third delegate, a factory that calls
                // StartedUpgradeOption.CreateBlankSlate, so the visitor can obtain a fresh
                // instance of the right type without knowing how to build one.
                propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<OperationsBasicRoot, StartedUpgradeOption>.Create(typed, nameof(OperationsBasicRoot.StartedUpgradeOption),
                    () => typed.StartedUpgradeOption.Value,
                    (StartedUpgradeOption v) => typed.StartedUpgradeOption.Update(v),
                    () => StartedUpgradeOption.CreateBlankSlate()
                ), values);

                // Built like StartedUpgradeOption, with
                // AttemptedUpgradeOptionFailure.CreateBlankSlate as the factory.
                propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<OperationsBasicRoot, AttemptedUpgradeOptionFailure>.Create(typed, nameof(OperationsBasicRoot.AttemptedUpgradeOptionFailure),
                    () => typed.AttemptedUpgradeOptionFailure.Value,
                    (AttemptedUpgradeOptionFailure v) => typed.AttemptedUpgradeOptionFailure.Update(v),
                    () => AttemptedUpgradeOptionFailure.CreateBlankSlate()
                ), values);

                // SupportsUpgrading is last in the fixed order, so a visitor that works through
                // properties in sequence reaches it after the upgrade collection and both upgrade
                // shapes.
                propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SupportsUpgrading),
                    () => typed.SupportsUpgrading.Value,
                    (bool? v) => typed.SupportsUpgrading.Update(v)
                ), values);
            }
        }

        /// <summary>
        /// Looks up one property by exact, case-sensitive equality with its member name. For
        /// example, "SetupPhase" visits only the SetupPhase string lens, while "setupPhase", null
        /// or any unlisted name fails all fourteen tests and returns without a visit.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var typed = currentGroup as OperationsBasicRoot;
            if (typed != null)
            {
                // Each branch builds the same lens as its counterpart in VisitProperties; a change
                // to a getter, setter or factory must be made in both places to keep the two paths
                // consistent.
                if (propertyName == nameof(OperationsBasicRoot.LatestStartTime))
                {
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, typed, LensPropDateTimeUTC<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.LatestStartTime),
                        () => typed.LatestStartTime.Value,
                        (DateTime? v) => typed.LatestStartTime.Update(v)
                    ), values);
                    // Returning right after the visit skips the remaining comparisons, and because
                    // every tested name is distinct, at most one visitor call happens per
                    // invocation.
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.SetupPhase))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SetupPhase),
                        () => typed.SetupPhase.Value,
                        (string v) => typed.SetupPhase.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.OngoingUpgradeStatusID))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.OngoingUpgradeStatusID),
                        () => typed.OngoingUpgradeStatusID.Value,
                        (string v) => typed.OngoingUpgradeStatusID.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.RunningAsService))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.RunningAsService),
                        () => typed.RunningAsService.Value,
                        (bool? v) => typed.RunningAsService.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.EngineStarted))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.EngineStarted),
                        () => typed.EngineStarted.Value,
                        (bool? v) => typed.EngineStarted.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.ActiveBlockingProvider))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.ActiveBlockingProvider),
                        () => typed.ActiveBlockingProvider.Value,
                        (string v) => typed.ActiveBlockingProvider.Update(v)
                    ), values);
                    return;
                }

                // The setter accepts only a complete dictionary, so a change to a single provider
                // reaches the group as a replacement of the whole collection.
                if (propertyName == nameof(OperationsBasicRoot.AvailableBlockingProviders))
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typed, LensPropShapeKeyedCollection<OperationsBasicRoot, AvailableBlockingProvider, string>.Create(typed, nameof(OperationsBasicRoot.AvailableBlockingProviders),
                        () => typed.AvailableBlockingProviders.Value,
                        (ImmutableDictionary<string, AvailableBlockingProvider> v) => typed.AvailableBlockingProviders.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.SpecialModes))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SpecialModes),
                        () => typed.SpecialModes.Value,
                        (string v) => typed.SpecialModes.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.DesiredAccountWideName))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.DesiredAccountWideName),
                        () => typed.DesiredAccountWideName.Value,
                        (string v) => typed.DesiredAccountWideName.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.RDPSpecialDetectionAvailable))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.RDPSpecialDetectionAvailable),
                        () => typed.RDPSpecialDetectionAvailable.Value,
                        (bool? v) => typed.RDPSpecialDetectionAvailable.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.AvailableUpgradeOptions))
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, typed, LensPropShapeKeyedCollection<OperationsBasicRoot, AvailableUpgradeOption, string>.Create(typed, nameof(OperationsBasicRoot.AvailableUpgradeOptions),
                        () => typed.AvailableUpgradeOptions.Value,
                        (ImmutableDictionary<string, AvailableUpgradeOption> v) => typed.AvailableUpgradeOptions.Update(v)
                    ), values);
                    return;
                }

                // Shaped values keep their blank-slate factory on this path too, so the visitor
                // gets the same three delegates as in bulk access.
                if (propertyName == nameof(OperationsBasicRoot.StartedUpgradeOption))
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<OperationsBasicRoot, StartedUpgradeOption>.Create(typed, nameof(OperationsBasicRoot.StartedUpgradeOption),
                        () => typed.StartedUpgradeOption.Value,
                        (StartedUpgradeOption v) => typed.StartedUpgradeOption.Update(v),
                        () => StartedUpgradeOption.CreateBlankSlate()
                    ), values);
                    return;
                }

                if (propertyName == nameof(OperationsBasicRoot.AttemptedUpgradeOptionFailure))
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<OperationsBasicRoot, AttemptedUpgradeOptionFailure>.Create(typed, nameof(OperationsBasicRoot.AttemptedUpgradeOptionFailure),
                        () => typed.AttemptedUpgradeOptionFailure.Value,
                        (AttemptedUpgradeOptionFailure v) => typed.AttemptedUpgradeOptionFailure.Update(v),
                        () => AttemptedUpgradeOptionFailure.CreateBlankSlate()
                    ), values);
                    return;
                }

                // This is the last name in the chain; if it does not match either, control leaves
                // both if blocks and the method ends with no visit.
                if (propertyName == nameof(OperationsBasicRoot.SupportsUpgrading))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<OperationsBasicRoot>.Create(typed, nameof(OperationsBasicRoot.SupportsUpgrading),
                        () => typed.SupportsUpgrading.Value,
                        (bool? v) => typed.SupportsUpgrading.Update(v)
                    ), values);
                    return;
                }
            }
        }
    }
}
