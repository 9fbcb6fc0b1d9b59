using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ActiproSoftware.Products;
using ActiproSoftware.Windows.Themes;
using ActiproSoftware.Windows.Themes.Generation;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ReactiveUI;
using Splat;
using Obvilin.Console.Common;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared;
using Obvilin.Known;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Console.Windows;
using Obvilin.Console.Common.Connections;
using Obvilin.RelayNode.NodeClientCommon;

namespace Shell
{
    /// <summary>
    /// Interaction logic for App.
    /// </summary>
    public sealed partial class App : Application
    {
        private readonly RootViewModel rootViewModel;
        private DispatcherContext dispatcherContext;
        private MutableCurrentValue<Unit> timeChangedSubject;
        public IObservable<Unit> timeChanged;
        private DispatcherTimer clockTimer;
        public MutableCurrentValue<Unit> RefreshSignal;
        public IObservable<Unit> refreshStream;
        private static AppPaths serviceHost;
        private static CleanupScheduler serviceState;
        private global::ThemeMode? systemThemeMode;
        private global::ThemeMode? userThemeMode;
        private BrushProvider shellCoordinator;
        private bool isNonProduction;
        private BlipObvilinNetworkEnvironment platformInfo;
        private ActionHolder? clientInfo;
        private ServiceInfo serviceInfo;
        private bool startupScheduled;
        private NodeCertificateManager notificationManager;
        private RemoteApiClient directoryClient;
        private IUpgradeService? activityTracker;
        private NodeHub? networkState;
        private StorageBundle? storageBundle;
        private NodeIdentity? activeTarget;
        private MainWindow2? dataStore;
        private DailyLogWriter appLog;
        private LoggerProvider loggerProvider;
        private NodeKeyContext<NodeIdentity, CertificateKeyProvider> DeviceRegistry;
        private DailyLogWriter logger;
        private System.Threading.Timer refreshTimer;
        private DiscoveredNodesTracker? discoveredNodes;
        private bool isShellCreated;
        private readonly NodeNameCache nodeNameCache = new NodeNameCache();
        private readonly Pipeline pipeline = new Pipeline();
        private Subject<Unit> themeChangedSubject = new Subject<Unit>();
        private MutableCurrentValue<global::ThemeMode> themeModeState = new MutableCurrentValue<global::ThemeMode>(global::ThemeMode.Light, Lifetime.AppLifetime);
        private readonly MutableCurrentValue<DisplayMode> displayModeState = new MutableCurrentValue<DisplayMode>(DisplayMode.NicknameInsteadOf, null);
        private TaskCompletionSource<bool> readySignal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TrackingSetting mainScheduler = SchedulerHubFactory.Create();
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private readonly SwitchingObservable<IDiscoveredEndpoint> loggingSubject = new SwitchingObservable<IDiscoveredEndpoint>();
        private Dictionary<long, LoginCoordinator> sessionCache = new Dictionary<long, LoginCoordinator>();
        private readonly SerialCurrentValue<ImmutableHashSet<string>> loggingFlags = new SerialCurrentValue<ImmutableHashSet<string>>(ImmutableHashSet<string>.Empty, (Lifetime?)null);
        private Action<ImmutableHashSet<string>> loggingFlagsSink = DelegateCache.Instance.DefaultLoggingFlagsHandler;
        private readonly MutableCurrentValue<IReadOnlyList<AuthenticationTicket>> availableItems = new MutableCurrentValue<IReadOnlyList<AuthenticationTicket>>(Array.Empty<AuthenticationTicket>(), Lifetime.AppLifetime);
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly MutableCurrentValue<NodeKeyContext<NodeIdentity, CertificateKeyProvider>?> pendingTargets = new MutableCurrentValue<NodeKeyContext<NodeIdentity, CertificateKeyProvider>?>(null, Lifetime.AppLifetime);
        private readonly MutableCurrentValue<AppDataStore?> settingsHolder = new MutableCurrentValue<AppDataStore?>(null, Lifetime.AppLifetime);

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            PlatformRegistrationManager.SetRegistrationNamespaces(new RegistrationNamespace[]
            {
                RegistrationNamespace.Wpf
            });
            IPAddressParser.Register(IPAddressConversions.Parse, IPAddressConversions.Format);
            MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(CompositeResolver.Create(new IMessagePackFormatter[]
            {
                new BlipDataFormatter()
            }, new IFormatterResolver[]
            {
                StandardResolver.Instance
            }));
            Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetCallingAssembly());
            MessageRouter.Initialize(new BusEndpoint(StringTable.Lookup(-274373735)));
            ChangeStream<NodeConnectionViewModel>.Initialize();
            rootViewModel = new RootViewModel();
            RefreshSignal = new MutableCurrentValue<Unit>(Unit.Default, Lifetime.AppLifetime);
            refreshStream = RefreshSignal.CurrentValue;
            timeChangedSubject = new MutableCurrentValue<Unit>(Unit.Default, Lifetime.AppLifetime);
            timeChanged = timeChangedSubject.CurrentValue;
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        private static bool isServiceStarted = false;
        private static readonly string lightThemeName = StringTable.Lookup(-274373745);
        private static readonly string darkThemeName = StringTable.Lookup(-274373725);
        private static readonly CancellationTokenSource shutdownSource = new CancellationTokenSource();

