/*
 * Publishes live observations as view models and keeps a dictionary of detector type models for
 * the view. Each activation subscribes to dependency snapshots on the main thread and adds two
 * serial disposables to the activation's disposables, so their contents are released on
 * deactivation. The nested builder turns detector settings into detector type models with
 * labelled, sorted extra fields and replaces the owner's dictionary. It also pipes each incoming
 * observation list into the owner's subject as individual view models, replacing any earlier
 * subscription it made.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Controls;

public class LiveObservationsViewModel : ReactiveObject, IActivatableViewModel
{
    /// <summary>
    /// Feeds the Observations stream. Because the builder subscribes the subject directly, a
    /// completion or error from the source is forwarded to it and ends the stream for every
    /// consumer.
    /// </summary>
    private readonly Subject<ObservationViewModel> _observationViewModels = new();

    public LiveObservationsViewModel(ICurrentValue<AvailableObvilinService> availableObvilinService,
        ICurrentValue<DependencyHub> dependenciesRootAndHelpers,
        IObservable<BlipObservationList> observationsObservable)
    {
        // The block passed to WhenActivated runs on each activation, and everything added to its
        // disposables is disposed on deactivation.
        Activator = new ViewModelActivator();

        this.WhenActivated(disposables =>
        {
            // Assigning a new Disposable to a SerialDisposable disposes the one it held before.
            var detectorModelsSerialDisposable = new SerialDisposable();
            var observationModelsSerialDisposable = new SerialDisposable();

            dependenciesRootAndHelpers
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(dependenciesRootAndHelpersSnapshot =>
                {
                    var root = dependenciesRootAndHelpersSnapshot.GetRoot();
                    var languageService = dependenciesRootAndHelpersSnapshot.GetDetectorNames();
                })
                .DisposeWith(disposables);

            // Whatever subscription each serial holds at deactivation is disposed along with the
            // activation.
            disposables.Add(detectorModelsSerialDisposable);
            disposables.Add(observationModelsSerialDisposable);
        });
    }

    public ViewModelActivator Activator { get; }
    /// <summary>
    /// AsObservable hides the subject, so consumers cannot push values into it.
    /// </summary>
    public IObservable<ObservationViewModel> Observations => _observationViewModels.AsObservable();

    /// <summary>
    /// The setter raises a change notification, so RebuildModels assigns a whole new dictionary
    /// rather than mutating this one.
    /// </summary>
    [Reactive]
    public IReadOnlyDictionary<string, DetectorTypeModel> AllDetectorTypeModels { get; set; } =
        new Dictionary<string, DetectorTypeModel>();

    private sealed class DetectorModelBuilder
    {
        private readonly LiveObservationsViewModel _owner;
        private readonly DetectorNameResolver NameResolver;
        private readonly Root _root;
        private readonly IObservable<BlipObservationList> _observationsObservable;
        private readonly SerialDisposable _observationSubscription;

        public DetectorModelBuilder(LiveObservationsViewModel owner, DetectorNameResolver nameResolver, Root root,
            IObservable<BlipObservationList> observationsObservable, SerialDisposable observationSubscription)
        {
            _owner = owner;
            NameResolver = nameResolver;
            _root = root;
            _observationsObservable = observationsObservable;
            _observationSubscription = observationSubscription;
        }

        /// <summary>
        /// Each label comes from the resolver and falls back to the field identifier when it
        /// returns null. Fields are then sorted by label, so a field resolved as "Zeta" comes after
        /// an unresolved field labelled "a".
        /// </summary>
        public DetectorTypeModel BuildModel(DetectorInfo detector)
        {
            var extraFields = new List<ExtraFieldModel>();

            var labelledExtraFields = detector.ExtraFields.Values
                .Select(extraField => (extraField,
                    label: NameResolver.ResolveExtraFieldName(StringTable.Lookup(-274380560), detector.Identifier, extraField.Identifier) ?? extraField.Identifier))
                .OrderBy(pair => pair.label);

            foreach (var (extraField, label) in labelledExtraFields)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings. A field
                // whose type does not parse is dropped from the model.
                if (!Enum.TryParse<ExtraFieldKind>(extraField.ExtraFieldType, out var kind))
                    continue;

                // An unparsable or absent characteristic leaves this null rather than skipping the
                // field.
                FieldCharacteristic? characteristic = null;
                if (Enum.TryParse<FieldCharacteristic>(extraField.FieldCharacteristic, out var parsedCharacteristic))
                    characteristic = parsedCharacteristic;

                // A value group is attached only when the identifier is set and exists in this
                // detector's groups. Otherwise both group arguments are null.
                if (extraField.EnumeratedValueGroupIdentifier != null &&
                    detector.EnumeratedValueGroups.TryGetValue(extraField.EnumeratedValueGroupIdentifier, out var valueGroup))
                {
                    var valueGroupModel = NameResolver.ResolveEnumeratedValueGroup(StringTable.Lookup(-274380560), detector.Identifier, valueGroup.Identifier);
                    extraFields.Add(new ExtraFieldModel(label, extraField.Identifier, kind, characteristic,
                        extraField.SuitableForObservationList.GetValueOrDefault(), valueGroup, valueGroupModel));
                }
                else
                {
                    extraFields.Add(new ExtraFieldModel(label, extraField.Identifier, kind, characteristic,
                        extraField.SuitableForObservationList.GetValueOrDefault(), (EnumeratedValueGroup?)null, (EnumeratedValueGroupModel?)null));
                }
            }

            // When no name resolves, the fallback name is a fixed prefix followed by the
            // identifier.
            return new DetectorTypeModel(
                NameResolver.ResolveDetectorName(StringTable.Lookup(-274380560), detector.Identifier) ?? StringTable.Lookup(-274379132) + detector.Identifier,
                detector.Identifier,
                extraFields);
        }

        public DetectorTypeModel ModelFor(string observationTypeIdentifier)
        {
            // An unknown type still yields a model, with a placeholder name and no extra fields,
            // so its observation is not dropped.
            var detector = _root.Configuration.Settings.DetectorInfos.ObservableCache.Lookup(observationTypeIdentifier);
            if (detector.HasValue)
                return BuildModel(detector.Value);

            return new DetectorTypeModel(
                StringTable.Lookup(-274368389) + observationTypeIdentifier + StringTable.Lookup(-274370737),
                observationTypeIdentifier,
                Array.Empty<ExtraFieldModel>());
        }

        public void RebuildModels((IReadOnlyCollection<DetectorInfo>, int) detectorsWithCount)
        {
            // ToDictionary throws ArgumentException if two detectors share an identifier.
            _owner.AllDetectorTypeModels = detectorsWithCount.Item1.ToDictionary(detector => detector.Identifier, BuildModel);
        }

        public void SubscribeObservations(ParsedTZInfo? accessRule)
        {
            // The zone id falls back to an empty string when either the rule or its zone is null.
            var selectedId = accessRule?.Zone?.Id ?? string.Empty;

            // Each list is flattened, and a model is built per observation. The results move to
            // the main thread before they reach the subject.
            _observationSubscription.Disposable = _observationsObservable
                .SelectMany(observationList => observationList.Observations)
                .Select(observation => new ObservationViewModel(ModelFor(observation.ObservationTypeIdentifier), observation, selectedId))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_owner._observationViewModels);
        }
    }
}
