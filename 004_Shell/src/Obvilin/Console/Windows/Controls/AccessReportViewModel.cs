/*
 * Drives an access-report view. It turns service responses to posed queries into observation view
 * models, keeps detector type models and a detector summary in step with the configuration, and
 * holds the report settings and date scope that the view binds to. All live subscriptions are
 * built in WhenActivated, and each new root from rootAndHelpers tears down the previous root's
 * subscriptions and rebuilds them on the main thread. A caller must pose a query ID before its
 * response arrives, because only responses whose ID is found and consumed in the posed set get
 * mapped. Settings and scope reach subscribers only when ReaffirmSettingSelection or
 * ReaffirmScopeSelection publishes a changed snapshot.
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
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

namespace Obvilin.Console.Windows.Controls
{
    #region region

    public partial class AccessReportViewModel
        : ReactiveObject
        , IActivatableViewModel
    {
        /// <summary>
        /// Null means no detector summary is currently available. It starts out null and goes back
        /// to null at deactivation, and briefly when the root is replaced.
        /// </summary>
        private readonly MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?> _detectorInfo = new MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?>(default, null);
        /// <summary>
        /// Set in the constructor from the first root value, then replaced with each new root's
        /// resolver; TranslationUtilities exposes whichever one is current.
        /// </summary>
        private DetectorNameResolver _translationUtilities;
        /// <summary>
        /// Receives one whole list per accepted response. Observations exposes it to the view, and
        /// the slicing subscription combines it with the latest published settings.
        /// </summary>
        private readonly Subject<IReadOnlyList<ObservationViewModel>> _observationViewModels = new();
        /// <summary>
        /// Immutable set that is replaced on every change. PoseQuery adds an ID and QueryIsPosed
        /// removes it on a match, so each posed ID lets exactly one response through.
        /// </summary>
        private ImmutableHashSet<Guid> _posedQueries = ImmutableHashSet<Guid>.Empty;
        /// <summary>
        /// Carries sample responses from GenerateManualSample, merged into the same stream as real
        /// service responses so they take the same filtering and mapping path.
        /// </summary>
        private Subject<BlipAccessReportResponseMessageFromService> _madeUpObservationsSubject = new();
        private const string _emptyUsername = "";
        /// <summary>
        /// Stays null until ReaffirmSettingSelection publishes a coerced selection; the slicing
        /// subscription ignores the null state.
        /// </summary>
        private readonly MutableCurrentValue<SettingSelection?> _currentSettingSelections = new MutableCurrentValue<SettingSelection?>(default, null);
        /// <summary>
        /// Stays null until ReaffirmScopeSelection publishes; a null value keeps RequeryCommand
        /// disabled and makes CurrentScope unreadable.
        /// </summary>
        private readonly MutableCurrentValue<DateScope?> _currentScope = new MutableCurrentValue<DateScope?>(default, null);
        private bool settingGroupSubnet;
        private bool settingUsernameCaseInsensitive;
        private ViewMode settingView;
        private MasterCountKind settingMasterCount;
        private MetricKind settingMasterSort;
        private DetailSortKind settingDetailSort;
        private DateOnly scopeBeginDate;
        private DateOnly scopeEndDate;
        private ScopeTimeZone scopeDateTimeZoneToUse;
        private bool scopeSuccess;
        private bool scopeFailure;
        private IReadOnlyDictionary<string, DetectorTypeModel> allDetectorTypeModels = new Dictionary<string, DetectorTypeModel>();
        private bool _canRequery;
        private string? _tzid;
        private ReactiveCommand<Unit, Unit> requeryCommand;
        private IReadOnlyList<TreeNode> treeNodes;
        private PeerFilterManager ipInfoContext;
        private DiscriminatorKind? _activeDiscriminator;
        /// <summary>
        /// The scope that was current when the last query was posed; RequeryCommand compares it
        /// with _currentScope.
        /// </summary>
        private DateScope? previouslyQueriedDateScope;

        public AccessReportViewModel(ICurrentValue<DependencyHub> rootAndHelpers,
            ICurrentValue<IObservable<BlipAccessReportResponseMessageFromService>> observationsObservableValue,
            ICurrentValue<ParsedTZInfo> timeZoneAndOffset,
            ICurrentValue<IServiceConfigurationConnection> endpoint,
            Lifetime lifetime)
        {
            Endpoint = endpoint;
            #region basics
            Activator = new ViewModelActivator();
            IPInfoContext = rootAndHelpers.Value.IPInfoContext;
            _translationUtilities = rootAndHelpers.Value.GetDetectorNames();
            // The default scope is the seven days ending today in the console's time zone, showing
            // failures only. With today as day D, begin is D−7 and end is D.
            DateOnly today = DateOnly.FromDateTime(DateTime.Today);
            ScopeEndDate = today;
            ScopeBeginDate = today.AddDays(-7);
            ScopeDateTimeZoneToUse = ScopeTimeZone.ConsoleTimeZone;
            ScopeSuccess = false;
            ScopeFailure = true;
            TreeNodes = [];
            _logger.Hush();
            #endregion
            // Coerces the still-default setting fields into a consistent view, count and sort
            // combination, then writes that combination back to the properties, so the first
            // published selection starts valid.
            SettingSelection currentSelection = CoerceToValidState();
            SettingView = currentSelection.GetView();
            SettingMasterCount = currentSelection.GetMasterCount();
            SettingMasterSort = currentSelection.GetMasterSort();
            SettingDetailSort = currentSelection.GetDetailSort();
            // Everything inside is built on activation and disposed on deactivation through
            // disposables, including every per-root subscription chained beneath it.
            this.WhenActivated(disposables =>
            {
                IObservable<BlipAccessReportResponseMessageFromService> observationsObservable;
                // Switch follows only the latest observable held by observationsObservableValue,
                // dropping the previous one when it is replaced. The merge adds locally generated
                // sample responses.
                observationsObservable = observationsObservableValue.Switch().Merge(_madeUpObservationsSubject);
                endpoint
                    .Subscribe(x => _logger.Log(StringTable.Lookup(-274368430) + x?.DebugConnectionIdentity))
                    .DisposeWith(disposables);
                // Holds the current root's CompositeDisposable. Registering it with disposables
                // ends the last root's subscriptions at deactivation.
                SerialDisposable subscriptionSlot = new SerialDisposable();
                subscriptionSlot.DisposeWith(disposables);
                // Handled on the main thread because the callback assigns reactive properties and
                // binds a collection the view reads.
                rootAndHelpers
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(rootAndHelper =>
                    {
                        // The observation registry part of the root is discarded. The resolver and
                        // filter manager replace the values seeded in the constructor.
                        rootAndHelper.Deconstruct(out Root root, out ObservationRegistry _, out PeerFilterManager ipInfoContext, out DetectorNameResolver translation);
                        _translationUtilities = translation;
                        IPInfoContext = ipInfoContext;
                        // Used as the key comparer for the per-address server counts built by
                        // CountServersByAddress.
                        AddressComparer ipAddressComparer = AddressComparer.GetInstance();
                        #region misc
                        // The SerialDisposable disposes what the previous root set up whenever a
                        // new root arrives, so only the latest root's subscriptions are live.
                        CompositeDisposable rootDisposables = new CompositeDisposable();
                        subscriptionSlot.Disposable = rootDisposables;
                        // Recomputes both blocklist dictionaries from the whole candidate
                        // collection on every cache change, not incrementally.
                        root.Status.GlobalBlockListInfo.GlobalBlockListCandidates.ObservableCache
                            .Connect()
                            .ToCollection()
                            .Select(CountServersByAddress)
                            .Subscribe(ApplyGroupedCounts)
                            .DisposeWith(rootDisposables);
                        #endregion misc
                        #region caches and CollectionChanged observables
                        // Rebuilds all detector type models when the detector infos change or when
                        // the number of translation strings changes, so names are resolved again.
                        // CombineLatest emits only after both sources have produced a value.
                        root.Configuration.Settings.DetectorInfos.ObservableCache
                            .Connect()
                            .ToCollection()
                            .CombineLatest(root.Text.TranslationStrings.ObservableCache.CountChanged, (col, num) => (col, num))
                            .Subscribe(ApplyDetectorModels)
                            .DisposeWith(rootDisposables);
                        #endregion
                        #region converting observations to view models
                        // Holds the one live mapping subscription. ApplyTimeZone replaces it
                        // whenever the time zone changes, which disposes the previous one.
                        SerialDisposable detectorSubscription = new SerialDisposable();
                        // Null time zone values are filtered out, so mapping starts only once a
                        // zone is known.
                        timeZoneAndOffset.AsObservable()
                            .Where(x => x != null)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(ApplyTimeZone)
                            .DisposeWith(rootDisposables);
                        // The disposable is registered here so that the latest mapping
                        // subscription ends when the root is replaced or the view model is
                        // deactivated.
                        rootDisposables.Add(detectorSubscription);
                        #endregion converting observations to view models
                        #region aggregating
                        // Slices only after at least one response list and one settings value have
                        // both arrived. A later change to either re-slices using the latest of the
                        // other.
                        _observationViewModels
                            .CombineLatest(_currentSettingSelections)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(ApplySliceSelection)
                            .DisposeWith(rootDisposables);
                        #endregion aggregating
                        #region Requery command
                        // Enabled only when a scope has been published and it differs from the
                        // scope recorded at the last PoseQuery. Example: the last query used scope
                        // A and the current scope is A, so the command is disabled; the dates
                        // change and are reaffirmed to B, so it becomes enabled.
                        IObservable<bool> canExecute1 = this
                            .WhenAnyValue(_ => _.PreviouslyQueriedDateScope).CombineLatest(_currentScope)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Select(_ => _.Item1 != _.Item2 && _.Item2.HasValue);
                        // A fresh command is created for each root, and the view sees the new
                        // instance through the reactive property.
                        RequeryCommand = ReactiveCommand.CreateFromTask(DoRequery, canExecute1);
                        #endregion
                        #region master cache
                        ReadOnlyObservableCollection<DetectorInfo> detectorCollection;
                        // Mirrors the detector cache into detectorCollection while the
                        // subscription lives, so the collection empties its source of updates once
                        // rootDisposables is disposed.
                        root.Configuration.Settings.DetectorInfos.ObservableCache
                            .Connect()
                            .Bind(out detectorCollection)
                            .Subscribe()
                            .DisposeWith(rootDisposables);
                        // The refresh action and handler are stored in locals, so
                        // DetachDetectorSource removes the exact delegate that was attached.
                        Action refreshAction = RefreshDetectorSummary;
                        INotifyCollectionChanged notifyCollection = detectorCollection;
                        NotifyCollectionChangedEventHandler collectionChangedHandler = OnDetectorsChanged;
                        // The CollectionChanged handler is attached by hand, so it has to be
                        // detached when the root is replaced or at deactivation. That is done
                        // through DetachDetectorSource.
                        notifyCollection.CollectionChanged += collectionChangedHandler;
                        Disposable.Create(DetachDetectorSource).DisposeWith(rootDisposables);
                        // Items bound before the handler was attached raised no event, so the
                        // first summary is built here by hand.
                        refreshAction();
                        #endregion

                        // Candidates whose address fails to parse or whose server count is missing
                        // are dropped. Addresses must be distinct under ipAddressComparer, because
                        // ToDictionary throws on a repeated key.
                        Dictionary<IPAddress, int> CountServersByAddress(IReadOnlyCollection<GlobalBlockListCandidate> candidates)
                        {
                            return candidates
                                .Select(x => (ipAddress: IPAddressParser.Parse(x.IPAddress), numberOfServers: x.NumberOfServers))
                                .Where(x => x.ipAddress is not null && x.numberOfServers is not null)
                                .ToDictionary(x => x.ipAddress!, x => (int)x.numberOfServers!.Value, ipAddressComparer);
                        }

                        // Extra fields are ordered by translated name, falling back to the raw
                        // identifier when no translation exists. A field whose type string doesn't
                        // parse as ExtraFieldKind is left out of the model.
                        DetectorTypeModel BuildDetectorModel(DetectorInfo x)
                        {
                            List<ExtraFieldModel> fields = [];
                            foreach ((DetectorExtraFieldInfo f, string translated) in x.ExtraFields.Values
                                .Select(f => (f, translation.ResolveExtraFieldName(StringTable.Lookup(-274380560), x.Identifier, f.Identifier) ?? f.Identifier))
                                .OrderBy(x => x.Item2))
                            {
                                // An unparsable FieldCharacteristic does not drop the field; the
                                // characteristic is just left null.
                                if (Enum.TryParse(f.ExtraFieldType, out ExtraFieldKind type))
                                {
                                    FieldCharacteristic? characteristic = null;
                                    if (Enum.TryParse(f.FieldCharacteristic, out FieldCharacteristic c))
                                    {
                                        characteristic = c;
                                    }
                                    // The field is added without enumerated values when it names
                                    // no group or when the detector has no group under that name.
                                    // Otherwise the group and its translations are attached.
                                    if (f.EnumeratedValueGroupIdentifier is null ||
                                        !x.EnumeratedValueGroups.TryGetValue(f.EnumeratedValueGroupIdentifier, out EnumeratedValueGroup? enumeratedValuesGroup))
                                    {
                                        fields.Add(new ExtraFieldModel(translated, f.Identifier, type, characteristic, f.SuitableForObservationList == true, null, null));
                                        continue;
                                    }
                                    EnumeratedValueGroupModel translations = translation.ResolveEnumeratedValueGroup(StringTable.Lookup(-274380560), x.Identifier, enumeratedValuesGroup.Identifier);
                                    fields.Add(new ExtraFieldModel(
                                        translated,
                                        f.Identifier,
                                        type,
                                        characteristic,
                                        f.SuitableForObservationList == true,
                                        enumeratedValuesGroup,
                                        translations));
                                }
                            }
                            // When the detector name has no translation, the display name is a
                            // lookup-string prefix followed by the identifier.
                            return new DetectorTypeModel(
                                translation.ResolveDetectorName(StringTable.Lookup(-274380560), x.Identifier) ?? StringTable.Lookup(-274379132) + x.Identifier,
                                x.Identifier,
                                fields);
                        }

                        // The translation count only triggers the rebuild and is not otherwise
                        // used. The whole dictionary is replaced at once, so readers never see a
                        // half-built set of models.
                        void ApplyDetectorModels((IReadOnlyCollection<DetectorInfo> detectorInfos, int count) change)
                        {
                            AllDetectorTypeModels = change.detectorInfos
                                .ToDictionary(x => x.Identifier, x => BuildDetectorModel(x));
                        }

                        // A null Zone yields an empty zone ID. Only observations mapped after this
                        // call use the new zone; lists that were already emitted keep the zone
                        // they were built with.
                        void ApplyTimeZone(ParsedTZInfo timeZone)
                        {
                            string zoneId = timeZone?.Zone?.Id ?? string.Empty;
                            Tzid = zoneId;
                            // Responses with unposed or already-consumed IDs are dropped. Each
                            // accepted response becomes one list, mapped in the response's own
                            // order.
                            detectorSubscription.Disposable = observationsObservable
                                .Where(IsPosedResponse)
                                .Select(response => (IReadOnlyList<ObservationViewModel>)response.Observations
                                    .Select(MapObservation)
                                    .ToList())
                                .Subscribe(_observationViewModels);

                            ObservationViewModel MapObservation(BlipObservation observation)
                            {
                                return new ObservationViewModel(GetDetectorModelOrDefault(observation.ObservationTypeIdentifier), observation, zoneId);
                            }
                        }

                        // Unlike BuildDetectorModel, a field enters the condition list only when
                        // both its type and its characteristic parse. Every detector adds a
                        // value-group entry, even one with no usable fields.
                        void RefreshDetectorSummary()
                        {
                            ImmutableList<ConditionContext> allSuitable = ImmutableList<ConditionContext>.Empty;
                            ImmutableList<NamedValueGroups> allGroups = ImmutableList<NamedValueGroups>.Empty;
                            foreach (DetectorInfo x in detectorCollection)
                            {
                                string detectorInfoId = x.Identifier;
                                allGroups = allGroups.Add(new NamedValueGroups(detectorInfoId, x.EnumeratedValueGroups));
                                foreach (DetectorExtraFieldInfo f in x.ExtraFields.Values)
                                {
                                    if (Enum.TryParse(f.ExtraFieldType, out ExtraFieldKind type) && Enum.TryParse(f.FieldCharacteristic, out FieldCharacteristic characteristic))
                                    {
                                        allSuitable = allSuitable.Add(
                                            new ConditionContext(f.Identifier, detectorInfoId, f.EnumeratedValueGroupIdentifier, type, characteristic));
                                    }
                                }
                            }
                            // Publishes both immutable lists together, so subscribers always
                            // receive a matching pair.
                            _detectorInfo.Update((allSuitable, allGroups));
                        }

                        void OnDetectorsChanged(object? sender, NotifyCollectionChangedEventArgs e)
                        {
                            refreshAction();
                        }

                        void DetachDetectorSource()
                        {
                            notifyCollection.CollectionChanged -= collectionChangedHandler;
                            // Clearing the summary to null on deactivation, or until the next root's
                            // refresh, tells subscribers that the detector info is no longer current.
                            _detectorInfo.Update(null);
                        }
                    })
                    .DisposeWith(disposables);
            });

            // Sums per-address server counts into their mask groups. Example: two addresses in one
            // group with 3 and 4 servers give that group 7. The group dictionary is assigned
            // before the per-address one.
            void ApplyGroupedCounts(Dictionary<IPAddress, int> data)
            {
                GlobalBlocklistNumberOfServersSeenIPAddressMaskGroup = data.GroupBy(x => IPAddressMaskGroup.GetOrCreateBipGroup(x.Key))
                    .ToDictionary(x => x.Key, x => x.Sum(x => x.Value));
                GlobalBlocklistNumberOfServersSeenIPAddress = data;
            }

            // Reads the models at mapping time, so an observation mapped before its detector's
            // model exists gets a placeholder model with no extra fields, whose name is built from
            // lookup strings around the identifier.
            DetectorTypeModel GetDetectorModelOrDefault(string identifier)
            {
                IReadOnlyDictionary<string, DetectorTypeModel> models = AllDetectorTypeModels;
                if (models != null && models.TryGetValue(identifier, out DetectorTypeModel? model))
                {
                    return model;
                }
                return new DetectorTypeModel(StringTable.Lookup(-274368389) + identifier + StringTable.Lookup(-274370737), identifier, Array.Empty<ExtraFieldModel>());
            }

            // Calling QueryIsPosed also consumes the ID, so a later response that carries the same
            // query ID is filtered out.
            bool IsPosedResponse(BlipAccessReportResponseMessageFromService response)
            {
                return QueryIsPosed(response.QueryID);
            }

            // A null selection means no settings have been published yet, so nothing is sliced
            // until ReaffirmSettingSelection runs.
            void ApplySliceSelection((IReadOnlyList<ObservationViewModel>, SettingSelection?) _)
            {
                var (observationViewModels, selections) = _;
                if (selections is SettingSelection selectionsValid)
                {
                    this.SliceAndDice(observationViewModels, selectionsValid);
                }
            }
        }
        /// <summary>
        /// Display labels for the choice lists below. The same option instance appears in several
        /// lists, which keeps reference equality between selections built from them.
        /// </summary>
        private static ChoiceOption<ViewMode> ViewIPAccount { get; } = new ChoiceOption<ViewMode>("IP group → account name", ViewMode.IPAccount);
        private static ChoiceOption<ViewMode> ViewAccountIP { get; } = new ChoiceOption<ViewMode>("Account name → IP group", ViewMode.AccountIP);
        private static ChoiceOption<MasterCountKind> MasterCountAccount { get; } = new ChoiceOption<MasterCountKind>("Number of account names", MasterCountKind.Account);
        private static ChoiceOption<MasterCountKind> MasterCountIP { get; } = new ChoiceOption<MasterCountKind>("Number of IP groups", MasterCountKind.IP);
        private static ChoiceOption<MasterCountKind> MasterCountLog { get; } = new ChoiceOption<MasterCountKind>("Number of logged observations", MasterCountKind.Log);
        private static ChoiceOption<MetricKind> MasterSortAccountCount { get; } = new ChoiceOption<MetricKind>("number of account names", MetricKind.AccountCount);
        private static ChoiceOption<MetricKind> MasterSortAccountName { get; } = new ChoiceOption<MetricKind>("account name", MetricKind.AccountName);
        private static ChoiceOption<MetricKind> MasterSortLogCount { get; } = new ChoiceOption<MetricKind>("number of logged observations", MetricKind.LogCount);
        private static ChoiceOption<MetricKind> MasterSortIPCount { get; } = new ChoiceOption<MetricKind>("number of IP groups", MetricKind.IPCount);
        private static ChoiceOption<MetricKind> MasterSortIPAddress { get; } = new ChoiceOption<MetricKind>("IP group", MetricKind.IPAddress);
        private static ChoiceOption<DetailSortKind> DetailSortIPLogCount { get; } = new ChoiceOption<DetailSortKind>("number of logged observations", DetailSortKind.IPLogCount);
        private static ChoiceOption<DetailSortKind> DetailSortIPAddress { get; } = new ChoiceOption<DetailSortKind>("IP group", DetailSortKind.IPAddress);
        private static ChoiceOption<DetailSortKind> DetailSortAccountLogCount { get; } = new ChoiceOption<DetailSortKind>("number of logged observations", DetailSortKind.AccountLogCount);
        private static ChoiceOption<DetailSortKind> DetailSortAccountName { get; } = new ChoiceOption<DetailSortKind>("account name", DetailSortKind.AccountName);

        /// <summary>
        /// The allowed options for each view or view-and-count pair. SettingSelection carries these
        /// exact static instances, so equal choices produce equal selections.
        /// </summary>
        private static IReadOnlyList<ChoiceOption<ViewMode>> ViewOptions = [
            ViewIPAccount,
            ViewAccountIP
        ];

        private static IReadOnlyList<ChoiceOption<MasterCountKind>> MasterCountOptions_IPAccount = [
            MasterCountAccount,
            MasterCountLog
            ];

        private static IReadOnlyList<ChoiceOption<MasterCountKind>> MasterCountOptions_AccountIP = [
            MasterCountIP,
            MasterCountLog
        ];

        /// <summary>
        /// For each view, the master count to fall back to and its allowed list. Each fallback is
        /// the first entry of its list.
        /// </summary>
        private static IReadOnlyDictionary<ViewMode, (MasterCountKind coerceTo, IReadOnlyList<ChoiceOption<MasterCountKind>> options)> DefaultMasterCountForView =
            new Dictionary<ViewMode, (MasterCountKind coerceTo, IReadOnlyList<ChoiceOption<MasterCountKind>> options)>()
        {
            [ViewMode.AccountIP] = (MasterCountKind.IP, MasterCountOptions_AccountIP),
            [ViewMode.IPAccount] = (MasterCountKind.Account, MasterCountOptions_IPAccount),
        };

        private static IReadOnlyList<ChoiceOption<MetricKind>> MasterSortOptions_IPAccount_CountAccount = [
            MasterSortAccountCount,
            MasterSortIPAddress
        ];

        private static IReadOnlyList<ChoiceOption<MetricKind>> MasterSortOptions_IPAccount_CountLog = [
                MasterSortLogCount,
                MasterSortIPAddress
            ];

        private static IReadOnlyList<ChoiceOption<MetricKind>> MasterSortOptions_AccountIP_CountIP = [
          MasterSortIPCount,
          MasterSortAccountName
        ];

        private static IReadOnlyList<ChoiceOption<MetricKind>> MasterSortOptions_AccountIP_CountLog =
            [MasterSortLogCount,
                MasterSortAccountName];

        /// <summary>
        /// Keyed by the view and master count together, because the valid sorts depend on both.
        /// Only the four valid pairs are present, and a lookup with any other pair throws
        /// KeyNotFoundException.
        /// </summary>
        private static IReadOnlyDictionary<(ViewMode viewOption, MasterCountKind masterCountOption), (MetricKind coerceTo, IReadOnlyList<ChoiceOption<MetricKind>>)> DefaultMasterSortForViewAndMasterCount =
            new Dictionary<(ViewMode viewOption, MasterCountKind masterCountOption), (MetricKind coerceTo, IReadOnlyList<ChoiceOption<MetricKind>>)>()
            {
                [(ViewMode.AccountIP, MasterCountKind.IP)] = (MetricKind.IPCount, MasterSortOptions_AccountIP_CountIP),
                [(ViewMode.AccountIP, MasterCountKind.Log)] = (MetricKind.LogCount, MasterSortOptions_AccountIP_CountLog),
                [(ViewMode.IPAccount, MasterCountKind.Account)] = (MetricKind.AccountCount, MasterSortOptions_IPAccount_CountAccount),
                [(ViewMode.IPAccount, MasterCountKind.Log)] = (MetricKind.LogCount, MasterSortOptions_IPAccount_CountLog),
            };

        private static IReadOnlyList<ChoiceOption<DetailSortKind>> DetailSortOptions_IPAccount = [
            DetailSortAccountLogCount, DetailSortAccountName
        ];

        private static IReadOnlyList<ChoiceOption<DetailSortKind>> DetailSortOptions_AccountIP = [
                    DetailSortIPLogCount, DetailSortIPAddress
                ];

        /// <summary>
        /// Per view, the fallback detail sort and its allowed list; the fallback is the first
        /// entry.
        /// </summary>
        private static IReadOnlyDictionary<ViewMode, (DetailSortKind coerceTo, IReadOnlyList<ChoiceOption<DetailSortKind>> options)>
         DefaultDetailSortForView = new Dictionary<ViewMode, (DetailSortKind coerceTo, IReadOnlyList<ChoiceOption<DetailSortKind>> options)>()
        {
            [ViewMode.IPAccount] = (DetailSortKind.AccountLogCount, DetailSortOptions_IPAccount),
            [ViewMode.AccountIP] = (DetailSortKind.IPLogCount, DetailSortOptions_AccountIP),
        };

        private static InAppLogger _logger = InAppLog.MakeLogger(StringTable.Lookup(-274368405));
        private static readonly IPAddress _fallbackAddress = IPAddressParser.Parse(StringTable.Lookup(-274334693));
        #region properties and events with dependent behavior
        public ICurrentValue<IServiceConfigurationConnection> Endpoint { get; }
        #region activation
        public ViewModelActivator Activator { get; }
        #endregion activation
        #region setting state
        [Reactive]
        public bool SettingGroupSubnet
        {
            get => settingGroupSubnet;
            set => this.RaiseAndSetIfChanged(ref settingGroupSubnet, value);
        }
        [Reactive]
        public bool SettingUsernameCaseInsensitive
        {
            get => settingUsernameCaseInsensitive;
            set => this.RaiseAndSetIfChanged(ref settingUsernameCaseInsensitive, value);
        }
        [Reactive]
        public ViewMode SettingView
        {
            get => settingView;
            set => this.RaiseAndSetIfChanged(ref settingView, value);
        }
        [Reactive]
        public MasterCountKind SettingMasterCount
        {
            get => settingMasterCount;
            set => this.RaiseAndSetIfChanged(ref settingMasterCount, value);
        }
        [Reactive]
        public MetricKind SettingMasterSort
        {
            get => settingMasterSort;
            set => this.RaiseAndSetIfChanged(ref settingMasterSort, value);
        }
        [Reactive]
        public DetailSortKind SettingDetailSort
        {
            get => settingDetailSort;
            set => this.RaiseAndSetIfChanged(ref settingDetailSort, value);
        }
        #region preset defaults
        /// <summary>
        /// Snapshots the five scope properties into a value that compares by value, which lets
        /// ReaffirmScopeSelection and the requery check detect changes.
        /// </summary>
        public DateScope ToScope() => new(ScopeBeginDate, ScopeEndDate, ScopeDateTimeZoneToUse, ScopeSuccess, ScopeFailure);

        /// <summary>
        /// Checks view, master count, master sort and detail sort in that order and repairs the
        /// first invalid one. Every choice after it is reset to the defaults for that choice. The
        /// method reads the properties but never writes them back.
        /// </summary>
        public SettingSelection CoerceToValidState()
        {
            bool settingGroupSubnet = this.SettingGroupSubnet;
            bool settingUsernameCaseInsensitive = this.SettingUsernameCaseInsensitive;
            ViewMode view = SettingView;
            MasterCountKind masterCount = SettingMasterCount;
            MetricKind masterSort = SettingMasterSort;
            DetailSortKind detailSort = SettingDetailSort;
            #region coercion
            IReadOnlyList<ChoiceOption<MasterCountKind>>? masterCountOptions =
                view switch
                {
                    ViewMode.IPAccount => MasterCountOptions_IPAccount,
                    ViewMode.AccountIP => MasterCountOptions_AccountIP,
                    _ => null,
                };
            // An unknown view resets everything to the IP-to-account view with its defaults:
            // account count, account-count sort and account log-count detail sort.
            if (masterCountOptions is null)
            {
                ViewMode view1 = ViewMode.IPAccount;
                (MasterCountKind defaultMasterCount, IReadOnlyList<ChoiceOption<MasterCountKind>> defaultMasterCountOptions) = DefaultMasterCountForView[view1];
                (MetricKind defaultMasterSort, IReadOnlyList<ChoiceOption<MetricKind>> defaultMasterSortOptions) = DefaultMasterSortForViewAndMasterCount[(view1, defaultMasterCount)];
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view1];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view1, ViewOptions, defaultMasterCount, defaultMasterCountOptions, defaultMasterSort, defaultMasterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            // Example: the view is AccountIP with count Account, which is not in [IP, Log]. The
            // count becomes IP, the master sort IPCount and the detail sort IPLogCount, even if
            // those were already valid.
            if (!masterCountOptions.Any(_ => _.Value == masterCount))
            {
                (MasterCountKind coerceTo, IReadOnlyList<ChoiceOption<MasterCountKind>> defaultMasterCountOptions) = DefaultMasterCountForView[view];
                (MetricKind defaultMasterSort, IReadOnlyList<ChoiceOption<MetricKind>> defaultMasterSortOptions) = DefaultMasterSortForViewAndMasterCount[(view, coerceTo)];
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, coerceTo, defaultMasterCountOptions, defaultMasterSort, defaultMasterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            IReadOnlyList<ChoiceOption<MetricKind>>? masterSortOptions =
                view switch
                {
                    ViewMode.IPAccount when masterCount == MasterCountKind.Account => MasterSortOptions_IPAccount_CountAccount,
                    ViewMode.IPAccount when masterCount == MasterCountKind.Log => MasterSortOptions_IPAccount_CountLog,
                    ViewMode.AccountIP when masterCount == MasterCountKind.IP => MasterSortOptions_AccountIP_CountIP,
                    ViewMode.AccountIP when masterCount == MasterCountKind.Log => MasterSortOptions_AccountIP_CountLog,
                    _ => null,
                };
            // Covers a view and count pair with no sort list by rebuilding from the view's default
            // count.
            if (masterSortOptions is null)
            {
                (MasterCountKind defaultMasterCount, IReadOnlyList<ChoiceOption<MasterCountKind>> defaultMasterCountOptions) = DefaultMasterCountForView[view];
                (MetricKind defaultMasterSort, IReadOnlyList<ChoiceOption<MetricKind>> defaultMasterSortOptions) = DefaultMasterSortForViewAndMasterCount[(view, defaultMasterCount)];
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, defaultMasterCount, defaultMasterCountOptions, defaultMasterSort, defaultMasterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            // Example: the view is IPAccount with count Log and sort AccountCount, which is not in
            // [LogCount, IPAddress]. The sort becomes LogCount, and the detail sort is reset to
            // AccountLogCount.
            if (!masterSortOptions.Any(_ => _.Value == masterSort))
            {
                (MetricKind coerceTo, IReadOnlyList<ChoiceOption<MetricKind>> defaultMasterSortOptions) = DefaultMasterSortForViewAndMasterCount[(view, masterCount)];
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, masterCount, masterCountOptions, coerceTo, defaultMasterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            IReadOnlyList<ChoiceOption<DetailSortKind>>? detailSortOptions =
                view switch
                {
                    ViewMode.IPAccount => DetailSortOptions_IPAccount,
                    ViewMode.AccountIP => DetailSortOptions_AccountIP,
                    _ => null,
                };
            if (detailSortOptions is null)
            {
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, masterCount, masterCountOptions, masterSort, masterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            // Only the detail sort is replaced here; the validated view, count and sort are kept.
            if (!detailSortOptions.Any(_ => _.Value == detailSort))
            {
                (DetailSortKind defaultDetailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> defaultDetailSortOptions) = DefaultDetailSortForView[view];
                return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, masterCount, masterCountOptions, masterSort, masterSortOptions, defaultDetailSort, defaultDetailSortOptions);
            }
            #endregion
            // All four choices were valid, so the user's values pass through unchanged along with
            // their option lists.
            return new SettingSelection(settingGroupSubnet, settingUsernameCaseInsensitive, view, ViewOptions, masterCount, masterCountOptions, masterSort, masterSortOptions, detailSort, detailSortOptions);
        }
        #endregion preset defaults
        /// <summary>
        /// Valid only after ReaffirmScopeSelection has published a scope; before that the nullable
        /// is empty and reading Value throws InvalidOperationException.
        /// </summary>
        public DateScope CurrentScope => _currentScope.Value!.Value;
        [Reactive]
        public DateOnly ScopeBeginDate
        {
            get => scopeBeginDate;
            set => this.RaiseAndSetIfChanged(ref scopeBeginDate, value);
        }
        [Reactive]
        public DateOnly ScopeEndDate
        {
            get => scopeEndDate;
            set => this.RaiseAndSetIfChanged(ref scopeEndDate, value);
        }
        #region datetimezone convertibility
        [Reactive]
        public ScopeTimeZone ScopeDateTimeZoneToUse
        {
            get => scopeDateTimeZoneToUse;
            set => this.RaiseAndSetIfChanged(ref scopeDateTimeZoneToUse, value);
        }
        #endregion
        #region username case insensitive and includes failure
        [Reactive]
        public bool ScopeSuccess
        {
            get => scopeSuccess;
            set => this.RaiseAndSetIfChanged(ref scopeSuccess, value);
        }
        [Reactive]
        public bool ScopeFailure
        {
            get => scopeFailure;
            set => this.RaiseAndSetIfChanged(ref scopeFailure, value);
        }
        #endregion username case insensitive and includes failure
        public DetectorNameResolver TranslationUtilities
        {
            get => _translationUtilities;
        }
        /// <summary>
        /// Exposes the summary as a read-only current value; see _detectorInfo for when it is null.
        /// </summary>
        public ICurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?> CurrentDetectorInfo => _detectorInfo.CurrentValue;
        public IObservable<IReadOnlyList<ObservationViewModel>> Observations => _observationViewModels.AsObservable();
        [Reactive]
        public IReadOnlyDictionary<string, DetectorTypeModel> AllDetectorTypeModels
        {
            get => allDetectorTypeModels;
            set => this.RaiseAndSetIfChanged(ref allDetectorTypeModels, value);
        }
        /// <summary>
        /// Must run before the response for queryID arrives, or the mapping filter drops that
        /// response. Recording the current scope also disables RequeryCommand until the scope
        /// changes again.
        /// </summary>
        public void PoseQuery(Guid queryID)
        {
            _posedQueries = _posedQueries.Add(queryID);
            PreviouslyQueriedDateScope = _currentScope.Value;
        }

        /// <returns> whether successful </returns>
        public bool QueryIsPosed(Guid queryID)
        {
            // Remove returns the same set when the ID is absent, so a smaller count means a match.
            // Example: for {A, B}, asking for A stores {B} and returns true; asking for C returns
            // false and leaves the set as it is.
            ImmutableHashSet<Guid> removed = _posedQueries.Remove(queryID);
            if (removed.Count < _posedQueries.Count)
            {
                _posedQueries = removed;
                return true;
            }
            return false;
        }
        /// <summary>Generates a single sample dataset for UX purpose; fixed-to-predictable result if deterministicManualMode is true</summary>
        public void GenerateManualSample(bool deterministicManualMode)
        {
            // A fixed seed reproduces the same random sequence, and with it the same sample, on
            // every deterministic run.
            Random random = deterministicManualMode ? new Random(350086) : new Random();
            DateTime now = DateTime.UtcNow;
            DateTime observationStart = now.AddDays(-5d);
            var exampleIpGroups = Enumerable.Range(0, 9)
                .Select(_ => StringTable.Lookup(-274369388) + _)
                .ToArray();
            List<BlipObservation> observations = new List<BlipObservation>();
            // Deterministic mode adds no extra address groups; otherwise it adds 8 + 1 = 9 of
            // them.
            int? extraNumberOfExtraGroupsForEveryOther = deterministicManualMode ? 0 : 8;
            if (extraNumberOfExtraGroupsForEveryOther > 0)
            {
                // Each extra entry joins lookup strings with random numbers in 0–65534 and a final
                // number in 1–6.
                string[] extras = Enumerable.Range(0, (int)extraNumberOfExtraGroupsForEveryOther! + 1)
                    .Select(_ => StringTable.Lookup(-274369399)
                        + random.Next(0, 65535).ToString(StringTable.Lookup(-274366522))
                        + StringTable.Lookup(-274360490)
                        + random.Next(0, 65535).ToString(StringTable.Lookup(-274366522))
                        + StringTable.Lookup(-274377085)
                        + random.Next(1, 7))
                    .ToArray();
                exampleIpGroups = [.. exampleIpGroups, .. extras];
            }
            // Deterministic mode gives 8, so the addresses are picked from indices 1 to 7.
            // Otherwise the list holds 18 entries, the bound is 16, and picks come from indices 1
            // to 15.
            int maxIpIndexExclusive = 8 + (extraNumberOfExtraGroupsForEveryOther ?? 0);
            for (int k = 0; k < 120; ++k)
            {

                // Each observation gets its own fields: a fixed auth value and a count of 10 or 3
                // with even odds.
                BlipExtraFieldValue[] extraFields =
                [
                    new BlipExtraFieldStringValue(key: "auth", value: "basic"),
                        new BlipExtraFieldLongValue(key: "count", value: random.NextDouble() < 0.5d ? 10 : 3)
                ];
                string observationTypeIdentifier = "authentication-attempt";
                // About 30% of the samples succeed. About 18% of usernames take the first prefix,
                // and each prefix is followed by a digit from 0 to 9.
                bool success = random.NextDouble() < 0.3d;
                string username
                    = (random.NextDouble() < 0.18d ? "hobbit" : "pippin")
                    + random.Next(0, 10);
                string clientIP = exampleIpGroups[random.Next(1, maxIpIndexExclusive)];
                // The 120 samples start five days before now, one minute apart, each shifted by 0
                // to 59 seconds. Their IDs run from 9999000 to 9999119.
                var dt = observationStart.AddMinutes(k);
                var observation = new BlipObservation(
                    observationTypeIdentifier: observationTypeIdentifier,
                    success: success,
                    username: username,
                    ipAddress: clientIP,
                    timestampUTC: dt.AddSeconds(random.Next(0, 60)),
                    extraFields,
                    countryCode: null,
                    observationID: 9999000 + k);
                observations.Add(observation);
            }
            // The ID is posed before the response is pushed; the other order would have the
            // mapping filter drop it. Mapping happens only while the view model is activated and a
            // time zone has arrived.
            Guid s = Guid.NewGuid();
            this.PoseQuery(s);
            _madeUpObservationsSubject.OnNext(new BlipAccessReportResponseMessageFromService(observations: observations, moreObservations: false, queryID: s));
            return;
        }
        #endregion
        #region fields and properties with independent behavior
        [Reactive]
        public bool CanRequery
        {
            get => _canRequery;
            set => this.RaiseAndSetIfChanged(ref _canRequery, value);
        }
        /// <summary> e.g. "America/Los_Angeles" </summary>
        [Reactive]
        public string? Tzid
        {
            get => _tzid;
            set => this.RaiseAndSetIfChanged(ref _tzid, value);
        }
        /// <summary>
        /// Both dictionaries stay null until the first blocklist emission and are then replaced as
        /// whole dictionaries by ApplyGroupedCounts.
        /// </summary>
        public Dictionary<IPAddress, int> GlobalBlocklistNumberOfServersSeenIPAddress { get; set; }
        public Dictionary<IPAddressMaskGroup, int> GlobalBlocklistNumberOfServersSeenIPAddressMaskGroup { get; set; }
        /// <summary>
        /// DoRequery invokes whatever action is stored here, and RequeryCommand runs it.
        /// </summary>
        internal Action Requery { get; set; }
        [Reactive]
        public ReactiveCommand<Unit, Unit> RequeryCommand
        {
            get => requeryCommand;
            set => this.RaiseAndSetIfChanged(ref requeryCommand, value);
        }
        /// <summary>
        /// Has no await, so the action runs synchronously on the calling thread and an already
        /// completed task is returned.
        /// </summary>
        async Task DoRequery() => Requery();
        [Reactive]
        internal IReadOnlyList<TreeNode> TreeNodes
        {
            get => treeNodes;
            set => this.RaiseAndSetIfChanged(ref treeNodes, value);
        }
        [Reactive]
        public PeerFilterManager IPInfoContext
        {
            get => ipInfoContext;
            set => this.RaiseAndSetIfChanged(ref ipInfoContext, value);
        }
        [Reactive]
        public DiscriminatorKind? ActiveDiscriminator
        {
            get => _activeDiscriminator;
            set => this.RaiseAndSetIfChanged(ref _activeDiscriminator, value);
        }
        #endregion fields and properties with independent behavior
        #endregion properties and events with dependent behavior
        #region local setting state tracking
        [Reactive]
        public DateScope? PreviouslyQueriedDateScope
        { get => previouslyQueriedDateScope; set => this.RaiseAndSetIfChanged(ref previouslyQueriedDateScope, value); }
        /// <summary>
        /// Publishes a coerced snapshot only when it differs from the current one; equality covers
        /// all ten fields, including the option list references. The Setting properties keep
        /// whatever values were set on them.
        /// </summary>
        public void ReaffirmSettingSelection()
        {
            SettingSelection selections = CoerceToValidState();
            if (
                selections != _currentSettingSelections.Value
                )
            {
                _currentSettingSelections.Update(selections);
            }
        }

        /// <summary>
        /// Publishing a changed scope is what re-evaluates the RequeryCommand condition. An
        /// unchanged scope is not pushed again.
        /// </summary>
        public void ReaffirmScopeSelection()
        {
            DateScope scope = ToScope();
            if (
                scope != _currentScope.Value
                )
            {
                _currentScope.Update(scope);
            }
        }
        #endregion

        /// <summary>
        /// Compares by value over the five fields. The setters mutate only a copy held by the
        /// caller, so a published scope cannot change in place.
        /// </summary>
        public record struct DateScope
        {
            private DateOnly beginDate;
            private DateOnly endDate;
            private ScopeTimeZone timeZone;
            private bool success;
            private bool failure;

            public DateScope(DateOnly beginDate, DateOnly endDate, ScopeTimeZone timeZone, bool success, bool failure)
            {
                this.beginDate = beginDate;
                this.endDate = endDate;
                this.timeZone = timeZone;
                this.success = success;
                this.failure = failure;
            }

            public readonly DateOnly GetBeginDate() => beginDate;
            public void SetBeginDate(DateOnly value) => beginDate = value;
            public readonly DateOnly GetEndDate() => endDate;
            public void SetEndDate(DateOnly value) => endDate = value;
            public readonly ScopeTimeZone GetTimeZone() => timeZone;
            public void SetTimeZone(ScopeTimeZone value) => timeZone = value;
            public readonly bool GetSuccess() => success;
            public void SetSuccess(bool value) => success = value;
            public readonly bool GetFailure() => failure;
            public void SetFailure(bool value) => failure = value;

            /// <summary>
            /// Supplies the body of the record's generated ToString, writing each field after its
            /// lookup-string label.
            /// </summary>
            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append(StringTable.Lookup(-274369318));
                builder.Append(GetBeginDate().ToString());
                builder.Append(StringTable.Lookup(-274369329));
                builder.Append(GetEndDate().ToString());
                builder.Append(StringTable.Lookup(-274369284));
                builder.Append(GetTimeZone().ToString());
                builder.Append(StringTable.Lookup(-274352077));
                builder.Append(GetSuccess().ToString());
                builder.Append(StringTable.Lookup(-274374651));
                builder.Append(GetFailure().ToString());
                return true;
            }

            public readonly void Deconstruct(out DateOnly beginDate, out DateOnly endDate, out ScopeTimeZone timeZone, out bool success, out bool failure)
            {
                beginDate = GetBeginDate();
                endDate = GetEndDate();
                timeZone = GetTimeZone();
                success = GetSuccess();
                failure = GetFailure();
            }
        }

        /// <summary>
        /// One coerced settings snapshot, pairing each choice with the option list it was checked
        /// against, so the view can show the valid options next to the selected value.
        /// </summary>
        public record struct SettingSelection
        {
            private bool groupSubnet;
            private bool usernameCaseInsensitive;
            private ViewMode view;
            private IReadOnlyList<ChoiceOption<ViewMode>> viewOptions;
            private MasterCountKind masterCount;
            private IReadOnlyList<ChoiceOption<MasterCountKind>> masterCountOptions;
            private MetricKind masterSort;
            private IReadOnlyList<ChoiceOption<MetricKind>> masterSortOptions;
            private DetailSortKind detailSort;
            private IReadOnlyList<ChoiceOption<DetailSortKind>> detailSortOptions;

            public SettingSelection(bool groupSubnet, bool usernameCaseInsensitive,
                ViewMode view, IReadOnlyList<ChoiceOption<ViewMode>> viewOptions,
                MasterCountKind masterCount, IReadOnlyList<ChoiceOption<MasterCountKind>> masterCountOptions,
                MetricKind masterSort, IReadOnlyList<ChoiceOption<MetricKind>> masterSortOptions,
                DetailSortKind detailSort, IReadOnlyList<ChoiceOption<DetailSortKind>> detailSortOptions)
            {
                this.groupSubnet = groupSubnet;
                this.usernameCaseInsensitive = usernameCaseInsensitive;
                this.view = view;
                this.viewOptions = viewOptions;
                this.masterCount = masterCount;
                this.masterCountOptions = masterCountOptions;
                this.masterSort = masterSort;
                this.masterSortOptions = masterSortOptions;
                this.detailSort = detailSort;
                this.detailSortOptions = detailSortOptions;
            }

            public readonly bool GetGroupSubnet() => groupSubnet;
            public void SetGroupSubnet(bool value) => groupSubnet = value;
            public readonly bool GetUsernameCaseInsensitive() => usernameCaseInsensitive;
            public void SetUsernameCaseInsensitive(bool value) => usernameCaseInsensitive = value;
            public readonly ViewMode GetView() => view;
            public void SetView(ViewMode value) => view = value;
            public readonly IReadOnlyList<ChoiceOption<ViewMode>> GetViewOptions() => viewOptions;
            public void SetViewOptions(IReadOnlyList<ChoiceOption<ViewMode>> value) => viewOptions = value;
            public readonly MasterCountKind GetMasterCount() => masterCount;
            public void SetMasterCount(MasterCountKind value) => masterCount = value;
            public readonly IReadOnlyList<ChoiceOption<MasterCountKind>> GetMasterCountOptions() => masterCountOptions;
            public void SetMasterCountOptions(IReadOnlyList<ChoiceOption<MasterCountKind>> value) => masterCountOptions = value;
            public readonly MetricKind GetMasterSort() => masterSort;
            public void SetMasterSort(MetricKind value) => masterSort = value;
            public readonly IReadOnlyList<ChoiceOption<MetricKind>> GetMasterSortOptions() => masterSortOptions;
            public void SetMasterSortOptions(IReadOnlyList<ChoiceOption<MetricKind>> value) => masterSortOptions = value;
            public readonly DetailSortKind GetDetailSort() => detailSort;
            public void SetDetailSort(DetailSortKind value) => detailSort = value;
            public readonly IReadOnlyList<ChoiceOption<DetailSortKind>> GetDetailSortOptions() => detailSortOptions;
            public void SetDetailSortOptions(IReadOnlyList<ChoiceOption<DetailSortKind>> value) => detailSortOptions = value;

            /// <summary>
            /// The option lists are appended as objects, so their own ToString supplies that text.
            /// </summary>
            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append(StringTable.Lookup(-274368716));
                builder.Append(GetGroupSubnet().ToString());
                builder.Append(StringTable.Lookup(-274368728));
                builder.Append(GetUsernameCaseInsensitive().ToString());
                builder.Append(StringTable.Lookup(-274368699));
                builder.Append(GetView().ToString());
                builder.Append(StringTable.Lookup(-274368643));
                builder.Append(GetViewOptions());
                builder.Append(StringTable.Lookup(-274368618));
                builder.Append(GetMasterCount().ToString());
                builder.Append(StringTable.Lookup(-274368585));
                builder.Append(GetMasterCountOptions());
                builder.Append(StringTable.Lookup(-274368559));
                builder.Append(GetMasterSort().ToString());
                builder.Append(StringTable.Lookup(-274368525));
                builder.Append(GetMasterSortOptions());
                builder.Append(StringTable.Lookup(-274368530));
                builder.Append(GetDetailSort().ToString());
                builder.Append(StringTable.Lookup(-274369016));
                builder.Append(GetDetailSortOptions());
                return true;
            }

            public readonly void Deconstruct(out bool groupSubnet, out bool usernameCaseInsensitive,
                out ViewMode view, out IReadOnlyList<ChoiceOption<ViewMode>> viewOptions,
                out MasterCountKind masterCount, out IReadOnlyList<ChoiceOption<MasterCountKind>> masterCountOptions,
                out MetricKind masterSort, out IReadOnlyList<ChoiceOption<MetricKind>> masterSortOptions,
                out DetailSortKind detailSort, out IReadOnlyList<ChoiceOption<DetailSortKind>> detailSortOptions)
            {
                groupSubnet = GetGroupSubnet();
                usernameCaseInsensitive = GetUsernameCaseInsensitive();
                view = GetView();
                viewOptions = GetViewOptions();
                masterCount = GetMasterCount();
                masterCountOptions = GetMasterCountOptions();
                masterSort = GetMasterSort();
                masterSortOptions = GetMasterSortOptions();
                detailSort = GetDetailSort();
                detailSortOptions = GetDetailSortOptions();
            }
        }

        /// <summary>
        /// Selects whose time zone interprets the scope dates; backed by a byte.
        /// </summary>
        public enum ScopeTimeZone : byte
        {
            ConsoleTimeZone,
            ServiceTimeZone,
        }
    }
}
#endregion