        internal RootViewModel GetRootViewModel()
        {
            return rootViewModel;
        }

        internal DispatcherContext GetDispatcherContext()
        {
            return dispatcherContext;
        }

        private void SetDispatcherContext(DispatcherContext context)
        {
            dispatcherContext = context;
        }

        private void OnSystemTimeChanged(object? sender, EventArgs e)
        {
            timeChangedSubject.Update(Unit.Default);
        }

        internal NodeNameCache GetNodeNameCache()
        {
            return nodeNameCache;
        }

        /// <summary>
        /// Gets an observable that updates whenever the system time is changed.
        /// </summary>
        public IObservable<Unit> GetTimeChanged()
        {
            return timeChanged;
        }

        public IObservable<Unit> GetRefreshStream()
        {
            return refreshStream;
        }

        internal static AppPaths GetServiceHost()
        {
            return serviceHost;
        }

        private static void SetServiceHost(AppPaths paths)
        {
            serviceHost = paths;
        }

        /// <summary>
        /// Starts the background service work.
        /// </summary>
        /// <param name="paths">The paths the service runs with.</param>
        /// <exception cref="InvalidOperationException">Thrown when the service has already been started.</exception>
        internal static void StartService(AppPaths paths)
        {
            var runner = new PeriodicRunner();
            if (isServiceStarted)
            {
                throw new InvalidOperationException(StringTable.Lookup(-274373680));
            }

            SetServiceHost(paths);
            serviceState = new CleanupScheduler();
            runner.cancelToken = shutdownSource.Token;
            Task.Run(runner.RunPeriodically);
            isServiceStarted = true;
        }

        internal Pipeline GetPipeline()
        {
            return pipeline;
        }

        internal global::ThemeMode GetThemeMode()
        {
            if (userThemeMode is null)
            {
                return systemThemeMode ?? global::ThemeMode.Light;
            }

            return userThemeMode.Value;
        }

        internal void ToggleThemeMode()
        {
            if (GetThemeMode() == global::ThemeMode.Light)
            {
                ApplyThemeMode(global::ThemeMode.Dark);
                return;
            }

            ApplyThemeMode(global::ThemeMode.Light);
        }

        internal bool? IsDarkTheme()
        {
            if (userThemeMode.HasValue)
            {
                return userThemeMode.Value == global::ThemeMode.Dark;
            }

            return null;
        }

        /// <summary>
        /// Updates the color mode based on the given value.
        /// </summary>
        /// <param name="colorMode">The color mode.</param>
        internal void ApplyThemeMode(global::ThemeMode? colorMode)
        {
            userThemeMode = colorMode;
            if (colorMode is not null)
            {
                ThemeManager.RegisterAutomaticThemes(null, null, null);
                ThemeManager.CurrentTheme = colorMode.Value == global::ThemeMode.Dark ? darkThemeName : lightThemeName;
            }
            else
            {
                ThemeManager.RegisterAutomaticThemes(lightThemeName, darkThemeName, null);
            }
            RefreshTheme();
        }

        /// <summary>
        /// Gets an observable that updates when the theme changes.
        /// </summary>
        public IObservable<Unit> GetThemeChanged()
        {
            return themeChangedSubject;
        }

        public BrushProvider GetThemeSwitcher()
        {
            return shellCoordinator;
        }

