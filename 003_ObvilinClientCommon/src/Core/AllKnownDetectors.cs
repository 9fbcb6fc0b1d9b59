using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Windows.Controls;
using Obvilin.Client;
using Obvilin.Client.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Every detector DetectorBundleDiscovery finds (the same instances the engine runs), with
    /// what the screens, the rule repositories and the archive need of each. Found once, on
    /// first use.
    /// </summary>
    public static class AllKnownDetectors
    {
        private static readonly object _lock = new object();
        private static List<DetectorMetadata> _discovered;
        private static DetectorMetadata[] _inDetectorOrder;

        /// <summary>
        /// The management screens of the detectors of this library, by detector class.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> _managementUIs = new Dictionary<Type, Func<object>>
        {
            { typeof(WinlogonDetectorBundle), () => new WinlogonConcreteManagementUI() },
            { typeof(SQLLogonDetectorBundle), () => new SQLConcreteManagementUI() },
            { typeof(SMTPExchangeDetectorBundle), () => new SMTPExchangeConcreteManagementUI() },
            { typeof(CountryMetaDetectorBundle), () => new CountryMetaConcreteManagementUI() },
        };

        private static DetectorMetadata[] All
        {
            get
            {
                lock (_lock)
                {
                    if (_inDetectorOrder == null)
                    {
                        _discovered = new List<DetectorMetadata>();
                        var register = typeof(AllKnownDetectors).GetMethod("Register", BindingFlags.NonPublic | BindingFlags.Static);
                        DetectorBundleDiscovery.Discover(register, null, true);
                        _inDetectorOrder = _discovered.OrderBy(m => m.Priority).ThenBy(m => m.DetectorName, StringComparer.Ordinal).ToArray();
                    }
                    return _inDetectorOrder;
                }
            }
        }

        [UsedImplicitly]
        private static void Register<TRule, TObservation>(IDetector<TRule, TObservation> detectorBundle)
            where TRule : BaseRule, new()
            where TObservation : BaseObservation, new()
        {
            Func<object> makeUI;
            var ui = _managementUIs.TryGetValue(detectorBundle.GetType(), out makeUI) ? (IDetectorUIInterface<TRule, TObservation>)makeUI() : null;
            _discovered.Add(DetectorMetadata.Create(detectorBundle, ui));
        }

        public static DetectorMetadata[] GetAllMetadataInDetectorOrder()
        {
            return All.ToArray();
        }

        public static Dictionary<string, DetectorMetadata> GetAllMetadataByDetectorName()
        {
            return All.ToDictionary(m => m.DetectorName);
        }

        /// <summary>
        /// Null when no such detector is known.
        /// </summary>
        public static DetectorMetadata GetDetectorByName(string detectorName)
        {
            return All.FirstOrDefault(m => m.DetectorName == detectorName);
        }

        public static DetectorMetadata GetDetectorByObservationType(string observationType)
        {
            return All.FirstOrDefault(m => m.ObservationTypeName == observationType);
        }

        public static bool IsMetaDetector(string providerName)
        {
            var metadata = GetDetectorByName(providerName);
            return metadata != null && metadata.IsMetaDetector;
        }

        /// <summary>
        /// Calls method (generic in the observation type, taking the metadata and the store, then
        /// arguments) on target once per detector, and hands the results, in detector order, to
        /// combine.
        /// </summary>
        public static TResult CallForEveryStore<TPart, TResult>(MethodInfo method, object target, Func<TPart[], TResult> combine, params object[] arguments)
        {
            var parts = All.Select(m => (TPart)method.MakeGenericMethod(m.ObservationType).Invoke(target, new object[] { m, m.ObservationStore }.Concat(arguments).ToArray())).ToArray();
            return combine(parts);
        }

        /// <summary>
        /// An observation with the country the country meta detector found for it (null when none).
        /// </summary>
        public class BaseObservationAndCountryCode
        {
            public BaseObservationAndCountryCode(BaseObservation baseObservation, string countryCode)
            {
                BaseObservation = baseObservation;
                CountryCode = countryCode;
            }

            public BaseObservation BaseObservation { get; private set; }
            public string CountryCode { get; private set; }
        }

        public class DetectorMetadata
        {
            private readonly IDetectorInfoAdapterGeneric _adapter;
            private readonly string _friendlyName;
            private readonly string _usageWarning;
            private readonly int _priority;
            private readonly bool _isSystemProvided;
            private readonly Type _observationType;
            private readonly Lazy<ObservationStore> _observationStore;
            private readonly Func<IDetectorRule[]> _getDefaultRules;
            private readonly Func<IRuleScopeEditingUserControlNonSpecific> _getRuleScopeEditControl;
            private readonly Func<object[]> _getConditionCustomFieldEditors;
            private readonly DetectorExtraFieldInfo[] _conditionDefaultFieldEditors;
            private readonly Delegate _queryObservationsDelegate;

            private DetectorMetadata(IDetectorInfoAdapterGeneric adapter, string friendlyName, string usageWarning, int priority, bool isSystemProvided, Type observationType,
                Func<IDetectorRule[]> getDefaultRules, Func<IRuleScopeEditingUserControlNonSpecific> getRuleScopeEditControl, Func<object[]> getConditionCustomFieldEditors,
                DetectorExtraFieldInfo[] conditionDefaultFieldEditors, Func<DetectorMetadata, Delegate> makeQueryObservationsDelegate)
            {
                _adapter = adapter;
                _friendlyName = friendlyName;
                _usageWarning = usageWarning;
                _priority = priority;
                _isSystemProvided = isSystemProvided;
                _observationType = observationType;
                _getDefaultRules = getDefaultRules;
                _getRuleScopeEditControl = getRuleScopeEditControl;
                _getConditionCustomFieldEditors = getConditionCustomFieldEditors;
                _conditionDefaultFieldEditors = conditionDefaultFieldEditors;
                _observationStore = new Lazy<ObservationStore>(() => new ObservationStore(adapter.DetectorType, adapter.ObservationType, adapter.ObservationFields,
                    Path.GetDirectoryName(typeof(AllKnownDetectors).Assembly.Location)));
                _queryObservationsDelegate = makeQueryObservationsDelegate(this);
            }

            internal static DetectorMetadata Create<TRule, TObservation>(IDetector<TRule, TObservation> detector, IDetectorUIInterface<TRule, TObservation> ui)
                where TRule : BaseRule, new()
                where TObservation : BaseObservation, new()
            {
                var adapter = DetectorInfoAdapter<TRule, TObservation>.Get(detector);
                var attribute = (DetectorAttribute)detector.GetType().GetCustomAttributes(typeof(DetectorAttribute), false).FirstOrDefault();
                // the failure window is the detector's trigger; a meta detector only lists what to block
                bool hideFailureWindow = adapter.IsMetaDetector;
                Func<IRuleScopeEditingUserControlNonSpecific> getScopeEditor = () =>
                {
                    var editor = ui == null ? null : ui.GetRuleScopeEditor();
                    return editor == null ? null : new RuleScopeEditingNonSpecific<TRule>(editor, hideFailureWindow);
                };
                var defaultFieldEditors = ui == null ? new DetectorExtraFieldInfo[0] : adapter.ObservationFields.Where(f => ui.ShouldProvideStandardConditionEditorForObservationField(f.Name)).ToArray();
                Func<DetectorMetadata, Delegate> makeQueryDelegate = metadata =>
                    new Func<DateTime, DateTime, Func<IQueryable<TObservation>, IQueryable<TObservation>>, CompositeDisposable, IQueryable<TObservation>>(
                        (start, stop, handler, compositeDisposable) => metadata.ObservationStore.QueryObservations(start, stop, handler, compositeDisposable));
                return new DetectorMetadata(adapter, detector.FriendlyDetectorName, detector.UsageWarning, attribute == null ? 0 : attribute.Priority,
                    detector.GetType().Assembly == typeof(AllKnownDetectors).Assembly, typeof(TObservation),
                    () => detector.GetDefaultRules().Select(r => adapter.ToIDetectorRule(r)).ToArray(),
                    getScopeEditor,
                    () => ui == null ? null : ui.GetConditionEditors(),
                    defaultFieldEditors, makeQueryDelegate);
            }

            public string DetectorName { get { return _adapter.DetectorType; } }
            public string FriendlyName { get { return _friendlyName; } }
            public string ObservationTypeName { get { return _adapter.ObservationType; } }
            public Type ObservationType { get { return _observationType; } }
            public bool IsMetaDetector { get { return _adapter.IsMetaDetector; } }
            /// <summary>
            /// A detector of this library, not one loaded from a provider folder.
            /// </summary>
            public bool IsSystemProvided { get { return _isSystemProvided; } }
            public string UsageWarning { get { return _usageWarning; } }
            internal int Priority { get { return _priority; } }
            public IDetectorInfoAdapterGeneric Adapter { get { return _adapter; } }
            public DetectorExtraFieldInfo[] RuleCriteriaFields { get { return _adapter.RuleCriteriaFields; } }
            public DetectorExtraFieldInfo[] ObservationFields { get { return _adapter.ObservationFields; } }
            public ObservationStore ObservationStore { get { return _observationStore.Value; } }

            /// <summary>
            /// The string observation fields the access log offers its standard text condition for.
            /// </summary>
            public DetectorExtraFieldInfo[] ConditionDefaultFieldEditors { get { return _conditionDefaultFieldEditors; } }

            /// <summary>
            /// Func&lt;DateTime, DateTime, Func&lt;IQueryable&lt;TObservation&gt;, IQueryable&lt;TObservation&gt;&gt;, CompositeDisposable, IQueryable&lt;TObservation&gt;&gt;
            /// over this detector's archive.
            /// </summary>
            public Delegate QueryObservationsDelegate { get { return _queryObservationsDelegate; } }

            /// <summary>
            /// The detector's own access log conditions, an IConditionEditing&lt;TObservation&gt;[]; null when none.
            /// </summary>
            public object[] GetConditionCustomFieldEditors()
            {
                return _getConditionCustomFieldEditors();
            }

            /// <summary>
            /// A new scope editor for the rule editor; null when the detector has none.
            /// </summary>
            public IRuleScopeEditingUserControlNonSpecific GetRuleScopeEditControl()
            {
                return _getRuleScopeEditControl();
            }

            public IDetectorRule[] GetDefaultRules()
            {
                return _getDefaultRules();
            }

            public string GetAccessReportFormattedAccount(BaseObservation observation)
            {
                return _adapter.GetAccessReportFormattedAccount(observation);
            }

            public string GetAccessReportFormattedExtra(BaseObservation observation)
            {
                return _adapter.GetAccessReportFormattedExtra(observation);
            }

            /// <summary>
            /// Pairs each observation with the country the country meta detector archived for it:
            /// the one of this observation type with the same address and time.
            /// </summary>
            public IList<BaseObservationAndCountryCode> WrapObservationsAndCountryCodes(IList<BaseObservation> observations)
            {
                var countryMeta = GetDetectorByName(DetectorTypes.CountryMetaDetector);
                var codes = new Dictionary<Tuple<string, DateTime>, string>();
                if (countryMeta != null && !IsMetaDetector && observations.Any())
                {
                    var countryObservations = countryMeta.ObservationStore
                        .QueryStreamObservationsOrderedLateToEarly(observations.Min(o => o.UTCTimestamp), observations.Max(o => o.UTCTimestamp))
                        .Select(o => countryMeta.Adapter.ReadBackObservation(o.Observation))
                        .OfType<CountryMetaDetectorObservation>()
                        .Where(c => c.RealObservationType == ObservationTypeName);
                    foreach (var countryObservation in countryObservations)
                    {
                        codes[Tuple.Create(countryObservation.IP, countryObservation.UTCTimestamp)] = countryObservation.CountryCode;
                    }
                }
                return observations.Select(o => new BaseObservationAndCountryCode(o, codes.GetOrDefault(Tuple.Create(o.IP, o.UTCTimestamp)))).ToList();
            }
        }

        /// <summary>
        /// A detector's scope editor as the rule editor takes it, for any rule type.
        /// </summary>
        private class RuleScopeEditingNonSpecific<TRule> : IRuleScopeEditingUserControlNonSpecific
            where TRule : BaseRule
        {
            private readonly IRuleScopeEditingUserControl<TRule> _editor;
            private readonly bool _hideFailureWindow;

            public RuleScopeEditingNonSpecific(IRuleScopeEditingUserControl<TRule> editor, bool hideFailureWindow)
            {
                _editor = editor;
                _hideFailureWindow = hideFailureWindow;
            }

            public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter) { _editor.ValidateRuleScope(reporter); }

            public void UpdateUIForRule(BaseRule rule, BaseRule[] otherRules)
            {
                var extra = _editor as IRuleScopeEditingUserControlExtra<TRule>;
                if (extra != null)
                {
                    extra.UpdateUIForRule((TRule)rule, otherRules.OfType<TRule>().ToArray());
                }
            }

            public void SaveChangesToRule(BaseRule rule) { _editor.SaveChangesToRule((TRule)rule); }
            public void ReadOnlyStateChanged(bool isReadOnly) { _editor.ReadOnlyStateChanged(isReadOnly); }
            public void RegisterTriggerValidationAction(Action useToTriggerValidation) { _editor.RegisterTriggerValidationAction(useToTriggerValidation); }
            public bool HideFailureWindow { get { return _hideFailureWindow; } }
            public UserControl Control { get { return _editor.Control; } }
        }
    }
}
