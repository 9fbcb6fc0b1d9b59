/*
 * Describes a root data group of service operation state with fifteen named properties: thirteen
 * observable single values and two keyed collections of option groups. Generic code discovers the
 * group through its name lists, its child group types and a shared dispatcher, and it can get a
 * fresh instance through CreateNew2. The class holds only getter-only properties, and reading and
 * writing them goes through the dispatcher returned by VisitorDispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared.ValueRetrieval;

namespace Obvilin.BlipData.ObvilinService.Client {
    public class OperationsBasicRoot : IBlipDataGroup, IBlipDataRoot {
        public StateObservable<DateTime?> LatestStartTime { get; }
        public StateObservable<string?> SetupPhase { get; }
        public StateObservable<string?> OngoingUpgradeStatusID { get; }
        public StateObservable<bool?> RunningAsService { get; }
        public StateObservable<bool?> EngineStarted { get; }
        public StateObservable<string?> ActiveBlockingProvider { get; }
        /// <summary>
        /// Holds AvailableBlockingProvider groups, which is one of the two types GetChildGroupTypes
        /// reports.
        /// </summary>
        public BlipClientKeyedCollection<AvailableBlockingProvider, string> AvailableBlockingProviders { get; }
        public StateObservable<string?> SpecialModes { get; }
        public StateObservable<string?> DesiredAccountWideName { get; }
        public StateObservable<bool?> RDPSpecialDetectionAvailable { get; }
        public BlipClientKeyedCollection<AvailableUpgradeOption, string> AvailableUpgradeOptions { get; }
        public StateObservable<StartedUpgradeOption> StartedUpgradeOption { get; }
        public StateObservable<AttemptedUpgradeOptionFailure> AttemptedUpgradeOptionFailure { get; }
        public StateObservable<PreviousUpgradeResult> PreviousUpgradeResult { get; }
        public StateObservable<bool?> SupportsUpgrading { get; }

        /// <summary>
        /// Yields the same fifteen names, in the same order, as GetPropertyNames, with one name per
        /// public property. A caller using either list therefore sees matching entries.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetAlternatePropertyNames() {
            yield return "LatestStartTime";
            yield return "SetupPhase";
            yield return "OngoingUpgradeStatusID";
            yield return "RunningAsService";
            yield return "EngineStarted";
            yield return "ActiveBlockingProvider";
            yield return "AvailableBlockingProviders";
            yield return "SpecialModes";
            yield return "DesiredAccountWideName";
            yield return "RDPSpecialDetectionAvailable";
            yield return "AvailableUpgradeOptions";
            yield return "StartedUpgradeOption";
            yield return "AttemptedUpgradeOptionFailure";
            yield return "PreviousUpgradeResult";
            yield return "SupportsUpgrading";
        }

        IEnumerable<string> IBlipDataGroup.GetPropertyNames() {
            yield return "LatestStartTime";
            yield return "SetupPhase";
            yield return "OngoingUpgradeStatusID";
            yield return "RunningAsService";
            yield return "EngineStarted";
            yield return "ActiveBlockingProvider";
            yield return "AvailableBlockingProviders";
            yield return "SpecialModes";
            yield return "DesiredAccountWideName";
            yield return "RDPSpecialDetectionAvailable";
            yield return "AvailableUpgradeOptions";
            yield return "StartedUpgradeOption";
            yield return "AttemptedUpgradeOptionFailure";
            yield return "PreviousUpgradeResult";
            yield return "SupportsUpgrading";
        }

        /// <summary>
        /// No child group instances are yielded here, even though the two collections hold groups;
        /// their types are reported separately below.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups() {
            yield break;
        }
        IEnumerable<Type> IBlipDataGroup.GetChildGroupTypes() {
            yield return typeof(AvailableBlockingProvider);
            yield return typeof(AvailableUpgradeOption);
        }

        /// <summary>
        /// Returns a newly constructed instance on each call and does not copy this instance's
        /// values.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateNew2() {
            return new OperationsBasicRoot();
        }


        /// <summary>
        /// Always true, which marks this group as a root rather than a nested group.
        /// </summary>
        bool IBlipDataGroup.IsRootGroup {
            get {
                return true;
            }
        }

        /// <summary>
        /// Every instance returns the same static dispatcher object, so the visiting logic is
        /// shared across instances rather than held per group.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher {
            get {
                return OperationsBasicRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
}