        /// <summary>
        /// Gets an observable of the color mode setting.
        /// </summary>
        /// <returns></returns>
        internal ICurrentValue<global::ThemeMode> GetThemeState()
        {
            return themeModeState.CurrentValue;
        }

        /// <summary>
        /// Updates the themes.
        /// </summary>
        private void RefreshTheme()
        {
            var isDarkMode = GetThemeMode() == global::ThemeMode.Dark;

            base.Resources.MergedDictionaries.Last().MergedDictionaries[0].Source = isDarkMode
                ? new Uri(StringTable.Lookup(-274374120), UriKind.RelativeOrAbsolute)
                : new Uri(StringTable.Lookup(-274373635), UriKind.RelativeOrAbsolute);

            themeChangedSubject.OnNext(Unit.Default);
            if (themeModeState.Value != GetThemeMode())
            {
                themeModeState.Update(GetThemeMode());
            }
        }

        internal ICurrentValue<DisplayMode> GetDisplayModeState()
        {
            return displayModeState.CurrentValue;
        }

        internal ActionHolder? ClientInfo
        {
            get => clientInfo;
            private set => clientInfo = value;
        }

        internal ServiceInfo GetServiceInfo()
        {
            return serviceInfo;
        }

        private void InitializeServices()
        {
            appLog = new DailyLogWriter(StringTable.Lookup(-274367182));
            isNonProduction = GetServiceHost().Options?.GetIsSecure() ?? false;
            platformInfo = isNonProduction ? BlipObvilinNetworkEnvironment.Debug : BlipObvilinNetworkEnvironment.Production;
            dataStore = new MainWindow2();
            ExternalLauncher.SetFallbackHandler(ShowErrorMessage);
            logger = new DailyLogWriter(null);
            InAppLog.SetInAppLogger(LogPair);
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            EndpointConnectionManager.Shared.SetLogger(LogIfMatch);
            Task.Run(LoadFirstNodeAsync);
            loggerProvider = new LoggerProvider(logger);
            Task.Run(StartupAsync);
            var interval = TimeSpan.FromHours(8);
            refreshTimer = new System.Threading.Timer(ScheduleBackground, null, interval, interval);
        }

        private void EnsureStarted()
        {
            if (!startupScheduled)
            {
                startupScheduled = true;
                Task.Run(SyncDevicesAsync);
            }
        }

        internal void WhenReady(Action<bool> callback)
        {
            var state = new ContinuationState();
            state.Owner = this;
            state.Continuation = callback;
            readySignal.Task.ContinueWith(state.DispatchCompletion);
        }

        internal TrackingSetting GetSchedulerHub()
        {
            return mainScheduler;
        }

        internal IObservable<IDiscoveredEndpoint> GetLoggingStream()
        {
            return loggingSubject.GetMerged();
        }

        internal RemoteApiClient GetDirectoryClient()
        {
            return directoryClient;
        }

        /// <summary>
        /// Gets the main application.
        /// </summary>
        internal static new App? Current()
        {
            return System.Windows.Application.Current as App;
        }

        internal IUpgradeService? GetActivityTracker()
        {
            return activityTracker;
        }

        internal NodeHub? GetNetworkState()
        {
            return networkState;
        }

        internal StorageBundle? GetStorageBundle()
        {
            return storageBundle;
        }

        /// <summary>
        /// Gets the login session for the given connection, creating it when none exists.
        /// </summary>
        /// <param name="connectInfo">The connection info.</param>
        /// <param name="register">The session owner.</param>
        /// <param name="configIfAny">The queue to bind the session to, if any.</param>
        internal LoginCoordinator GetSession(SessionKey connectInfo, AuthenticationTicketInformation register, TaskQueue? configIfAny)
        {
            var binder = new ContextBinder();
            binder.Queue = configIfAny;
            lock (sessionCache)
            {
                if (sessionCache.TryGetValue(connectInfo.GetId(), out var found))
                {
                    return found;
                }
                var viewModel = new LoginCoordinator(connectInfo, register);
                sessionCache[connectInfo.GetId()] = viewModel;
                viewModel.ShowLoginWindow(binder.Bind);
                return viewModel;
            }
        }

