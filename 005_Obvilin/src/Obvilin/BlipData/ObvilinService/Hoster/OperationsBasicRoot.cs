/*
 * Declares one data group of fifteen public hosted values and keyed collections, and answers the
 * IBlipDataGroup queries about it: the names it exposes, the item types its collections use, that
 * it depends on no other group and that it is hosted. The group queries are implemented
 * explicitly, so callers reach them only through an IBlipDataGroup reference, while the values and
 * the visitor dispatcher stay public.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class OperationsBasicRoot : IBlipDataGroup
    {
        public BlipHostedValue<DateTime?> LatestStartTime { get; }

        public BlipHostedValue<string> SetupPhase { get; }

        public BlipHostedValue<string> OngoingUpgradeStatusID { get; }

        public BlipHostedValue<bool?> RunningAsService { get; }

        public BlipHostedValue<bool?> EngineStarted { get; }

        public BlipHostedValue<string> ActiveBlockingProvider { get; }

        /// <summary>
        /// Keyed collection whose keys are strings; its item type is one of the two yielded by
        /// GetUsedTypeGroups.
        /// </summary>
        public BlipHostedKeyedCollection<AvailableBlockingProvider, string> AvailableBlockingProviders { get; }

        public BlipHostedValue<string> SpecialModes { get; }

        public BlipHostedValue<string> DesiredAccountWideName { get; }

        public BlipHostedValue<bool?> RDPSpecialDetectionAvailable { get; }

        public BlipHostedKeyedCollection<AvailableUpgradeOption, string> AvailableUpgradeOptions { get; }

        public BlipHostedValue<StartedUpgradeOption> StartedUpgradeOption { get; }

        public BlipHostedValue<AttemptedUpgradeOptionFailure> AttemptedUpgradeOptionFailure { get; }

        public BlipHostedValue<PreviousUpgradeResult> PreviousUpgradeResult { get; }

        public BlipHostedValue<bool?> SupportsUpgrading { get; }

        /// <summary>
        /// Lazily yields fifteen names, one per property count, resolving each id through
        /// StringTable again on every enumeration.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetStepNames()
        {
            yield return StringTable.GetPropertyName(-1584585868);
            yield return StringTable.GetPropertyName(-1584585918);
            yield return StringTable.GetPropertyName(-1584585939);
            yield return StringTable.GetPropertyName(-1584585936);
            yield return StringTable.GetPropertyName(-1584585959);
            yield return StringTable.GetPropertyName(-1584586011);
            yield return StringTable.GetPropertyName(-1584586040);
            yield return StringTable.GetPropertyName(-1584586069);
            yield return StringTable.GetPropertyName(-1584586060);
            yield return StringTable.GetPropertyName(-1584586085);
            yield return StringTable.GetPropertyName(-1584586124);
            yield return StringTable.GetPropertyName(-1584583465);
            yield return StringTable.GetPropertyName(-1584582615);
            yield return StringTable.GetPropertyName(-1584584651);
            yield return StringTable.GetPropertyName(-1584586150);
        }

        /// <summary>
        /// Yields the same fifteen ids in the same order as GetStepNames, so lists compared by
        /// position line up; changing one list without the other breaks that match.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetSettingNames()
        {
            yield return StringTable.GetPropertyName(-1584585868);
            yield return StringTable.GetPropertyName(-1584585918);
            yield return StringTable.GetPropertyName(-1584585939);
            yield return StringTable.GetPropertyName(-1584585936);
            yield return StringTable.GetPropertyName(-1584585959);
            yield return StringTable.GetPropertyName(-1584586011);
            yield return StringTable.GetPropertyName(-1584586040);
            yield return StringTable.GetPropertyName(-1584586069);
            yield return StringTable.GetPropertyName(-1584586060);
            yield return StringTable.GetPropertyName(-1584586085);
            yield return StringTable.GetPropertyName(-1584586124);
            yield return StringTable.GetPropertyName(-1584583465);
            yield return StringTable.GetPropertyName(-1584582615);
            yield return StringTable.GetPropertyName(-1584584651);
            yield return StringTable.GetPropertyName(-1584586150);
        }

        /// <summary>
        /// Empty, so no other group has to exist or be processed before this one.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetDependencies() => Array.Empty<IBlipDataGroup>();

        /// <summary>
        /// The two types are the item types of the two keyed collections,
        /// AvailableBlockingProviders and AvailableUpgradeOptions.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetUsedTypeGroups()
        {
            yield return typeof(AvailableBlockingProvider);
            yield return typeof(AvailableUpgradeOption);
        }

        /// <summary>
        /// Builds a fresh instance with the parameterless constructor; no state carries over from
        /// this one.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateNew2() => new OperationsBasicRoot();

        bool IBlipDataGroup.IsHosted() => true;

        /// <summary>
        /// Reads a static member, so every instance of this group shares one dispatcher.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => OperationsBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
