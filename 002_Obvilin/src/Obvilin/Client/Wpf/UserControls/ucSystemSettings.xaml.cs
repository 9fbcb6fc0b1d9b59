/*
 * Provides the WPF panel for system settings: logging on/off, which blocking provider is active,
 * and whether remote status is enabled, plus a live indicator of the remote status relay
 * connection. Two view models are built from the same stored Settings: one is edited by the
 * controls and the other stays as a baseline, and EnableButtons compares them to enable or disable
 * Save and Cancel. SetUniverse must run before anything else touches the settings, because
 * LoadSettings and the save path read _universe. It also subscribes to service events and to the
 * service's running state. Those callbacks marshal onto the UI thread and funnel into LoadSettings
 * or SetRemoteStatusInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Reactive.Linq;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon.WPF;
using IO = System.IO;
using System.ComponentModel;

namespace Obvilin.Client.Wpf.UserControls
{
    // Systeminställningar
    public partial class ucSystemSettings : SettingsControlWithUniverse
    {
        #region Variable definitions

        /// <summary>
        /// Working copy that the controls write into; compared against _initialSettingsModel to
        /// detect unsaved edits.
        /// </summary>
        private SystemSettingsViewModel _settingsModel;
        /// <summary>
        /// Baseline built from the same Settings instance at load time; never edited by the
        /// handlers, so any difference from _settingsModel means the user changed something.
        /// </summary>
        private SystemSettingsViewModel _initialSettingsModel;
        /// <summary>
        /// Parsed from the license's CurrentVersion; Version.TryParse leaves it null on failure,
        /// which ShowSettings renders as an empty label.
        /// </summary>
        private Version _latestVersion;
        private Universe _universe;

        /// <summary>
        /// Static, so the provider instances are created once and shared by every instance of this
        /// control.
        /// </summary>
        private static IBlockingProvider[] _allProviders;
        private BlockingProviderViewModel[] _blockingProviders;

        private UIStringsHelper _uiStrings = new UIStringsHelper("Core", "Wpf.ucSettings");

        private Tuple<int, string> _currSettings = null;
        
        /// <summary>
        /// True while LoadSettings/ShowSettings set the drop-down programmatically, so
        /// DropDownBlockingProvider_OnSelectionChanged ignores those selection changes instead of
        /// writing them back into the model.
        /// </summary>
        private bool _setInitial = false;

        /// <summary>
        /// Fixed in the constructor; when false, remote status is neither compared in EnableButtons
        /// nor written in btnSave_Click.
        /// </summary>
        private bool _supportsRemoteStatus;
        /// <summary>
        /// Last known enabled state, first read from stored settings in SetUniverse and later
        /// overwritten by each SetRemoteStatusInfo call; btnSave_Click compares against it to
        /// decide whether to show a message.
        /// </summary>
        private bool _isRemoteStatusEnabled = false;
        private bool _isRemoteStatusConnected = false;
        private bool _isServiceRunning = false;

        /// <summary>
        /// Kept so the connection display can be restored when the service reports it is running
        /// again.
        /// </summary>
        private RemoteStatusRelayActiveResponseServerInfo _lastKnownInfo = null;
        /// <summary>
        /// At most one info window is kept; the field is cleared when the window closes or the
        /// connection is lost.
        /// </summary>
        private RelayConnectionInfoWindow _relayConnectionInfoWindow = null;

        #endregion Variable definitions

        public ucSystemSettings()
        {
            this.InitializeComponent();

            // Remote status is offered only when AppStatus is not initialized; otherwise the
            // toggle and its extras are hidden and the unavailable label stays visible.
            _supportsRemoteStatus = !AppStatus.IsInitialized();
            if (_supportsRemoteStatus)
            {
                labelRemoteStatusUnavailable.Visibility = Visibility.Hidden;
            }
            else
            {
                panelRemoteStatusExtras.Visibility = Visibility.Hidden;
                checkEnableRemoteStatus.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Private methods

        /// <summary>
        /// Rebuilds both view models from freshly read Settings, reads the latest version from the
        /// local license, fills the provider drop-down and then pushes everything to the controls.
        /// Called on first setup, after save, on cancel and on every Settings service event.
        /// </summary>
        private void LoadSettings()
        {
            Obvilin.Client.Core.Settings settings = new Settings(_universe.RepositoryFactory);

            _settingsModel = new SystemSettingsViewModel(settings);
            _initialSettingsModel = new SystemSettingsViewModel(settings);

            ObvilinLicense dbUtil = new ObvilinLicense(_universe);
            Tuple<LocalLicenseStatus, LocalDatabase.License> versionResult = dbUtil.CheckLocalLicense(_universe.RepositoryFactory());
            Version.TryParse(versionResult.Item2.CurrentVersion, out _latestVersion);

            // Blocking Provider:
            LazyInitializer.EnsureInitialized(ref _allProviders, () =>
                BlockingProviders.BlockingProviderTypes.Select(t => Activator.CreateInstance(t) as IBlockingProvider).ToArray());

            // The first entry has a null ProviderName to stand for no provider, so a null
            // BlockingProvider in the model selects it.
            List<BlockingProviderViewModel> vms = new List<BlockingProviderViewModel>();

            // First, the option for no Blocking Provider.
            vms.Add(new BlockingProviderViewModel()
            {
                ProviderName = null, // no value!
                FriendlyName = WpfHelpers.NoneLabel
            });

            // Then, the list of 3rd-party providers that can be activated.
            foreach (IBlockingProvider bp in _allProviders)
            {
                // Providers whose WindowsVersionAllowed is false are not offered in the drop-down.
                if (!bp.WindowsVersionAllowed)
                    continue; // to next provider

                BlockingProviderViewModel blockingProvider = new BlockingProviderViewModel()
                {
                    ProviderName = bp.ProviderName,
                    FriendlyName = bp.FriendlyName
                };

                vms.Add(blockingProvider);
            }

            // Must be set before ItemsSource changes, because rebinding raises SelectionChanged;
            // ShowSettings clears it only after SelectedValue is applied.
            _setInitial = true;
            dropDownBlockingProvider.ItemsSource = vms;

            ShowSettings();
        }

        private void ShowSettings()
        {
            // Logging:
            rbLoggingOn.IsChecked = _settingsModel.IsLogging;
            // Both radio buttons are set explicitly; the resulting Checked events write the same
            // value back through RadioButton_Checked.
            rbLoggingOff.IsChecked = !_settingsModel.IsLogging;

            checkEnableRemoteStatus.IsChecked = _settingsModel.RemoteStatusEnabled;

            // Blocking Provider:
            dropDownBlockingProvider.SelectedValue = _settingsModel.BlockingProvider;
            // From here on, user selections in the drop-down flow into _settingsModel.
            _setInitial = false;
            UpdateIsDry();

            // Versions:
            labelThisVersionValue.Text = _settingsModel.ThisVersion == null ? string.Empty : _settingsModel.ThisVersion.ToString();
            labelLatestVersionValue.Text = _latestVersion == null ? string.Empty : _latestVersion.ToString();

            // Both models were just built from the same Settings, so unless a handler changed
            // _settingsModel in between, this disables Save and Cancel.
            EnableButtons();
        }

        public override void ProvideStatus()
        {
            // Re-evaluates the dry-run banner whenever the host asks this panel for its status.
            UpdateIsDry();
        }

        /// <summary>
        /// Checks status and updates the status bar accordingly.
        /// </summary>
        private void UpdateIsDry()
        {
            // Is dry run?
            bool isDryRun = _settingsModel.BlockingProvider == "DryRun_BlockingProvider";

            // Show status.
            if (isDryRun)
            {
                // The check is an exact string match, so only that provider name shows the red
                // warning; any other value, including null for no provider, hides the status.
                UpdateStatus("Blockering i torrkörningsläge!", "Inga blockeringar har gjorts än, då torrkörningsläget är aktiverat.", Brushes.Red, Brushes.White);
            }
            else
            {
                HideStatus();
            }
        }

        #endregion Private methods

        #region Event handlers

        private void linkLabelOpenBrowser_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UrlLauncher.OpenHomePage();
        }

        private void linkLabelLoggingInfo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            InfoPresenter info = InfoPresenter.Instance;
            info.HeaderText = _uiStrings.LocalizedString("header.Logging");
            info.MainText = _uiStrings.LocalizedString("desc.Logging");
            info.ShowInfo();
        }

        /// <summary>
        /// Writes the edited values onto a fresh Settings object, then announces the change. The
        /// BlockingProvider event goes out only when the provider actually differs, and the whole
        /// panel is then reloaded.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = new Settings(_universe.RepositoryFactory);

            settings.LogLevel = _settingsModel.LogLevelCode;

            // When remote status is unsupported, the stored RemoteStatusEnabled value is left
            // untouched.
            if(_supportsRemoteStatus)
            {
                settings.RemoteStatusEnabled = _settingsModel.RemoteStatusEnabled;

                // Show MessageBox if value changed by user.
                if(settings.RemoteStatusEnabled != _isRemoteStatusEnabled)
                {
                    // Only shown when the new value differs from _isRemoteStatusEnabled; for
                    // example, enabling when it was off shows the up-to-two-minutes notice.
                    if(settings.RemoteStatusEnabled)
                    {
                        MessageBox.Show("Fjärrstatus är påslagen. Det kan ta upp till 2 minuter innan programmet ansluter till servern, och/eller, börjar sända status. Kolla i din Inbox hos Obvilin om du vill bekräfta det.");
                    }
                    else
                    {
                        MessageBox.Show("Fjärrstatus är avstängd. Det kan ta upp till 15 sekunder innan statussändningen upphör.");
                    }
                }
            }

            // Register our own change, so we don't need to notify ourselves of changes in a future service event.
            _universe.ServiceEventsPublisher.SendEvent(new DatabaseChangeServiceEvent("Settings"), false);

            // Compares the value currently stored with the edited one; if equal, no provider event
            // is sent at all.
            if (settings.BlockingProvider != _settingsModel.BlockingProvider)
            {
                settings.BlockingProvider = _settingsModel.BlockingProvider;

                // The Blocking Provider change must be served immediately.
                var changedBP = new DatabaseChangeServiceEvent("BlockingProvider");
                _universe.ServiceEventsPublisher.SendEvent(changedBP, false);
                // Also raised locally so this process reacts to the provider change immediately.
                SendEventLocal(changedBP);
            }

            // Now, reload settings!
            this.LoadSettings();

            // The reload just before this makes the baseline equal the saved values, so Save and
            // Cancel become disabled again.
            WpfHelpers.ShowSavedMsgBox(null);
        }

        /***************************** Logging **************************************/

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_settingsModel == null)
                return; // prevent NullRef during initialization of components

            // A null IsChecked counts as off. Since rbLoggingOn is read regardless of sender,
            // Checked on either button yields the same result.
            _settingsModel.IsLogging = rbLoggingOn.IsChecked.HasValue && rbLoggingOn.IsChecked.Value;

            EnableButtons();
        }

        /***************************** General **************************************/

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Discards edits by reloading both models from stored settings.
            LoadSettings();
        }

        internal override void SetUniverse(Universe universe)
        {
            // Must be assigned first; the subscriptions and LoadSettings below all depend on it.
            _universe = universe;

            // Any Settings event leads to a full reload through ServiceEventHandler, which also
            // discards unsaved edits.
            _universe.ServiceEventsSubscriber.SubscribeToEvent(ServiceEventHandler, "Settings", new string[] { "Settings" });
            _universe.ServiceEventsSubscriber.SubscribeToEvent(HandleRemoteStatusInfo, "RemoteStatusResponse", new string[0]);

            Settings settings = new Settings(_universe.RepositoryFactory);
            bool isRemoteStatusEnabled = settings.RemoteStatusEnabled;
            _isRemoteStatusEnabled = isRemoteStatusEnabled;

            // The running-state callback may arrive off the UI thread, so display changes go
            // through Dispatcher.BeginInvoke. When the service stops, the display is shown as
            // having no connection info. When it runs, _lastKnownInfo is shown again.
            CurrentService.IsRunning.Subscribe(currentlyRunning =>
                {
                    _isServiceRunning = currentlyRunning;
                    if (!currentlyRunning)
                    {
                        Dispatcher.BeginInvoke((Action)delegate
                        {
                            SetRemoteStatusInfo(null, _isRemoteStatusEnabled);
                        });
                    }
                    else
                    {
                        Dispatcher.BeginInvoke((Action)delegate
                        {
                            SetRemoteStatusInfo(_lastKnownInfo, _isRemoteStatusEnabled);
                        });
                    }
                });

            // Tell eventhandler thread to get info about current status
            _universe.ServiceEventsPublisher.SendEvent(new RemoteStatusCheckRelayActiveServiceEvent(), false);
            // Until a relay response arrives, the indicator starts in the no-info state.
            SetRemoteStatusInfo(null, _isRemoteStatusEnabled);

            LoadSettings();
        }

        private void HandleRemoteStatusInfo(ServiceEvent[] obj)
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                // Only the first response of that type in the batch is used; if there is none, the
                // display treats remote status as disconnected and disabled.
                var infoResponse = obj.OfType<RemoteStatusRelayActiveResponseServiceEvent>().FirstOrDefault();

                SetRemoteStatusInfo(infoResponse == null ? null : infoResponse.ServerInfo(), infoResponse == null ? false : infoResponse.IsRemoteStatusEnabled());
            });
        }

        /// <summary>
        /// Records the state and chooses the indicator. Info with a relay certificate shows
        /// connected. Info without one shows connected but not sending. With no info, enabled and
        /// the service running, it shows that same not-sending state. With no info, enabled and the
        /// service stopped, it shows not connected with the timeout text. With no info and
        /// disabled, it shows not connected.
        /// </summary>
        private void SetRemoteStatusInfo(RemoteStatusRelayActiveResponseServerInfo info, bool isRemoteStatusEnabled)
        {
            _isRemoteStatusEnabled = isRemoteStatusEnabled;
            _lastKnownInfo = info;
            if (info != null)
            {
                buttonConnectionInfo.IsEnabled = true;
                _isRemoteStatusConnected = true;
                if(info.RelayServerCertificate() != null)
                {
                    circleTopStatus.Style = FindResource("RelayConnectedWithLastSendCircle") as Style;
                    labelTopStatus.Style = FindResource("RelayConnectedWithLastSendLabel") as Style;
                    labelTopStatus.Content = "Ansluten";
                } 
                else
                {
                    circleTopStatus.Style = FindResource("RelayConnectedCircle") as Style;
                    labelTopStatus.Style = FindResource("RelayConnectedLabel") as Style;
                    labelTopStatus.Content = "Ansluten, skickar ej rapporter";
                }
            }
            else
            {
                // If there is no info, then there is not an accepted connection
                _isRemoteStatusConnected = false;
                // Losing the connection closes any open info window, since it would describe a
                // connection that no longer exists.
                if (_relayConnectionInfoWindow != null)
                {
                    _relayConnectionInfoWindow.Close();
                    _relayConnectionInfoWindow = null;
                }
                buttonConnectionInfo.IsEnabled = false;
                if(isRemoteStatusEnabled)
                {
                    if(_isServiceRunning)
                    {
                        circleTopStatus.Style = FindResource("RelayConnectedCircle") as Style;
                        labelTopStatus.Style = FindResource("RelayConnectedLabel") as Style;
                        labelTopStatus.Content = "Ansluten, skickar ej rapporter";
                    }
                    else
                    {
                        circleTopStatus.Style = FindResource("RelayNotConnectedCircle") as Style;
                        labelTopStatus.Style = FindResource("RelayNotConnectedLabel") as Style;
                        labelTopStatus.Content = "Ansluten, skickar ej rapporter på grund av timeout";
                    }
                }
                else
                {
                    circleTopStatus.Style = FindResource("RelayNotConnectedCircle") as Style;
                    labelTopStatus.Style = FindResource("RelayNotConnectedLabel") as Style;
                    labelTopStatus.Content = "Ej ansluten";
                }
            }
        }

        private void ServiceEventHandler(ServiceEvent[] serviceEvents)
        {
            // The event contents are ignored; any matching event reloads everything.
            this.LoadSettings();
        }

        private void DropDownBlockingProvider_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_setInitial)
                return;
            if (_settingsModel == null)
                return; // prevent NullRef during initialization of components

            // Yields null for the no-provider entry.
            _settingsModel.BlockingProvider = dropDownBlockingProvider.SelectedValue as string;

            EnableButtons();
        }

        /// <summary>
        /// Save and Cancel are enabled only while at least one compared value differs. For example,
        /// switching logging on and then back off makes the models equal again and disables both
        /// buttons. Remote status is compared only when supported.
        /// </summary>
        private void EnableButtons()
        {
            if (_settingsModel == null || _initialSettingsModel == null)
                return;

            bool isNotChanged = _settingsModel.IsLogging == _initialSettingsModel.IsLogging &&
                _settingsModel.BlockingProvider == _initialSettingsModel.BlockingProvider && 
                (_supportsRemoteStatus ? (_settingsModel.RemoteStatusEnabled == _initialSettingsModel.RemoteStatusEnabled) : true);

            btnSave.IsEnabled = !isNotChanged;
            btnCancel.IsEnabled = !isNotChanged;
        }

        #endregion Event handlers

        private void linkLabelBlockingProvider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            InfoPresenter info = InfoPresenter.Instance;
            info.HeaderText = "Blockering";
            info.MainText = "Ange vilken programvara som ska blockera internetåtkomst. Du behöver ha installerat och aktiverat " +
                "respektive program innan det blir aktivt.";
            info.ShowInfo();
        }

        private void btnOpenLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // The log folder is a "log" directory next to the parent of the entry assembly's
            // directory.
            string logFolder = IO.Path.Combine(IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"..\log");
            if(!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch
                {
                    // If the folder cannot be created, the click does nothing.
                    return;
                }
            }

            // The folder path itself is handed to Process.Start.
            Process.Start(logFolder);
        }

        #region Fjärrstatus

        /// <summary>
        /// Checked and Unchecked share the same logic: both read the checkbox's current state
        /// rather than assuming the new value.
        /// </summary>
        private void CheckEnableRemoteStatus_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_settingsModel == null)
                return; // prevent NullRef during initialization of components

            _settingsModel.RemoteStatusEnabled = checkEnableRemoteStatus.IsChecked.HasValue && checkEnableRemoteStatus.IsChecked.Value;

            EnableButtons();
        }

        private void CheckEnableRemoteStatus_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsModel == null)
                return; // prevent NullRef during initialization of components

            _settingsModel.RemoteStatusEnabled = checkEnableRemoteStatus.IsChecked.HasValue && checkEnableRemoteStatus.IsChecked.Value;

            EnableButtons();
        }

        private void ButtonConnectionInfo_OnClick(object sender, RoutedEventArgs e)
        {
            // Reuses a single window: a new one is created only when none is open; otherwise the
            // existing one is shown and brought forward.
            if (_relayConnectionInfoWindow == null)
            {
                _relayConnectionInfoWindow = new RelayConnectionInfoWindow();
                // Clearing the field on Closing lets the next click create a fresh window.
                _relayConnectionInfoWindow.Closing += (object o, CancelEventArgs args) => 
                {
                    _relayConnectionInfoWindow = null;
                };
                _relayConnectionInfoWindow.SetUniverse(_universe);
                _relayConnectionInfoWindow.Show();
            } 
            else
            {
                _relayConnectionInfoWindow.Show();
                _relayConnectionInfoWindow.Activate();
            }
        }
        #endregion Fjärrstatus
    }
}