        /// <summary>
        /// Removes the given session.
        /// </summary>
        /// <param name="clientId">The caller ID.</param>
        /// <param name="register">The owner the caller originated from.</param>
        internal void ReleaseSession(long clientId, AuthenticationTicketInformation? register)
        {
            lock (sessionCache)
            {
                if (sessionCache.TryGetValue(clientId, out var found))
                {
                    found.Complete(register);
                    sessionCache.Remove(clientId);
                }
            }
        }

        public ImmutableHashSet<string> GetLoggingFlags()
        {
            return loggingFlags.Value;
        }

        internal void SetLoggingFlags(ImmutableHashSet<string> flags)
        {
            loggingFlagsSink.Invoke(flags);
        }

        private void InitializeShell(AppDataStore store)
        {
            var bridge = new SettingsBridge();
            bridge.settingsSource = store;
            bridge.owner = this;
            MutableCurrentValueExtensions.Populate<DisplayMode, MutableCurrentValue<DisplayMode>>(
                bridge.settingsSource.GetSettings().NodeNameDisplayModeValues
                    .ToCurrentValue<DisplayMode>(DelegateCache.Instance.ParseDisplayMode, null)
                    .ObserveOn(RxApp.MainThreadScheduler),
                displayModeState,
                null);
            bridge.settingsSource.GetSettings().UseProductionEnvironment = !isNonProduction;
            loggingFlags.Succeed(bridge.settingsSource.GetSettings().LoggingFlagsValues);
            loggingFlagsSink = bridge.ApplyLoggingFlags;
            base.Dispatcher.BeginInvoke(new Action(bridge.ApplyTheme));
            ClockFonts.Subscribe(bridge.ApplyTimeSettings, bridge.LoadTimeSettings);
            directoryClient = new RemoteApiClient(new JsonHttpTransport(), new StringPair(platformInfo.DirectoryServer, platformInfo.DirectoryServer), loggerProvider.CreateLogger<RemoteApiClient>());
            var manager = new NodeCertificateManager(loggerProvider.CreateLogger<NodeCertificateManager>(), directoryClient, bridge.settingsSource);
            notificationManager = manager;
            manager.Start();
            notificationManager.Identities.Subscribe(OnIdentityChanged).DisposeWith(subscriptions);
        }

        /// <summary>
        /// Gets a logger for the given type.
        /// </summary>
        /// <returns></returns>
        internal ILogger<T> CreateLogger2<T>()
        {
            return loggerProvider.CreateLogger<T>();
        }

        internal BlipObvilinNetworkEnvironment GetPlatform()
        {
            return platformInfo;
        }

        internal NodeIdentity? ActiveTarget
        {
            get => activeTarget;
            private set => activeTarget = value;
        }

        /// <summary>
        /// Converts the given architecture to the application's architecture value.
        /// </summary>
        /// <param name="architecture">The architecture.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the parameter is invalid.</exception>
        private AppArchitecture ToAppArchitecture(Architecture architecture)
        {
            switch (architecture)
            {
                case Architecture.Arm:
                {
                    return AppArchitecture.Arm;
                }
                case Architecture.Arm64:
                {
                    return AppArchitecture.Arm64;
                }
                case Architecture.X64:
                {
                    return AppArchitecture.X64;
                }
                case Architecture.X86:
                {
                    return AppArchitecture.X86;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(StringTable.Lookup(-274367175), architecture, null);
                }
            }
        }

        internal ICurrentValue<NodeKeyContext<NodeIdentity, CertificateKeyProvider>?> PendingTargets => pendingTargets.CurrentValue;

        /// <summary>
        /// Gets the simple settings.
        /// </summary>
        internal SimpleSettings GetSimpleSettings() => settingsHolder.Value.GetSettings();

        internal AppDataStore? Settings => settingsHolder.Value;

        internal static DailyLogWriter GetAppLog()
        {
            return ((App)System.Windows.Application.Current).appLog;
        }

        internal FolderPath GetPathResolver()
        {
            return GetServiceHost().GetCacheFolder();
        }

        private void OnSystemApplicationModeChanged(object? sender, EventArgs e)
        {
            UpdateSystemThemeMode();
        }

        /// <summary>
        /// Updates the color mode from the system setting.
        /// </summary>
        private void UpdateSystemThemeMode()
        {
            global::ThemeMode resolvedMode;
            if (ThemeManager.SystemApplicationMode == SystemApplicationMode.Light)
            {
                resolvedMode = global::ThemeMode.Light;
            }
            else
            {
                resolvedMode = global::ThemeMode.Dark;
            }
            systemThemeMode = resolvedMode;
            RefreshTheme();
        }

