using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.Service;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// The settings application that Program.Main runs in an interactive session. Startup shows
    /// the please-hold window with the boot phases, connects to the service's event hub, builds
    /// this process's universe over the same local database, and once the universe is ready opens
    /// the settings window (or, without a usable licence, the welcome window first). Provider log
    /// events from the service are kept per provider for DetectorSummary and in one list for ucDebug.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The blacklist provider whose entries the local blacklist page edits.
        /// </summary>
        internal const string BlacklistProviderName = "LocalBlacklist";

        /// <summary>
        /// A growing log the UI binds to read-only; CollectionChanged reports each addition.
        /// </summary>
        public interface IObservableCollection<T> : INotifyCollectionChanged
        {
            ReadOnlyObservableCollection<T> ReadOnlyObservableCollection { get; }
        }

        private sealed class ObservableLog<T> : IObservableCollection<T>
        {
            private readonly ObservableCollection<T> _items = new ObservableCollection<T>();
            private readonly ReadOnlyObservableCollection<T> _readOnly;

            public ObservableLog()
            {
                _readOnly = new ReadOnlyObservableCollection<T>(_items);
            }

            public ReadOnlyObservableCollection<T> ReadOnlyObservableCollection
            {
                get { return _readOnly; }
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged
            {
                add { _items.CollectionChanged += value; }
                remove { _items.CollectionChanged -= value; }
            }

            public void Add(T item)
            {
                _items.Add(item);
            }
        }

        private readonly Dictionary<string, ObservableLog<LogItemWithImportance>> _providerLogs = new Dictionary<string, ObservableLog<LogItemWithImportance>>();
        private readonly ObservableLog<string> _allLogs = new ObservableLog<string>();
        private PleaseHoldForObvilinWindow _pleaseHold;
        private Universe _universe;

        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The log of one provider; the empty key holds the general (not provider-specific) log.
        /// </summary>
        internal IObservableCollection<LogItemWithImportance> GetProviderLogs(string providerKey)
        {
            return ProviderLog(providerKey);
        }

        internal IObservableCollection<string> AllLogs
        {
            get { return _allLogs; }
        }

        private ObservableLog<LogItemWithImportance> ProviderLog(string providerKey)
        {
            return _providerLogs.GetOrAddNew(providerKey ?? string.Empty);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            _pleaseHold = new PleaseHoldForObvilinWindow();
            Program._setBootPhaseAction = phase => _pleaseHold.Dispatcher.BeginInvoke(new Action(() => _pleaseHold.SetPhase(phase)));
            _pleaseHold.Show();

            try
            {
                Program.SetBootPhase("Connecting to the Obvilin service");
                var events = new ServiceEventHub(new ObvilinClientServiceEventTransportHub());
                events.SubscribeToEvent(OnProviderLogEvents, new ProviderLogServiceEvent(string.Empty, string.Empty, false).ServiceEventType);

                Program.SetBootPhase("Opening the local database");
                var repositoryFactory = new RepositoryFactory(() => new ObvilinLocalDBContext());
                var allowListRepository = new WhitelistRepository(repositoryFactory);
                _universe = new Universe(allowListRepository.Whitelist, new PardonHandler(),
                    new FirewallInstructions(new FirewallBanInstructionRepository(repositoryFactory)), repositoryFactory,
                    events, events, new EventMailer(), new ServerCommunication(Constants.SERVICE_URL),
                    new ArchiveDataRepository(repositoryFactory));
                allowListRepository.SetUniverse(_universe);
                _universe.LoadExportableSettingsGroupModels();

                Program.SetBootPhase("Waiting for the Obvilin service");
                _universe.ReadyToRunTask.ContinueWith(OnUniverseReady, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                FailStart(ex);
            }
        }

        private void OnUniverseReady(Task readyTask)
        {
            if (readyTask.IsFaulted)
            {
                FailStart(readyTask.Exception.GetBaseException());
                return;
            }
            if (((Task<bool>)readyTask).Result)
            {
                OpenSettings();
                return;
            }

            var welcome = new regWelcome();
            welcome.SetUniverse(_universe);
            welcome.OnOKToStart += (s, args) =>
            {
                _universe.LastKnownLicenseNumber = args.LicenseKey;
                _universe.LicenseBecameAvailable();
                OpenSettings();
            };
            welcome.OnAbort += (s, args) => Shutdown();
            EndBoot();
            MainWindow = welcome;
            welcome.Show();
        }

        private void OpenSettings()
        {
            var settingsWindow = new SettingsWindow(_universe);
            EndBoot();
            MainWindow = settingsWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            settingsWindow.Show();
        }

        private void EndBoot()
        {
            Program._setBootPhaseAction = null;
            if (_pleaseHold != null)
            {
                _pleaseHold.Hide();
            }
        }

        private void FailStart(Exception ex)
        {
            wLog2.Log("Obvilin client could not start: " + ex, 5);
            _pleaseHold.ForceClose();
            MessageBox.Show("Obvilin could not start: " + ex.Message, "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }

        private void OnProviderLogEvents(ServiceEvent[] serviceEvents)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var evt in serviceEvents.OfType<ProviderLogServiceEvent>())
                {
                    ProviderLog(evt.ProviderName).Add(new LogItemWithImportance(evt.Log, evt.Important));
                    _allLogs.Add(string.IsNullOrEmpty(evt.ProviderName) ? evt.Log : evt.ProviderName + ": " + evt.Log);
                }
            }));
        }
    }
}
