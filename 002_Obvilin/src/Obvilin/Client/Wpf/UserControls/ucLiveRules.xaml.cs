/*
 * A WPF settings control that hands the live rules editor a contract built from the current
 * Universe. ProvideStatus wraps the stored universe and this control in a Contract, which creates
 * a SettingsModel and an IP link handler. The SettingsModel in turn creates a DataModelImpl. That
 * data model tracks the universe's firewall ban instructions as radar models and signals each
 * change through a reactive subject. Its mutations pardon a ban or whitelist its range, then
 * publish a database change event. SetUniverse must run before ProvideStatus, because building the
 * data model reads FirewallInstructions from the stored universe.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Client;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for ucLiveRules.xaml
    /// </summary>
    public partial class ucLiveRules : SettingsControlWithUniverse
    {
        public ObservableCollection<LiveRuleViewModel> LiveRules;
        /// <summary>
        /// Set by SetUniverse and read only when ProvideStatus builds a contract.
        /// </summary>
        private Universe _universe;

        public ucLiveRules()
        {
            InitializeComponent();
        }

        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        public override void ProvideStatus()
        {
            // Each call builds a fresh Contract, and with it a fresh SettingsModel, DataModelImpl
            // and BanInstructionsChanged subscription.
            liveRules.SetContract(new Contract(_universe, this));
        }

        /// <summary>
        /// Only exposes the three objects created in its constructor.
        /// </summary>
        private class Contract : Obvilin.ClientCommon.WPF.LiveRules.IContract
        {
            private readonly Universe _universe;
            private readonly SettingsControlWithUniverse _settingsControl;
            private ILiveRulesEditorPanelModel _dataModel;
            private Core.UniverseIPLinkHandler _ipLinkHandler;

            public Contract(Universe universe, SettingsControlWithUniverse settingsControl)
            {
                _universe = universe;
                _settingsControl = settingsControl;
                _dataModel = new SettingsModel(_universe, settingsControl);
                _ipLinkHandler = new Core.UniverseIPLinkHandler(_universe);
            }

            public ILiveRulesEditorPanelModel EditorPanelModel { get { return _dataModel; } }
            public ISettingsControl SettingsControl { get { return _settingsControl; } }
            public IIPLinkHandler IPLinkHandler { get { return _ipLinkHandler; } }
        }

        /// <summary>
        /// Keeps the control so that DataModelImpl can route change events back through it.
        /// </summary>
        private class SettingsModel : ILiveRulesEditorPanelModel, ISettingsPanelModel, IRadarModel
        {
            private Universe _universe;
            private ILiveRulesDataModel _dataModel;
            private readonly SettingsControlWithUniverse _settingsControl;

            public SettingsModel(Universe universe, SettingsControlWithUniverse settingsControl)
            {
                _universe = universe;
                _settingsControl = settingsControl;
                // Passes itself so the nested data model can reach the private
                // AnnounceChangeLocally.
                _dataModel = new DataModelImpl(_universe, this);
            }

            public ILiveRulesDataModel DataModel { get { return _dataModel; } }

            /// <summary>
            /// Delivers the event only through this control's SendEventLocal. The service-wide send
            /// happens separately in AddToWhitelist.
            /// </summary>
            private void AnnounceChangeLocally(DatabaseChangeServiceEvent evt)
            {
                _settingsControl.SendEventLocal(evt);
            }

            public CurrentValue<bool> IsManualModeCurrentValue
            {
                get { return ManualMode.CurrentIsManualModelValue; }
            }

            private class DataModelImpl : ILiveRulesDataModel, ISettingsPanelModel, IRadarModel, ILiveRulesDataMutation
            {
                private readonly Universe _universe;
                private readonly SettingsModel _settingsModel;
                /// <summary>
                /// The whole array is replaced on every change and never edited in place.
                /// </summary>
                private RBanInstruction[] _entryModels = new RBanInstruction[0];
                private readonly System.Reactive.Subjects.Subject<bool> _changesSubject = new System.Reactive.Subjects.Subject<bool>();

                public DataModelImpl(Universe universe, SettingsModel settingsModel)
                {
                    _universe = universe;
                    _settingsModel = settingsModel;
                    _universe.FirewallInstructions.BanInstructionsChanged += FirewallInstructionsOnBanInstructionsChanged;
                    // Seeds AllEntries with the instructions already present. The OnNext it raises
                    // reaches no one yet, since a plain Subject does not replay.
                    FirewallInstructionsOnBanInstructionsChanged(_universe.FirewallInstructions.BanInstructions);
                }

                private void FirewallInstructionsOnBanInstructionsChanged(BanInstruction[] instructions)
                {
                    // Maps one radar model per instruction, so three instructions give a new
                    // three-entry array that replaces the old one.
                    _entryModels = instructions.Select(bi => bi.ToRadarModel()).ToArray();
                    // The payload is always true. Subscribers only learn that something changed
                    // and must re-read AllEntries.
                    _changesSubject.OnNext(true);
                }

                public RBanInstruction[] AllEntries { get { return _entryModels; } }

                public ILiveRulesDataMutation Mutation { get { return this; } }
                /// <summary>
                /// AsObservable hides the subject, so consumers cannot push values into it.
                /// </summary>
                public IObservable<bool> ChangesObservable { get { return _changesSubject.AsObservable(); } }

                public void AddPardon(RBanInstruction banInstruction)
                {
                    // The pardon covers only the range's FirstAddress and is stamped with the
                    // current UTC time.
                    _universe.PardonHandler.AddPardon(new BanPardon(banInstruction.FilteredIPRange.FirstAddress, DateTime.UtcNow), false);
                }

                public void AddToWhitelist(RBanInstruction banInstruction, string description)
                {
                    var whitelistRepository = new WhitelistRepository(_universe.RepositoryFactory);
                    // The stored text is a resolved prefix followed by the local time, formatted
                    // with a resolved format string.
                    whitelistRepository.AddIPRange(banInstruction.FilteredIPRange, StringResolver.GetString(2036243650) + DateTime.Now.ToString(StringResolver.GetString(2036258816)));
                    var evt = new DatabaseChangeServiceEvent(StringResolver.GetString(2036244123));
                    // The same event object is sent through the service publisher and then raised
                    // locally on this control.
                    _universe.ServiceEventsPublisher.SendEvent(evt, false);
                    _settingsModel.AnnounceChangeLocally(evt);
                }

                /// <summary>
                /// Returns the same shared ManualMode value as SettingsModel.
                /// </summary>
                public CurrentValue<bool> IsManualModeCurrentValue
                {
                    get { return ManualMode.CurrentIsManualModelValue; }
                }
            }
        }
    }
}