        private void ShowErrorMessage(string message)
        {
            DialogHelper.Show(
                StringTable.Lookup(-274367044) + message + StringTable.Lookup(-274367038),
                StringTable.Lookup(-274367451),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        internal DiscoveredNodesTracker? GetDiscoveredNodes()
        {
            return discoveredNodes;
        }

        /// <inheritdoc />
        protected override void OnExit(ExitEventArgs e)
        {
            Task.Run(DelegateCache.Instance.OnExitCleanup);
            base.OnExit(e);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        public void InitializeComponent()
        {
            if (isShellCreated)
            {
                return;
            }
            isShellCreated = true;
            base.Startup += (object sender, StartupEventArgs args) =>
            {
                SetDispatcherContext(new DispatcherContext(base.Dispatcher, displayModeState.CurrentValue));
                AppContext.SetSwitch(StringTable.Lookup(-274374092), false);
                ActiproLicenseManager.RegisterLicense(StringTable.Lookup(-274374072), StringTable.Lookup(-274374041));
                ThemeManager.BeginUpdate();
                try
                {
                    ThemeManager.RegisterThemeDefinition(new ThemeDefinition(StringTable.Lookup(-274373745))
                    {
                        ArrowKind = ArrowKind.Sharp,
                        BaseColorBlue = Color.FromArgb(byte.MaxValue, 40, 98, 143),
                        ButtonCornerRadius = 2.0,
                        ScrollBarHasButtons = true,
                        ScrollBarThumbCornerRadius = 0.0,
                        ScrollBarThumbMargin = 1.0,
                        WindowTitleBarBackgroundKind = WindowTitleBarBackgroundKind.BaseColor
                    });
                    ThemeManager.RegisterThemeDefinition(new ThemeDefinition(StringTable.Lookup(-274373725))
                    {
                        Intent = ThemeIntent.Dark,
                        ArrowKind = ArrowKind.Sharp,
                        BaseColorBlue = Color.FromArgb(byte.MaxValue, 40, 98, 143),
                        ButtonCornerRadius = 2.0,
                        ScrollBarHasButtons = true,
                        ScrollBarThumbCornerRadius = 0.0,
                        ScrollBarThumbMargin = 1.0,
                        WindowTitleBarBackgroundKind = WindowTitleBarBackgroundKind.BaseColor
                    });
                }
                finally
                {
                    ThemeManager.EndUpdate();
                }
                SystemEvents.SessionSwitch += OnSessionSwitch;
                SystemEvents.PowerModeChanged += (object powerSender, PowerModeChangedEventArgs powerArgs) =>
                {
                    QueueRefresh();
                };
                SystemEvents.TimeChanged += OnActivated;
                clockTimer = new DispatcherTimer(TimeSpan.FromMinutes(1), DispatcherPriority.Background,
                    OnSystemTimeChanged, base.Dispatcher);
                clockTimer.IsEnabled = true;
                shellCoordinator = new BrushProvider(this);
                MessageRouter.Register<NodeInfo>(StringTable.Lookup(-274374005), ApplyNodeInfo);
                MessageRouter.Register<SessionMessage>(StringTable.Lookup(-274373979), ApplyStatus);
                MessageRouter.Register<ConfigMessage>(StringTable.Lookup(-274373897), ApplyUpdate);

                // This ensures the color scheme is loaded.
                _ = SharedResourceKeys.MenuStyleKey;

                ThemeManager.SystemApplicationModeChanged += OnSystemApplicationModeChanged;
                ThemeManager.RegisterAutomaticThemes(lightThemeName, darkThemeName, null);
                UpdateSystemThemeMode();
                StartupHooks.Initialize();
                _ = RxApp.MainThreadScheduler;
                BlipClientDispatcher.SetDispatcher(i =>
                {
                    base.Dispatcher.BeginInvoke(i);
                });
                base.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                ThemeManager.AreNativeThemesEnabled = true;
                StartService(new AppPaths(null));
                InitializeServices();
            };
            base.StartupUri = new Uri(StringTable.Lookup(-274367407), UriKind.Relative);
            Uri resourceLocater = new Uri(StringTable.Lookup(-274367413), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}
