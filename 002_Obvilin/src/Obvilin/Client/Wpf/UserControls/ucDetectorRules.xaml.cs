/*
 * A settings control that hosts a detector rule editor for one detector and wires it to that
 * detector's rule repository and to service events. SetUniverse must run before
 * SetDetectorMetadata, because the nested contract dereferences the stored universe when it is
 * built. The contract forwards local rule edits outward through the publisher and the settings
 * control. Incoming change events for the same detector are turned into a boolean stream the
 * editor can observe.
 */
namespace Obvilin.Client.Wpf.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using static Obvilin.ClientCommon.Core.AllKnownDetectors;
    using Obvilin.ClientCommon.WPF;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Obvilin.ClientCommon.Core;
    using System.Reactive.Subjects;
    using System.Reactive.Linq;

    public partial class ucDetectorRules : SettingsControlWithUniverse
    {
        private Universe _universe;
        private DetectorMetadata _detectorMetadata;

        public ucDetectorRules()
        {
            this.InitializeComponent();
        }

        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        internal void SetDetectorMetadata(DetectorMetadata detectorMetadata, bool anyNonSystem)
        {
            _detectorMetadata = detectorMetadata;

            // Audit validity checking is switched on only for the detector whose name equals this
            // one resolved string, and off for every other detector.
            if (detectorMetadata.DetectorName == StringResolver.GetString(2036259358))
            {
                detectorRuleEditor.CheckAuditValidity = true;
            }
            else
            {
                detectorRuleEditor.CheckAuditValidity = false;
            }

            var scopeControl = detectorMetadata.GetRuleScopeEditControl();
            detectorRuleEditor.SetRuleScopeEditingControl(scopeControl, detectorMetadata);

            detectorRuleEditor.SetDetectorInfo(detectorMetadata.DetectorName, detectorMetadata.ObservationTypeName, detectorMetadata.FriendlyName, detectorMetadata.RuleCriteriaFields);
            // Each call builds a new contract, which subscribes to service events and creates a
            // repository for the given detector.
            detectorRuleEditor.SetContract(new UniverseContract(_universe, this, _detectorMetadata));

            // The indicator image is updated only when anyNonSystem is true; otherwise it keeps
            // its previous image.
            if (anyNonSystem)
            {
                this.UpdateIndicatorImage(this.MakeIndicator(detectorMetadata.IsSystemProvided));
            }
        }

        /// <summary>
        /// Returns a bitmap for system-provided detectors and null for others, so the indicator can
        /// be cleared.
        /// </summary>
        private ImageSource MakeIndicator(bool isSystemProvided)
        {
            if (isSystemProvided)
            {
                string path = StringResolver.GetString(2036327624);
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                // UriSource has to be set between BeginInit and EndInit. The single-string Uri
                // constructor throws UriFormatException if the resolved path is not an absolute
                // URI.
                logo.UriSource = new Uri(path);
                logo.EndInit();
                return logo;
            }
            else
            {
                return null;
            }

        }

        public override void ProvideStatus() { }

        // Interface of the control's data to the rule editor:
        private class UniverseContract : DetectorRuleEditor.IContract
        {
            private readonly Universe _universe;
            private readonly SettingsControlWithUniverse _settingsControl;
            private readonly IRuleRepository _repository;
            /// <summary>
            /// Emits true once per incoming event batch that reports a rule change for this
            /// detector.
            /// </summary>
            private readonly Subject<bool> _changesSubject = new Subject<bool>();

            /// <summary>
            /// The detector name is used to tag outgoing change events and to filter incoming ones.
            /// </summary>
            private string _detectorType;
            private string _observationType;

            public UniverseContract(Universe universe, SettingsControlWithUniverse settingsControl, DetectorMetadata detectorMetadata)
            {
                _universe = universe;
                _settingsControl = settingsControl;
                _detectorType = detectorMetadata.DetectorName;
                _observationType = detectorMetadata.ObservationTypeName;
                _universe.ServiceEventsSubscriber.SubscribeToEvent(new Action<ServiceEvent[]>(ServiceEventHandler), StringResolver.GetString(2036242494), new string[] { StringResolver.GetString(2036259095) });
                // The repository is not tied to a specific rule; it is keyed by detector type,
                // observation type and the rule criteria fields.
                _repository = new Obvilin.Client.Repository.DetectorRuleRepositoryFactory(_universe.RepositoryFactory).GetNonSpecificRepository(_detectorType, _observationType, detectorMetadata.RuleCriteriaFields);
            }

            private void ServiceEventHandler(ServiceEvent[] events)
            {
                // A batch with no change for this detector is ignored. A batch with several
                // matching events still produces only one notification.
                if (!DetectorRulesChangedServiceEvent.IsChangeOfThisDetector(_detectorType, events)) return;
                _changesSubject.OnNext(true);
            }

            public IRuleRepository RuleRepository
            {
                get { return _repository; }
            }

            /// <summary>
            /// The same event goes to the service publisher and to the local settings control, so
            /// listeners in both places learn of the edit.
            /// </summary>
            public void AnnounceChange()
            {
                DetectorRulesChangedServiceEvent ev = new DetectorRulesChangedServiceEvent(_detectorType);
                _universe.ServiceEventsPublisher.SendEvent(ev, false);
                _settingsControl.SendEventLocal(ev);
            }
            public IObservable<bool> ChangesObservable
            {
                // AsObservable hides the Subject, so consumers can subscribe but cannot push
                // values into it.
                get { return _changesSubject.AsObservable(); }
            }
            public ISettingsControl SettingsControl
            {
                get {return _settingsControl;}
            }
        }

    }
}
