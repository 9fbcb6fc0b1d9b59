/*
 * Exposes the properties of an OperationsBasicRoot group to a generic property visitor, so outside
 * code can read and write each value through getter and setter lenses without knowing the concrete
 * type. One shared instance is kept in VisitorDispatcher. VisitProperties walks all fifteen root
 * properties in a fixed order. VisitSpecificProperty picks one of them by exact name and builds
 * the same lens for it. Every method first checks that the group is an OperationsBasicRoot, and
 * does nothing otherwise. Sub-group lookup and enumeration never return anything, so to callers
 * this root is a leaf with properties only.
 */
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Implements the dispatcher contract for OperationsBasicRoot. It holds no instance fields, so
    /// every result depends only on the group and visitor passed into each call.
    /// </summary>
    internal class OperationsBasicRootVisitorDispatcher
        : Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// A single instance created once by the static initializer. Because the class keeps no
        /// per-instance state, callers can reuse this one object for any number of groups and
        /// visits.
        /// </summary>
        public static OperationsBasicRootVisitorDispatcher VisitorDispatcher { get; }
            = new OperationsBasicRootVisitorDispatcher();

        /// <summary>
        /// Always returns null, whatever name is asked for, so looking up any child group under
        /// this root finds nothing. Neither parameter is read.
        /// </summary>
        public (IBlipDataGroup, Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. When it is
        /// enumerated, it ends without yielding in both the root case and the non-root case, so
        /// callers always get an empty sequence, never null.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // The cast result only selects an early yield break. Both paths produce the same empty
            // sequence.
            var rootGroup = currentGroup as OperationsBasicRoot;
            if (rootGroup != null)
            {
                yield break;
            }
        }

        /// <summary>
        /// Sends each of the fifteen root properties to the visitor, one call apiece, in the order
        /// below. Each call builds a fresh lens from the property name plus a getter and setter
        /// that close over rootGroup. The visitor also receives currentGroup and rootGroup, which
        /// are the same object typed once as the interface and once as the concrete class, and gets
        /// values unchanged.
        /// </summary>
        public void VisitProperties(
                IBlipDataGroup currentGroup,
                Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The as cast gives null for a null group or for any other group type. In that case
            // the whole body is skipped, so mismatched input is ignored rather than raising an
            // exception.
            var rootGroup = currentGroup as OperationsBasicRoot;
            if (rootGroup != null)
            {
                // The getter reads LatestStartTime.Value only when the lens invokes it, not while
                // the lens is built, so the visitor sees the value current at read time. Writes go
                // through Update(v) on the existing property holder instead of replacing the
                // holder.
                propertyVisitor.VisitDateTimeUTCProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropDateTimeUTC<OperationsBasicRoot>.Create(
                        rootGroup,
                        "LatestStartTime",
                        getter: () => rootGroup.LatestStartTime.Value,
                        setter: v => rootGroup.LatestStartTime.Update(v)),
                    values: values);
                // String properties use LensPropString with VisitStringProperty. The name literal
                // is the key the visitor sees, and it must match the literal tested in
                // VisitSpecificProperty for the same property.
                propertyVisitor.VisitStringProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                        rootGroup,
                        "SetupPhase",
                        getter: () => rootGroup.SetupPhase.Value,
                        setter: v => rootGroup.SetupPhase.Update(v)),
                    values: values);
                // Same string pattern. The getter and setter touch only OngoingUpgradeStatusID, so
                // each lens reads and writes exactly one property of the root.
                propertyVisitor.VisitStringProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                        rootGroup,
                        "OngoingUpgradeStatusID",
                        getter: () => rootGroup.OngoingUpgradeStatusID.Value,
                        setter: v => rootGroup.OngoingUpgradeStatusID.Update(v)),
                    values: values);
                // Bool properties follow the same pattern with LensPropBool and VisitBoolProperty.
                propertyVisitor.VisitBoolProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                        rootGroup,
                        "RunningAsService",
                        getter: () => rootGroup.RunningAsService.Value,
                        setter: v => rootGroup.RunningAsService.Update(v)),
                    values: values);
                propertyVisitor.VisitBoolProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                        rootGroup,
                        "EngineStarted",
                        getter: () => rootGroup.EngineStarted.Value,
                        setter: v => rootGroup.EngineStarted.Update(v)),
                    values: values);
                // A single string value, kept separate from the AvailableBlockingProviders
                // collection visited next. Each is read and written through its own lens.
                propertyVisitor.VisitStringProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                        rootGroup,
                        "ActiveBlockingProvider",
                        getter: () => rootGroup.ActiveBlockingProvider.Value,
                        setter: v => rootGroup.ActiveBlockingProvider.Update(v)),
                    values: values);
                // A collection of AvailableBlockingProvider items. The lens type takes the owner
                // type, the element type and string, and its getter and setter move the whole
                // collection value at once rather than single items.
                propertyVisitor.VisitShapeKeyedCollectionProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropShapeKeyedCollection<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableBlockingProvider, string>.Create(
                        rootGroup,
                        "AvailableBlockingProviders",
                        getter: () => rootGroup.AvailableBlockingProviders.Value,
                        setter: v => rootGroup.AvailableBlockingProviders.Update(v)),
                    values: values);
                // Another plain string property, handled exactly like SetupPhase.
                propertyVisitor.VisitStringProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                        rootGroup,
                        "SpecialModes",
                        getter: () => rootGroup.SpecialModes.Value,
                        setter: v => rootGroup.SpecialModes.Update(v)),
                    values: values);
                propertyVisitor.VisitStringProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                        rootGroup,
                        "DesiredAccountWideName",
                        getter: () => rootGroup.DesiredAccountWideName.Value,
                        setter: v => rootGroup.DesiredAccountWideName.Update(v)),
                    values: values);
                // A bool property, visited with the same lens shape as RunningAsService.
                propertyVisitor.VisitBoolProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                        rootGroup,
                        "RDPSpecialDetectionAvailable",
                        getter: () => rootGroup.RDPSpecialDetectionAvailable.Value,
                        setter: v => rootGroup.RDPSpecialDetectionAvailable.Update(v)),
                    values: values);
                // A second keyed collection, with AvailableUpgradeOption as the element type. Its
                // lens is built like the one for AvailableBlockingProviders.
                propertyVisitor.VisitShapeKeyedCollectionProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropShapeKeyedCollection<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableUpgradeOption, string>.Create(
                        rootGroup,
                        "AvailableUpgradeOptions",
                        getter: () => rootGroup.AvailableUpgradeOptions.Value,
                        setter: v => rootGroup.AvailableUpgradeOptions.Update(v)),
                    values: values);
                // Shape properties also take a fallback factory. It is handed over as a lambda, so
                // CreateBlankSlate runs only if and when the lens invokes it, not on every visit.
                propertyVisitor.VisitShapeProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.StartedUpgradeOption>.Create(
                        rootGroup,
                        "StartedUpgradeOption",
                        getter: () => rootGroup.StartedUpgradeOption.Value,
                        setter: v => rootGroup.StartedUpgradeOption.Update(v),
                        fallback: () => Obvilin.BlipData.Common.StartedUpgradeOption.CreateBlankSlate()),
                    values: values);
                // Same shape pattern, with AttemptedUpgradeOptionFailure supplying its own
                // blank-slate factory.
                propertyVisitor.VisitShapeProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>.Create(
                        rootGroup,
                        "AttemptedUpgradeOptionFailure",
                        getter: () => rootGroup.AttemptedUpgradeOptionFailure.Value,
                        setter: v => rootGroup.AttemptedUpgradeOptionFailure.Update(v),
                        fallback: () => Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure.CreateBlankSlate()),
                    values: values);
                // Same shape pattern for PreviousUpgradeResult. Each shape lens gets the factory
                // of its own type, never one shared across properties.
                propertyVisitor.VisitShapeProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.PreviousUpgradeResult>.Create(
                        rootGroup,
                        "PreviousUpgradeResult",
                        getter: () => rootGroup.PreviousUpgradeResult.Value,
                        setter: v => rootGroup.PreviousUpgradeResult.Update(v),
                        fallback: () => Obvilin.BlipData.Common.PreviousUpgradeResult.CreateBlankSlate()),
                    values: values);
                // This is the last property visited. Adding a new root property means adding a
                // call here and a matching branch in VisitSpecificProperty, with the same name
                // literal and the same lens.
                propertyVisitor.VisitBoolProperty(
                    currentGroup,
                    rootGroup,
                    Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                        rootGroup,
                        "SupportsUpgrading",
                        getter: () => rootGroup.SupportsUpgrading.Value,
                        setter: v => rootGroup.SupportsUpgrading.Update(v)),
                    values: values);
            }
        }

        /// <summary>
        /// Visits a single property chosen by name, building the same lens that VisitProperties
        /// builds for it. Matching uses C# string ==, which is exact and case-sensitive:
        /// "SetupPhase" matches, but "setupphase" does not. An unknown name or a null name matches
        /// no branch, and the method returns without calling the visitor. The same happens when the
        /// group is not an OperationsBasicRoot.
        /// </summary>
        public void VisitSpecificProperty(
                IBlipDataGroup currentGroup,
                string propertyName,
                Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // Same type check as in VisitProperties. A null or foreign group skips every branch.
            var rootGroup = currentGroup as OperationsBasicRoot;
            if (rootGroup != null)
            {
                // Branches are tried top to bottom and share no state, so their order changes only
                // how many comparisons run, not the result. For example, "SupportsUpgrading" is
                // reached only after fourteen failed comparisons.
                if (propertyName == "LatestStartTime")
                {
                    propertyVisitor.VisitDateTimeUTCProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropDateTimeUTC<OperationsBasicRoot>.Create(
                            rootGroup,
                            "LatestStartTime",
                            getter: () => rootGroup.LatestStartTime.Value,
                            setter: v => rootGroup.LatestStartTime.Update(v)),
                        values: values);
                    // Each branch returns right after its one visit, so at most one property is
                    // visited per call, even though the following else-if chain would also stop
                    // here.
                    return;
                }
                else if (propertyName == "SetupPhase")
                {
                    // The lens built here is identical to the SetupPhase lens in VisitProperties.
                    // The two must be changed together or the two methods will expose the property
                    // differently.
                    propertyVisitor.VisitStringProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                            rootGroup,
                            "SetupPhase",
                            getter: () => rootGroup.SetupPhase.Value,
                            setter: v => rootGroup.SetupPhase.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "OngoingUpgradeStatusID")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                            rootGroup,
                            "OngoingUpgradeStatusID",
                            getter: () => rootGroup.OngoingUpgradeStatusID.Value,
                            setter: v => rootGroup.OngoingUpgradeStatusID.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "RunningAsService")
                {
                    propertyVisitor.VisitBoolProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                            rootGroup,
                            "RunningAsService",
                            getter: () => rootGroup.RunningAsService.Value,
                            setter: v => rootGroup.RunningAsService.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "EngineStarted")
                {
                    propertyVisitor.VisitBoolProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                            rootGroup,
                            "EngineStarted",
                            getter: () => rootGroup.EngineStarted.Value,
                            setter: v => rootGroup.EngineStarted.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "ActiveBlockingProvider")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                            rootGroup,
                            "ActiveBlockingProvider",
                            getter: () => rootGroup.ActiveBlockingProvider.Value,
                            setter: v => rootGroup.ActiveBlockingProvider.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "AvailableBlockingProviders")
                {
                    // The keyed collection is passed whole, as in VisitProperties. Selecting it by
                    // name does not narrow the visit to a single item.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropShapeKeyedCollection<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableBlockingProvider, string>.Create(
                            rootGroup,
                            "AvailableBlockingProviders",
                            getter: () => rootGroup.AvailableBlockingProviders.Value,
                            setter: v => rootGroup.AvailableBlockingProviders.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "SpecialModes")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                            rootGroup,
                            "SpecialModes",
                            getter: () => rootGroup.SpecialModes.Value,
                            setter: v => rootGroup.SpecialModes.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "DesiredAccountWideName")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropString<OperationsBasicRoot>.Create(
                            rootGroup,
                            "DesiredAccountWideName",
                            getter: () => rootGroup.DesiredAccountWideName.Value,
                            setter: v => rootGroup.DesiredAccountWideName.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "RDPSpecialDetectionAvailable")
                {
                    propertyVisitor.VisitBoolProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                            rootGroup,
                            "RDPSpecialDetectionAvailable",
                            getter: () => rootGroup.RDPSpecialDetectionAvailable.Value,
                            setter: v => rootGroup.RDPSpecialDetectionAvailable.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "AvailableUpgradeOptions")
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropShapeKeyedCollection<OperationsBasicRoot, Obvilin.BlipData.Common.AvailableUpgradeOption, string>.Create(
                            rootGroup,
                            "AvailableUpgradeOptions",
                            getter: () => rootGroup.AvailableUpgradeOptions.Value,
                            setter: v => rootGroup.AvailableUpgradeOptions.Update(v)),
                        values: values);
                    return;
                }
                else if (propertyName == "StartedUpgradeOption")
                {
                    // The fallback factory is passed here too. A caller visiting only
                    // StartedUpgradeOption gets the same blank-slate behavior as one walking every
                    // property.
                    propertyVisitor.VisitShapeProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.StartedUpgradeOption>.Create(
                            rootGroup,
                            "StartedUpgradeOption",
                            getter: () => rootGroup.StartedUpgradeOption.Value,
                            setter: v => rootGroup.StartedUpgradeOption.Update(v),
                            fallback: () => Obvilin.BlipData.Common.StartedUpgradeOption.CreateBlankSlate()),
                        values: values);
                    return;
                }
                else if (propertyName == "AttemptedUpgradeOptionFailure")
                {
                    // Same shape lens as in VisitProperties, including the
                    // AttemptedUpgradeOptionFailure blank-slate factory.
                    propertyVisitor.VisitShapeProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>.Create(
                            rootGroup,
                            "AttemptedUpgradeOptionFailure",
                            getter: () => rootGroup.AttemptedUpgradeOptionFailure.Value,
                            setter: v => rootGroup.AttemptedUpgradeOptionFailure.Update(v),
                            fallback: () => Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure.CreateBlankSlate()),
                        values: values);
                    return;
                }
                else if (propertyName == "PreviousUpgradeResult")
                {
                    // Same shape lens as in VisitProperties, including the PreviousUpgradeResult
                    // blank-slate factory.
                    propertyVisitor.VisitShapeProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropShape<OperationsBasicRoot, Obvilin.BlipData.Common.PreviousUpgradeResult>.Create(
                            rootGroup,
                            "PreviousUpgradeResult",
                            getter: () => rootGroup.PreviousUpgradeResult.Value,
                            setter: v => rootGroup.PreviousUpgradeResult.Update(v),
                            fallback: () => Obvilin.BlipData.Common.PreviousUpgradeResult.CreateBlankSlate()),
                        values: values);
                    return;
                }
                else if (propertyName == "SupportsUpgrading")
                {
                    // This is the final name tested. Any string other than the fifteen literals
                    // above falls through every branch.
                    propertyVisitor.VisitBoolProperty(
                        currentGroup,
                        rootGroup,
                        Service.Shared.BlipData.LensPropBool<OperationsBasicRoot>.Create(
                            rootGroup,
                            "SupportsUpgrading",
                            getter: () => rootGroup.SupportsUpgrading.Value,
                            setter: v => rootGroup.SupportsUpgrading.Update(v)),
                        values: values);
                    // After this branch, the method ends with no visit and no error for names that
                    // matched nothing.
                    return;
                }
            }
        }
    }
}
