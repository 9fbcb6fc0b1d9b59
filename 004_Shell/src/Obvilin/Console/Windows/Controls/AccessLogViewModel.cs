/*
 * Builds the view state for an access log. It turns a stream of queried observation lists into
 * observation view models and keeps a dictionary of detector type models, built from the
 * configured detector infos and translation strings. It also publishes per-detector field
 * conditions and enumerated value groups. All subscriptions are made on activation, and each new
 * DependencyHub value replaces the previous hub's subscriptions through a SerialDisposable. An
 * observation list reaches subscribers only if its query ID was first registered with PoseQuery,
 * and each registration admits one list.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Specialized;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

namespace Obvilin.Console.Windows.Controls
{
  public class AccessLogViewModel : ReactiveObject, IActivatableViewModel
  {
    /// <summary>
    /// Latest condition contexts and named value groups derived from the detector infos. It is null
    /// until a hub value has been processed, and is reset to null when that hub's subscriptions are
    /// disposed.
    /// </summary>
    private readonly MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?> _detectorInfo
      = new MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?>(null);

    private static readonly InAppLogger _logger = InAppLog.MakeLogger(StringTable.Lookup(-274368405));

    public AccessLogViewModel(
      ICurrentValue<DependencyHub> rootAndHelpers,
      ICurrentValue<IObservable<BlipQueriedObservationListFromService>> observationsObservableValue,
      ICurrentValue<ParsedTZInfo> timeZoneAndOffset,
      ICurrentValue<IServiceConfigurationConnection> endpoint,
      Lifetime lifetime)
    {
      Endpoint = endpoint;
      Activator = new ViewModelActivator();
      // Taken from the initial hub value so these members are usable before activation; each hub
      // update replaces them.
      IPInfoContext = rootAndHelpers.Value.IPInfoContext;
      _translationUtilities = rootAndHelpers.Value.GetDetectorNames();

      _logger.Hush();

      // Reads AllDetectorTypeModels at call time, so it uses whatever dictionary the latest build
      // stored. An unknown identifier gets a placeholder model with no extra fields, so its
      // observations still get a view model.
      DetectorTypeModel GetDetectorTypeModel(string identifier)
      {
        var models = AllDetectorTypeModels;
        if (models != null && models.TryGetValue(identifier, out var model))
        {
          return model;
        }
        return new DetectorTypeModel(
          StringTable.Lookup(-274368389) + identifier + StringTable.Lookup(-274370737),
          identifier,
          Array.Empty<ExtraFieldModel>());
      }

      this.WhenActivated((CompositeDisposable disposables) =>
      {
        // Switch follows the observable held in the current value, dropping the old one whenever a
        // new one arrives.
        var observations = observationsObservableValue
          .Switch();

        endpoint.Subscribe(x => _logger.Log($"available IP {x?.DebugConnectionIdentity}"))
          .DisposeWith(disposables);

        // Assigning a new CompositeDisposable here disposes the previous hub's one, so only one
        // hub's subscriptions are live at a time.
        var hubSerial = new SerialDisposable().DisposeWith(disposables);
        rootAndHelpers.ObserveOn(RxApp.MainThreadScheduler).Subscribe(rootAndHelpers => {
          var hubDisposables = new CompositeDisposable();
          hubSerial.Disposable = hubDisposables;
          rootAndHelpers.Deconstruct(
              out var root,
              out _,
              out var ipInfoContext,
              out var translationUtilities);

          _translationUtilities = translationUtilities;
          IPInfoContext = ipInfoContext;

          DetectorTypeModel BuildDetectorTypeModel(DetectorInfo detectorInfo)
          {
            var extraFields = new List<ExtraFieldModel>();
            // Extra fields are ordered by translated name, falling back to the raw identifier when
            // no translation resolves.
            var orderedExtraFields = detectorInfo.ExtraFields.Values
              .Select(extra => (extra, translationUtilities.ResolveExtraFieldName(
                StringTable.Lookup(-274380560), detectorInfo.Identifier, extra.Identifier) ?? extra.Identifier))
              .OrderBy(x => x.Item2);
            foreach (var (extra, translatedName) in orderedExtraFields)
            {
              // A field whose type does not parse is left out of the model, while a characteristic
              // that does not parse is kept as null.
              if (!Enum.TryParse<ExtraFieldKind>(extra.ExtraFieldType, out var extraFieldKind))
              {
                continue;
              }

              FieldCharacteristic? fieldCharacteristic = null;
              if (Enum.TryParse<FieldCharacteristic>(extra.FieldCharacteristic, out var parsedCharacteristic))
              {
                fieldCharacteristic = parsedCharacteristic;
              }

              // The enumerated group is attached only when the field names one and the detector
              // has it; otherwise both group arguments are null.
              if (extra.EnumeratedValueGroupIdentifier != null &&
                  detectorInfo.EnumeratedValueGroups.TryGetValue(extra.EnumeratedValueGroupIdentifier, out var group))
              {
                var groupModel = translationUtilities.ResolveEnumeratedValueGroup(
                  StringTable.Lookup(-274380560), detectorInfo.Identifier, group.Identifier);
                extraFields.Add(new ExtraFieldModel(
                  translatedName,
                  extra.Identifier,
                  extraFieldKind,
                  fieldCharacteristic,
                  extra.SuitableForObservationList.GetValueOrDefault(),
                  group,
                  groupModel));
              }
              else
              {
                extraFields.Add(new ExtraFieldModel(
                  translatedName,
                  extra.Identifier,
                  extraFieldKind,
                  fieldCharacteristic,
                  extra.SuitableForObservationList.GetValueOrDefault(),
                  (EnumeratedValueGroup?)null,
                  (EnumeratedValueGroupModel?)null));
              }
            }

            // Without a translation, the display name is lookup text followed by the identifier.
            return new DetectorTypeModel(
              translationUtilities.ResolveDetectorName(StringTable.Lookup(-274380560), detectorInfo.Identifier)
                ?? StringTable.Lookup(-274379132) + detectorInfo.Identifier,
              detectorInfo.Identifier,
              extraFields);
          }

          // Rebuilds every detector type model when the detector info set changes or the
          // translation string count changes, so names follow newly loaded translations. The count
          // value itself is not used, and nothing is built until both sources have emitted.
          Observable.CombineLatest(
              root.Configuration.Settings.DetectorInfos.ObservableCache.Connect().ToCollection(),
              root.Text.TranslationStrings.ObservableCache.CountChanged,
              static (x, y) => (x, y))
            .Subscribe(tuple => {
              var (detectorInfos, translationStringsCount) = tuple;

              var allDetectorTypes = detectorInfos.ToDictionary(x => x.Identifier, x => BuildDetectorTypeModel(x));
              AllDetectorTypeModels = allDetectorTypes;
            })
            .DisposeWith(hubDisposables);

          // Holds the current observation pipeline so that each new time zone replaces the
          // previous one.
          var serialDisposable = new SerialDisposable();

          timeZoneAndOffset.AsObservable().Where(x => x is not null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(accessRule => {
            // The time zone id is passed to every observation view model; a missing zone or id
            // gives an empty string.
            var timeZoneId = accessRule?.Zone?.Id ?? string.Empty;
            // Lists are kept only if QueryIsPosed accepts their query ID, which also consumes the
            // ID. Each observation is paired with its detector type model, and the resulting array
            // is pushed to _observationViewModels.
            serialDisposable.Disposable = observations
              .Where(x => QueryIsPosed(x.QueryID))
              .Select(x => x.Observations
                .Select(x => new ObservationViewModel(
                  GetDetectorTypeModel(x.ObservationTypeIdentifier), x,
                  timeZoneId))
                .ToArray() as IReadOnlyList<ObservationViewModel>
              )
              .Subscribe(_observationViewModels);
          })
            .DisposeWith(hubDisposables);

          serialDisposable.DisposeWith(hubDisposables);

          // Bind assigns the collection when it is called, so it is non-null by the time it is
          // read below.
          ReadOnlyObservableCollection<DetectorInfo>? readOnlyObservable = default;
          root.Configuration.Settings.DetectorInfos.ObservableCache.Connect()
            .Bind(out readOnlyObservable)
            .Subscribe()
            .DisposeWith(hubDisposables);

          // Rebuilds from scratch: one NamedValueGroups per detector, and one ConditionContext per
          // extra field. Unlike BuildDetectorTypeModel, it skips fields whose characteristic does
          // not parse, as well as those whose type does not parse.
          void updateFieldsContainer()
          {
            var fieldChars = ImmutableList<ConditionContext>.Empty;
            var enumeratedValuesGrous =
              ImmutableList<NamedValueGroups>.Empty;
            foreach (var detectorInfo in readOnlyObservable!)
            {
              var currentDetectorIdentifier = detectorInfo.Identifier;
              enumeratedValuesGrous = enumeratedValuesGrous.Add(new NamedValueGroups(
                currentDetectorIdentifier, detectorInfo.EnumeratedValueGroups));
              foreach (var extra in detectorInfo.ExtraFields.Values)
              {
                if (Enum.TryParse<ExtraFieldKind>(extra.ExtraFieldType, out var extraFieldTypeEnumValue) &&
                    Enum.TryParse<FieldCharacteristic>(extra.FieldCharacteristic, out var
                      fieldCharacteristicEnumValue))
                {
                  fieldChars = fieldChars.Add(new ConditionContext(
                                                    extra.Identifier,
                                                    currentDetectorIdentifier,
                                                    extra.EnumeratedValueGroupIdentifier,
                                                    extraFieldTypeEnumValue,
                                                    fieldCharacteristicEnumValue));
                }
              }
            }

            _detectorInfo.Update((fieldChars, enumeratedValuesGrous));
          }

          void collectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
          {
            updateFieldsContainer();
          }

          // Every change to the bound collection triggers a full rebuild. The disposable detaches
          // the handler and clears _detectorInfo when the hub is replaced or the view deactivates.
          INotifyCollectionChanged notifyCollectionChanged = readOnlyObservable!;
          var handler = new NotifyCollectionChangedEventHandler(collectionChanged);
          notifyCollectionChanged.CollectionChanged += handler;
          Disposable.Create(() => {
              notifyCollectionChanged.CollectionChanged -= handler;
              _detectorInfo.Update(null);
            })
            .DisposeWith(hubDisposables);
          // Covers items bound before the handler was attached, which raised no change event.
          updateFieldsContainer();
        })
          .DisposeWith(disposables);
      });
    }

    public ICurrentValue<IServiceConfigurationConnection> Endpoint { get; }

    public ViewModelActivator Activator { get; }

    private DetectorNameResolver _translationUtilities = null!;

    public DetectorNameResolver TranslationUtilities => _translationUtilities;

    public ICurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?
      > CurrentDetectorInfo => _detectorInfo.CurrentValue;

    /// <summary>
    /// One subject is shared by every subscriber of Observations.
    /// </summary>
    readonly Subject<IReadOnlyList<ObservationViewModel>> _observationViewModels = new();

    public IObservable<IReadOnlyList<ObservationViewModel>> Observations =>
      _observationViewModels.AsObservable();

    /// <summary>
    /// Raises change notifications when replaced. It starts empty, so lookups fall back to
    /// placeholder models until the first build.
    /// </summary>
    [Reactive]
    public IReadOnlyDictionary<string, DetectorTypeModel> AllDetectorTypeModels { get; set; } =
      new Dictionary<string, DetectorTypeModel>();

    /// <summary>
    /// Query IDs waiting for their result list. Adding an ID that is already present has no effect,
    /// so posing it twice still admits only one list.
    /// </summary>
    private ImmutableHashSet<Guid> _posedQueries = ImmutableHashSet<Guid>.Empty;

    /// <summary>
    /// Indicates that the last query posed (new or updated) was sent.
    /// It has a side effect: calling this commits to the caller considering
    /// this query.
    /// </summary>
    public void PoseQuery(Guid queryID)
    {
      _posedQueries = _posedQueries.Add(queryID);
    }

    /// <summary>
    /// Returns true only when the ID was present, and removes it in that case. For example, after
    /// PoseQuery(A), the first list with ID A passes and a second list with A is dropped unless A
    /// is posed again.
    /// </summary>
    public bool QueryIsPosed(Guid queryID)
    {
      var original = _posedQueries;
      var updated = original.Remove(queryID);
      if (updated.Count < original.Count)
      {
        _posedQueries = updated;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Replaced on each hub update and raises change notifications.
    /// </summary>
    [Reactive]
    public PeerFilterManager? IPInfoContext { get; set; }
  }
}
