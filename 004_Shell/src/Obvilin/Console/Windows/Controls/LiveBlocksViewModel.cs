/*
 * Keeps a main-thread collection of view models for the service's continuous blocks, plus lookup
 * tables of blocklist names and detector type models. Each value of the observed dependency hub
 * goes to OnDependencyHub together with serial disposables, so a new subscription replaces the old
 * one. Block view models are cached by IP range, so an entry that reappears keeps its view model
 * and is only updated. Everything set up in SetUpSubscriptions, including the cache, is released
 * with the disposables passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Common;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Controls
{
    public partial class LiveBlocksViewModel
        : ReactiveObject
        , IActivatableViewModel
    {
        /// <summary>
        /// Keyed by IP range so a block seen again reuses its view model. It is emptied when the
        /// subscriptions from SetUpSubscriptions are disposed.
        /// </summary>
        private readonly Dictionary<IPRange, LiveBlockViewModel> _persistentLiveBlockViewModels = new ();

        public ViewModelActivator Activator { get; }

        [Reactive]
        public IReadOnlyDictionary<string, DetectorTypeModel> AllDetectorTypeModels { get; set; }

        [Reactive]
        public ReadOnlyObservableCollection<LiveBlockViewModel> LiveBlocks { get; set; }

        [Reactive]
        public ImmutableDictionary<Guid, string> NameOfBlockLists { get; set; }

        [Reactive]
        public ImmutableDictionary<Guid, string> BlockListsContents { get; set; }

        [Reactive]
        internal BlocklistPanel BlocklistActionHandler { get; set; }

        [Reactive]
        internal IObservationService DataInterpreterHelper { get; set; }

        [Reactive]
        public PeerFilterManager IPInfoContext { get; set; }

        public ICurrentValue<bool> IsReadOnly { get; set; }

        public ICurrentValue<IServiceConfigurationConnection> Endpoint { get; set; }

        private LiveBlockViewModel GetPersistent(LiveBlock live, Lifetime lifetime)
        {
            // A known range gets the new data pushed into its existing view model instead of a
            // fresh one, keeping that object in the bound list.
            if (this._persistentLiveBlockViewModels.TryGetValue(live.IPRange, out LiveBlockViewModel existing))
            {
                existing.Update(live);
                return existing;
            }

            LiveBlockViewModel created = new(live, lifetime);
            this._persistentLiveBlockViewModels[live.IPRange] = created;
            return created;
        }

        private void SetUpSubscriptions(
            CompositeDisposable disposables,
            ICurrentValue<DependencyHub> observedItems)
        {
            SerialDisposable forPendingBlockCount = new();
            SerialDisposable forLiveBlocks = new();
            // A child of the app lifetime, handed to every block view model created here; it ends
            // with the other disposables.
            Lifetime lifetime = Lifetime.AppLifetime.SubLifetime();

            disposables.Add(lifetime);

            // Each hub value is handled on the main scheduler, with the same disposables and
            // lifetime every time.
            observedItems
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(hub => this.OnDependencyHub(hub, disposables, forPendingBlockCount, forLiveBlocks, lifetime))
                .DisposeWith(disposables);

            // Disposing a serial disposable also ends whatever subscription it currently holds.
            disposables.Add(forPendingBlockCount);
            disposables.Add(forLiveBlocks);

            Disposable.Create(() => this._persistentLiveBlockViewModels.Clear()).DisposeWith(disposables);
        }

        private void ApplyBlocklists(IReadOnlyCollection<Blocklist> blocklists)
        {
            // Maps blocklist ID to name, turning a null name into an empty string.
            this.NameOfBlockLists = blocklists.ToImmutableDictionary(b => b.ID, b => b.Name ?? string.Empty);
        }

        private void ApplyDetectorModels(
            (IReadOnlyCollection<DetectorInfo> detectors, int count) value,
            DetectorNameResolver resolver)
        {
            // Enumerable.ToDictionary throws if two detectors share an identifier.
            Dictionary<string, DetectorTypeModel> detectorTypeModels = value.detectors.ToDictionary(
                c => c.Identifier,
                c => GetDetectorTypeModel(resolver, c));
            this.AllDetectorTypeModels = detectorTypeModels;
        }

        private void SubscribeContinuousBlocks(
            ParsedTZInfo rule,
            Root client,
            ObservationRegistry registry,
            SerialDisposable forLiveBlocks,
            CompositeDisposable disposables,
            Lifetime lifetime)
        {
            // With no rule or zone the zone ID is an empty string, passed into each block status.
            string id = rule?.Zone?.Id ?? string.Empty;

            // Assigning to the serial disposable disposes the previous block stream, so a new
            // client replaces the feed rather than adding to it.
            forLiveBlocks.Disposable = client.Status
                .ContinuousBlocks
                .ContinuousBlocks
                .ObservableCache
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(e => this.GetPersistent(new LiveBlock(new IpBlockStatus(e, id, registry)), lifetime))
                .Bind(out ReadOnlyObservableCollection<LiveBlockViewModel> liveBlocks, 25)
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe()
                .DisposeWith(disposables);

            // Bind creates a new collection on each subscription, so the property is reassigned
            // for the view to rebind.
            this.LiveBlocks = liveBlocks;
        }

        /// <summary>
        /// Describes one detector by its resolved name, or "Detector " plus its identifier when the
        /// resolver returns null; identifier "x" unresolved gives "Detector x".
        /// </summary>
        private static DetectorTypeModel GetDetectorTypeModel(
            DetectorNameResolver resolver,
            DetectorInfo value)
        {
            var extraModels = new List<ExtraFieldModel>();
            // Fields are sorted by label, which is the resolved name or else the raw field
            // identifier. A field whose type string doesn't parse as ExtraFieldKind is dropped,
            // and an unparsable characteristic becomes null.
            foreach ((DetectorExtraFieldInfo extraFieldInfo, string label) in
                value.ExtraFields
                .Values
                .Select(e => (extraFieldInfo: e, label: resolver.ResolveExtraFieldName(IObservationService.DetectorNamesDictionaryName, value.Identifier, e.Identifier) ?? e.Identifier))
                .OrderBy(a => a.label))
            {
                if (Enum.TryParse(extraFieldInfo.ExtraFieldType, out ExtraFieldKind fieldType))
                {
                    FieldCharacteristic? fieldCharacteristic = null;
                    if (Enum.TryParse(extraFieldInfo.FieldCharacteristic, out FieldCharacteristic outFieldCharacteristic))
                    {
                        fieldCharacteristic = outFieldCharacteristic;
                    }
                    // The value group and its resolved names are attached only when the field
                    // names a group this detector defines; otherwise both are null.
                    if (
                        extraFieldInfo.EnumeratedValueGroupIdentifier != null &&
                        value.EnumeratedValueGroups.TryGetValue(extraFieldInfo.EnumeratedValueGroupIdentifier, out EnumeratedValueGroup valueGroup))
                    {
                        EnumeratedValueGroupModel dictionary = resolver.ResolveEnumeratedValueGroup(
                            IObservationService.DetectorNamesDictionaryName, value.Identifier, valueGroup.Identifier);
                        // A missing SuitableForObservationList flag counts as false.
                        extraModels.Add(new ExtraFieldModel(
                            label,
                            extraFieldInfo.Identifier,
                            fieldType,
                            fieldCharacteristic,
                            extraFieldInfo.SuitableForObservationList ?? false,
                            valueGroup,
                            dictionary));
                    }
                    else
                    {
                        extraModels.Add(new ExtraFieldModel(
                            label,
                            extraFieldInfo.Identifier,
                            fieldType,
                            fieldCharacteristic,
                            extraFieldInfo.SuitableForObservationList ?? false,
                            null,
                            null));
                    }
                }
            }

            return new DetectorTypeModel(
                resolver.ResolveDetectorName(IObservationService.DetectorNamesDictionaryName, value.Identifier) ?? $"Detector {value.Identifier}",
                value.Identifier,
                extraModels);
        }

        /// <summary>
        /// Looks the detector up by ID in the client's detector cache. An unknown ID yields a model
        /// named "Unknown detector type" plus the ID, with no extra fields.
        /// </summary>
        private static DetectorTypeModel GetDetectorTypeModel(
            Root client,
            DetectorNameResolver resolver,
            string id)
        {
            Optional<DetectorInfo> info = client.Configuration.Settings.DetectorInfos.ObservableCache.Lookup(id);

            if (info.HasValue)
            {
                DetectorInfo value = info.Value;
                return GetDetectorTypeModel(resolver, value);
            }
            else
            {
                return new DetectorTypeModel($"Unknown detector type {id}", id, Array.Empty<ExtraFieldModel>());
            }
        }
    }
}
