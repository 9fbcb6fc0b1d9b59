/*
 * Hosts the application's resident window. On load it can show a picker built from node folders,
 * which passes the chosen node name to the client handler. It then waits for the activity tracker
 * before building the docking layout. That layout opens a fixed node list document, follows
 * discovered nodes and releases, and opens one endpoint document per node key. The nested
 * coordinator holds the current node list and the document managers, and it forwards menu building
 * and opening back into the window. Tab headers get their content through CreateView, which looks
 * up each tab's resource key.
 */
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;
namespace Shell;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Input;
using Microsoft.Win32;
using ReactiveUI;

/// <summary>Serves the resident window of the application.</summary>
public sealed partial class MainWindow : Window, ITabHeaderResolver
{
    /// <summary>
    /// Routes node-list requests back into this window and owns the managers for account, upgrade
    /// and control documents; it exists before docking starts, because the node list view attaches
    /// to it in InitializeDocking.
    /// </summary>
    private readonly DockSiteCoordinator _coordinator;

    /// <summary>
    /// The fixed node list document opened by InitializeDocking; it is created with floating,
    /// attaching and closing all turned off.
    /// </summary>
    private DocumentWindow? _nodesDocument;

    /// <summary>
    /// The release last received by OnReleasesChanged; OnBadgeButtonClick does nothing while this
    /// is null, and an empty release list leaves it unchanged.
    /// </summary>
    private ReleaseInfo? _latestRelease;

    /// <summary>
    /// Stays null in design mode, because the constructor returns before creating it.
    /// </summary>
    private readonly DispatcherTimer? _timer;

    private NodeListView? _nodeListView;

    /// <summary>
    /// Endpoint host documents keyed by "Node:{NodeID}"; CreateView looks tab keys up here too.
    /// </summary>
    private DockWindowManager<EndpointHostView> _endpointDocuments;

    /// <summary>
    /// Non-null only while the window is open; each Closed handler resets its field so the next
    /// click builds a fresh window.
    /// </summary>
    private TimeZoneWindow? _timeZoneWindow;

    private AboutWindow? _aboutWindow;

    private FeedbackWindow? _feedbackWindow;

    /// <summary>
    /// Wraps this window and is set as the resolver on every tab header in InitializeDocking.
    /// </summary>
    private readonly ViewProviderProxy _viewProvider;

    /// <summary>
    /// Keeps EnablePreviewMenu from adding its key binding to the menu item more than once.
    /// </summary>
    private bool _previewMenuEnabled;

    private readonly InAppLogger _log = InAppLog.MakeLogger(nameof(MainWindow));

    public MainWindow()
    {
        InitializeComponent();
        this._viewProvider = new(this);
        // Places new tabs after the existing ones instead of before them.
        this.dockSite.AreNewTabsInsertedBeforeExistingTabs = false;
        this.dockSite.CanDocumentWindowsFloat = true;
        // Any App.ValueRecord published on the message bus opens the endpoint document of its
        // node, with no endpoint ID and no context.
        MessageBus.Current.Listen<App.ValueRecord>()
                  .Subscribe(record => this.OpenEndpointDocument(record.GetValue(), default, null));
        // Passes OpenEndpointDocument and BuildNodeMenu as delegates, so node list actions routed
        // through the coordinator run in this window.
        this._coordinator = new(this.OpenEndpointDocument, this.dockSite, this.BuildNodeMenu);
        this._endpointDocuments = new(this.dockSite);
        // In the designer, only the busy overlay runs; the return skips timer creation.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            this.busyOverlay.Visibility = Visibility.Visible;
            this.busyOverlay.Start();
            return;
        }

        // This DispatcherTimer overload starts the timer at once; OnTimerTick fires every 2.5
        // seconds at background priority on the current dispatcher.
        this._timer = new(
                        TimeSpan.FromSeconds(2.5),
                        DispatcherPriority.Background,
                        this.OnTimerTick,
                        Dispatcher.CurrentDispatcher);
    }

    /// <summary>
    /// Builds the context menu for one node. A green node with services gets the loopback commands
    /// plus upgrade entries and returns with false. Every other node gets an optional removal
    /// entry, upgrade entries and a placeholder, and returns with true.
    /// </summary>
    private NodeListView.NodeMenu BuildNodeMenu(EndpointItemViewModel node)
    {
        var items = new List<NodeListView.NodeMenuItem>();
        // True when the last item added is a separator; AddSeparator reads it so two separators
        // never follow each other, and every other add resets it.
        var separatorAdded = false;
        if (node.LampStatus.Value.GetLampStatus().Color == StatusColor.Green)
        {
            // When this is null the node falls through to the generic menu below, even though its
            // lamp is green.
            var services = node.AvailableObvilinServicesOverTimeNotNull;
            if (services != null)
            {
                // Only the settings command is flagged as the default item. Traced with no upgrade
                // info, the menu holds settings, refresh, certificate, separator, reset,
                // separator, save, separator, enable and disable: ten items.
                var loopback = new LoopbackViewModel(services, this);
                AddCommand(loopback.GetOpenSettingsCommand(), StringTable.Lookup(-274417816), true);
                AddCommand(loopback.GetRefreshCommand(), StringTable.Lookup(-274417781), false);
                AddCommand(loopback.GetShowCertificateCommand(), StringTable.Lookup(-274417747), false);
                AddSeparator();
                AddCommand(loopback.GetResetCommand(), StringTable.Lookup(-274417720), false);
                // AddUpgradeItems may add its own separator and entry here; the AddSeparator after
                // it still adds one, because an added command resets separatorAdded.
                AddUpgradeItems();
                AddSeparator();
                AddCommand(loopback.GetSaveCommand(), StringTable.Lookup(-274417696), false);
                AddSeparator();
                AddCommand(loopback.GetEnableLoopbackCommand(), StringTable.Lookup(-274418151), false);
                AddCommand(loopback.GetDisableLoopbackCommand(), StringTable.Lookup(-274418134), false);
                return new NodeListView.NodeMenu(items, false);
            }
        }

        // Only nodes with no discovered endpoint view model get the removal entry, and only when
        // that view model supplies a command.
        if (node.DiscoveredEndpointViewModel == null)
        {
            var removeCommand = new EndpointRemovalViewModel(node).RemoveCommand;
            if (removeCommand != null)
            {
                AddCommand(removeCommand, StringTable.Lookup(-274418054), false);
            }
        }

        AddUpgradeItems();
        // This leaves at least one item, so a node with nothing to offer shows a single disabled
        // placeholder.
        AddPlaceholderIfEmpty();
        return new NodeListView.NodeMenu(items, true);

        void AddCommand(ReactiveCommand<Unit, Unit> command, string text, bool isDefault)
        {
            // Passes false in the second and third positions; AddSeparator sets the second to true
            // and AddDisabled sets the third.
            items.Add(new NodeListView.NodeMenuItem(text, false, false, command, isDefault));
            separatorAdded = false;
        }

        void AddDisabled(string text)
        {
            // The command's can-execute predicate returns false, so the item cannot be invoked.
            items.Add(
                new NodeListView.NodeMenuItem(
                    text,
                    false,
                    true,
                    new DelegateCommand<Unit>(_ => { }, _ => false),
                    false));
            separatorAdded = false;
        }

        void AddSeparator()
        {
            // No separator is added at the top of the menu or straight after another separator.
            if (items.Any() && !separatorAdded)
            {
                items.Add(new NodeListView.NodeMenuItem(string.Empty, true, false, null, false));
                separatorAdded = true;
            }
        }

        void AddNothingAvailable()
        {
            AddDisabled(StringTable.Lookup(-274419188));
        }

        void AddPlaceholderIfEmpty()
        {
            if (items.Count == 0)
            {
                AddNothingAvailable();
            }
        }

        // Adds at most one upgrade entry, in priority order: an upgrade offer when an upgrade is
        // possible and a version is known; a status entry while upgrading without a final verdict;
        // a disabled entry when up to date. Each entry gets a leading separator.
        void AddUpgradeItems()
        {
            // Availability is looked up by node ID; its current info may be null, in which case
            // only a log line is written.
            var availability = App.ServiceUpgradeAvailability.Get(node.NodeID, node);
            var upgradeInfo = availability.CurrentAvailableOrCurrentUpgradeStatusInfo.Value;
            if (upgradeInfo != null)
            {
                // Uses the first six members of the info; the last four are discarded.
                var (upgradeStatus, serviceName, isUpToDate, isUpgrading, canUpgrade, availableVersion, _, _, _, _) = upgradeInfo;
                this._log.Log(
                    $"{StringTable.Lookup(-274419153)}{serviceName}{StringTable.Lookup(-274419083)}{isUpToDate}{StringTable.Lookup(-274419090)}{isUpgrading}{StringTable.Lookup(-274419067)}{canUpgrade}{StringTable.Lookup(-274419014)}{availableVersion}");
                // For example, canUpgrade true with availableVersion "2.1" gives a label made of a
                // prefix, "2.1" and a suffix. A blank version falls through to the upgrading and
                // up-to-date checks.
                if (canUpgrade && !string.IsNullOrWhiteSpace(availableVersion))
                {
                    AddSeparator();
                    AddCommand(
                        ReactiveCommand.Create(StartUpgrade),
                        StringTable.Lookup(-274415631) + availableVersion + StringTable.Lookup(-274378624),
                        false);
                    return;
                }

                if (isUpgrading)
                {
                    var actualStatus = upgradeStatus.ActualUpgradeStatusViewModel;
                    // The status entry appears while there is no actual status or its FinalVerdict
                    // has no value; once a verdict exists, the up-to-date check below decides.
                    if (actualStatus == null || !actualStatus.FinalVerdict.HasValue)
                    {
                        AddSeparator();
                        AddCommand(
                            ReactiveCommand.Create(SendUpgradeMessage),
                            StringTable.Lookup(-274418986)
                            + (upgradeStatus.BaseStatus?.GetTitle() ?? StringTable.Lookup(-274418960))
                            + StringTable.Lookup(-274378624),
                            false);
                        return;
                    }
                }

                if (isUpToDate)
                {
                    AddSeparator();
                    AddDisabled(StringTable.Lookup(-274418966));
                }
            }
            else
            {
                this._log.Log(StringTable.Lookup(-274445051));
            }

            // Re-reads the availability when clicked instead of using the captured upgradeInfo, so
            // it acts on the latest info and does nothing if that info has become null.
            void StartUpgrade()
            {
                var current = availability.CurrentAvailableOrCurrentUpgradeStatusInfo.Value;
                if (current != null)
                {
                    current.StartUpdate();
                }
            }

            // Also re-reads when clicked, then publishes NodeSelectedMessage with the node ID
            // taken from the current actual upgrade status; it sends nothing when either value is
            // null.
            void SendUpgradeMessage()
            {
                var current = availability.CurrentAvailableOrCurrentUpgradeStatusInfo.Value;
                if (current != null)
                {
                    var actualStatus = current.CurrentUpgradeStatusServiceViewModel.ActualUpgradeStatusViewModel;
                    if (actualStatus != null)
                    {
                        MessageBus.Current.SendMessage(new NodeSelectedMessage(actualStatus.NodeID));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens or reuses the endpoint host document for a node; nodes without a discovered endpoint
    /// view model are ignored.
    /// </summary>
    private void OpenEndpointDocument(EndpointItemViewModel node, Guid? endpointId, ILabeledItem? context)
    {
        // CreateView resolves tab content through _endpointDocuments using this same key format.
        var documentKey = $"Node:{node.NodeID}";
        if (node.DiscoveredEndpointViewModel != null)
        {
            // Set only inside the factory, so after OpenWindow a false value means the factory did
            // not run for this call.
            var created = false;
            this._endpointDocuments.OpenWindow(
                documentKey,
                site =>
                {
                    created = true;
                    var view = new EndpointHostView();
                    // The view follows the node's stream of discovered endpoint view models.
                    view.BindEndpointStream(node.DiscoveredEndpointViewModelsOverTime);
                    // The title falls back to an empty string when MajorDetail is null.
                    var document = new DocumentWindow(site, documentKey, node.MajorDetail ?? string.Empty, null, view);
                    if (context != null)
                    {
                        // A new view keeps the context pending, while an existing view gets it
                        // applied straight away below.
                        view.SetPendingContext(context);
                    }

                    return new DocumentPair<EndpointHostView>(document, view);
                });
            // Without a context, reopening an existing document only calls OpenWindow.
            if (!created && context != null)
            {
                var existing = this._endpointDocuments.GetDockingWindowComponent(documentKey);
                if (existing != null)
                {
                    existing.GetElement().ApplyContext(context);
                }
            }
        }
    }

    /// <summary>
    /// Passed to App.WhenReady. A thread-pool task polls every 0.65 seconds until the activity
    /// tracker exists, then queues InitializeDocking on the UI thread. If the tracker already
    /// exists, the status label is never set and docking starts at once.
    /// </summary>
    private void ShowWaitingStatus(bool isReconnect)
    {
        var statusText = isReconnect ? StringTable.Lookup(-274417955) : StringTable.Lookup(-274418040);
        Task.Run(
            async () =>
            {
                var statusShown = false;
                while (App.Current().GetActivityTracker() == null)
                {
                    if (!statusShown)
                    {
                        // The label belongs to the UI thread, so the change is queued on the
                        // dispatcher; statusShown keeps it to a single queued update however long
                        // the wait lasts.
                        this.Dispatcher.BeginInvoke(new Action(() => this.statusLabel.Content = statusText));
                        statusShown = true;
                    }

                    await Task.Delay(TimeSpan.FromSeconds(0.65));
                }

                this.Dispatcher.BeginInvoke(new Action(this.InitializeDocking));
            });
    }

    /// <summary>
    /// Resolves tab header content from the tab's resource key. The node list key gives a
    /// MessageView; endpoint, upgrade and account document managers are then searched in that
    /// order, and the first match wins. An unknown key returns null.
    /// </summary>
    public UIElement? CreateView(DocumentTabHeaderView.CombinedTabInfo info)
    {
        if (info.GetResourceKey() == "TRAHISON817_PRESENTATION")
        {
            return new MessageView();
        }

        var endpointDocument = this._endpointDocuments.GetDockingWindowComponent(info.GetResourceKey());
        if (endpointDocument != null)
        {
            return endpointDocument.GetElement().DataModel;
        }

        var upgradeDocument = this._coordinator.GetUpgradeDocuments().GetDockingWindowComponent(info.GetResourceKey());
        if (upgradeDocument != null)
        {
            return upgradeDocument.GetElement().SummaryPanel;
        }

        var accountDocument = this._coordinator.GetEndpointDocuments().GetDockingWindowComponent(info.GetResourceKey());
        if (accountDocument != null)
        {
            return new CombinedDataView
            {
                CombinedDataModel = new CombinedDataView.ModelWrapper(accountDocument.GetElement().AccountStatus),
            };
        }

        return null;
    }

    /// <summary>
    /// Builds the docked layout once the activity tracker exists, then swaps the content grid for
    /// the dock panel and starts following nodes.
    /// </summary>
    private void InitializeDocking()
    {
        var endpoint = App.GetServiceHost().Options;
        if (endpoint != null)
        {
            // The title is extended only when the service host has options.
            this.Title +=
                $"{StringTable.Lookup(-274344354)}{(endpoint.GetIsPrimary() ? StringTable.Lookup(-274417948) : string.Empty)}{StringTable.Lookup(-274419440)}{endpoint.GetAddress()}{StringTable.Lookup(-274344335)}";
        }

        var openFileCommand = new DelegateCommand<Unit>(_ => this.OpenPreviewFile());
        this.InputBindings.Add(new KeyBinding(openFileCommand, Key.F11, ModifierKeys.Alt));
        // OpenPreviewFile skips its confirmation while Shift is down, so this second binding opens
        // the no-confirmation path.
        this.InputBindings.Add(new KeyBinding(openFileCommand, Key.F11, ModifierKeys.Alt | ModifierKeys.Shift));
        // Shows the preview menu item at once if a preview file was loaded in an earlier session.
        this.EnablePreviewMenu();
        this.SubscribeToReleases();
        this._nodeListView = new NodeListView();
        this._nodeListView.Attach(this._coordinator);
        // Each tab header comes from a two-value MultiBinding turned into CombinedTabInfo, shown
        // by a DocumentTabHeaderView. The view's resolver is the proxy, and its CombinedInfo is
        // bound to the data context through an empty Binding.
        var headerConverter = new HeaderConverter();
        var headerFactory = new FrameworkElementFactory(typeof(DocumentTabHeaderView));
        headerFactory.SetValue(DocumentTabHeaderView.TabHeaderResolverProperty, this._viewProvider);
        headerFactory.SetBinding(DocumentTabHeaderView.CombinedInfoProperty, new Binding());
        var tabStyle = new Style(typeof(AdvancedTabItem));
        tabStyle.Setters.Add(
            new Setter(
                HeaderedContentControl.HeaderProperty,
                new MultiBinding
                {
                    Converter = headerConverter,
                    Bindings =
                    {
                        new Binding(StringTable.Lookup(-274419456)),
                        new Binding(StringTable.Lookup(-274419398)),
                    },
                }));
        tabStyle.Setters.Add(
            new Setter(HeaderedContentControl.HeaderTemplateProperty, new DataTemplate { VisualTree = headerFactory }));
        this.tabbedHost.TabItemContainerStyle = tabStyle;
        // Uses the same key that CreateView checks first, so this tab's header content is a
        // MessageView.
        var nodesDocument = new DocumentWindow(
            this.dockSite,
            "TRAHISON817_PRESENTATION",
            StringTable.Lookup(-274419412),
            null,
            this._nodeListView)
        {
            CanFloat = false,
            CanAttach = false,
            CanClose = false,
        };
        nodesDocument.Open();
        this._nodesDocument = nodesDocument;
        this.contentGrid.Visibility = Visibility.Hidden;
        this.dockPanel.Visibility = Visibility.Visible;
        // Subscribed last, after the node list view is attached to the coordinator that receives
        // the updates.
        this.SubscribeToNodes();
    }

    /// <summary>
    /// While service info is missing, this schedules itself again on the dispatcher every 2 seconds
    /// until it appears; release updates are then handled on the dispatcher.
    /// </summary>
    private void SubscribeToReleases()
    {
        if (App.Current().GetServiceInfo() == null)
        {
            Task.Run(
                async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    this.Dispatcher.BeginInvoke(new Action(this.SubscribeToReleases));
                });
            return;
        }

        App.Current()
                  .GetServiceInfo()
                  .GetReleases()
                  .ObserveOnDispatcher()
                  .Subscribe(this.OnReleasesChanged);
    }

    /// <summary>
    /// Registers this as the application's main window, so closing it shuts the application down.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Application.Current.MainWindow = this;
        Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
        HelpAwareWindowChrome.ApplyChromeToWindow(this);
        var clientInfo = App.Current().ClientInfo;
        // Without client info the node picker is skipped, and only the wait for the activity
        // tracker below runs.
        if (clientInfo != null)
        {
            this.progressGrid.Visibility = Visibility.Visible;
            this.contentGrid.Visibility = Visibility.Hidden;
            this.dockPanel.Visibility = Visibility.Hidden;
            // Lists directories under the service host's base folder that match a lookup pattern,
            // sorted by name.
            var folders = Directory
                          .EnumerateDirectories(App.GetServiceHost().GetBaseFolder().GetFullPath(), StringTable.Lookup(-274419363))
                          .Select(path => new FolderPath(path))
                          .OrderBy(folder => folder.GetFileName())
                          .ToArray();
            var knownNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var hiddenCount = 0;
            var nodeGrid = new UniformGrid { Columns = 2 };
            this.actionPanel.Children.Add(nodeGrid);
            foreach (var folder in folders)
            {
                // The node name is the folder name minus its first 8 characters: a 12-character
                // folder name gives a 4-character node name, and an 8-character one gives an empty
                // name, which is skipped.
                var folderNodeName = folder.GetFileName().Substring(8);
                if (folderNodeName == string.Empty)
                {
                    continue;
                }

                // Two marker files decide the button: one hides the node, so it is only counted;
                // the other marks it primary and adds a prefix to its caption.
                var isHidden = folder.GetFile(StringTable.Lookup(-274373804)).Exists();
                var folderIsPrimary = folder.GetFile(StringTable.Lookup(-274373815)).Exists();
                // Hidden names are recorded as well, so ValidateName also warns about them.
                knownNames.Add(folderNodeName);
                if (isHidden)
                {
                    hiddenCount++;
                }
                else
                {
                    var nodeButton = new Button
                    {
                        Content = (folderIsPrimary ? StringTable.Lookup(-274419379) : string.Empty) + folderNodeName,
                        Margin = new Thickness(4, 8, 4, 0),
                    };
                    // The lambda captures this iteration's name and flag, so each button connects
                    // to its own node.
                    nodeButton.Click += (_, _) => Connect(folderNodeName, folderIsPrimary);
                    nodeGrid.Children.Add(nodeButton);
                }
            }

            if (hiddenCount > 0)
            {
                // With one hidden node a fixed text is shown; any other count is shown with a
                // suffix, for example "3" followed by that suffix.
                var hiddenLabel = new Label
                {
                    Content = hiddenCount != 1
                                  ? $"{hiddenCount}{StringTable.Lookup(-274419336)}"
                                  : StringTable.Lookup(-274419309),
                    Opacity = 0.6,
                    Margin = new Thickness(0, 8, 0, 4),
                    HorizontalAlignment = HorizontalAlignment.Center,
                };
                this.actionPanel.Children.Add(hiddenLabel);
            }

            // Two new-node buttons, primary first with an 18-unit top margin, then non-primary
            // with 8.
            foreach (var (isPrimary, caption, topMargin) in new[]
                     {
                         (true, StringTable.Lookup(-274419324), 18),
                         (false, StringTable.Lookup(-274419235), 8),
                     })
            {
                var newNodeButton = new Button { Content = caption, Margin = new Thickness(0, topMargin, 0, 0) };
                // The prompt is checked by ValidateName; when it returns a non-null value, Connect
                // runs with that button's primary flag.
                newNodeButton.Click += (_, _) => PromptWindow.ShowPrompt<string>(
                                           new ProcessedRequest(
                                               caption,
                                               StringTable.Lookup(-274418484),
                                               string.Empty,
                                               string.Empty,
                                               ValidateName,
                                               "New nQermo1 node"),
                                           result =>
                                           {
                                               if (!result.HasNoValue())
                                               {
                                                   var nodeName = result.GetValue();
                                                   if (nodeName != null)
                                                   {
                                                       Connect(nodeName, isPrimary);
                                                   }
                                               }
                                           },
                                           this);
                this.actionPanel.Children.Add(newNodeButton);
            }

            var closeButton = new Button { Content = StringTable.Lookup(-274419226), Margin = new Thickness(26) };
            closeButton.Click += (_, _) => this.Close();
            this.actionPanel.Children.Add(closeButton);
            var diagnosticsButton = new Button
            {
                Content = StringTable.Lookup(-274419693),
                Margin = new Thickness(20, 32, 20, 0),
            };
            diagnosticsButton.Click += (_, _) =>
                new LogViewerWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen }.Show();
            this.actionPanel.Children.Add(diagnosticsButton);

            // Swaps the picker for the content grid, shows the hint only for a primary node, and
            // passes the name and flag to the client handler.
            void Connect(string nodeName, bool isPrimary)
            {
                this.progressGrid.Visibility = Visibility.Hidden;
                this.contentGrid.Visibility = Visibility.Visible;
                this.hintLabel.Visibility = isPrimary ? Visibility.Visible : Visibility.Collapsed;
                clientInfo.Handler.Invoke(new ActionArgs(nodeName, isPrimary));
            }

            // Compares the trimmed text case-insensitively against the folder node names: a
            // duplicate only adds a warning, while empty or whitespace text adds an error.
            void ValidateName(string text, ValidationBag validation)
            {
                var name = text.Trim();
                if (knownNames.Contains(name))
                {
                    validation.AddWarning(
                        "Whoops, that node was already in the list; wait for it to refresh or just go straight to that one (I didn't even dumb an implementation of this hardcore design into here)? Thank you for helping me build this site on hope! : D");
                }

                if (string.IsNullOrEmpty(name))
                {
                    validation.AddError("Go ahead and type something in there; anything at all; any kind of Evaluation aER ARE");
                }
            }
        }

        // Runs whether or not the picker was built; ShowWaitingStatus gets the flag that WhenReady
        // supplies.
        App.Current().WhenReady(this.ShowWaitingStatus);
    }

    private void SubscribeToNodes()
    {
        // Each emitted list replaces the coordinator's current list on the UI thread.
        App.Current()
                  .GetDiscoveredNodes()
                  .GetNodeStream()
                  .ObserveOn(this.Dispatcher)
                  .Subscribe(nodes => this._coordinator.UpdateNodes(nodes));
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Skips the call when dispatcher shutdown has already begun, so closing during shutdown
        // does not start it again.
        if (!this.Dispatcher.HasShutdownStarted)
        {
            App.Current().Shutdown();
        }
    }

    private void OnSettingsButtonClick(object sender, RoutedEventArgs e)
    {
        // Reuses the window while it is open; after it closes, the Closed handler clears the field
        // and the next click creates a new one.
        if (this._timeZoneWindow == null)
        {
            this._timeZoneWindow = new TimeZoneWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
            };
            this._timeZoneWindow.Closed += (_, _) => this._timeZoneWindow = null;
        }

        this._timeZoneWindow.Show();
    }

    private void OnFeedbackClick(object sender, RoutedEventArgs e)
    {
        if (this._feedbackWindow == null)
        {
            this._feedbackWindow = new FeedbackWindow();
            // Pre-fills the email field from the string table.
            this._feedbackWindow.ViewModel.Email = StringTable.Lookup(-274419701);
            this._feedbackWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this._feedbackWindow.Owner = this;
            this._feedbackWindow.Closed += (_, _) => this._feedbackWindow = null;
        }

        this._feedbackWindow.Show();
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the shell open the resolved folder path.
        Process.Start(new ProcessStartInfo(App.Current().GetPathResolver().GetFullPath()) { UseShellExecute = true });
    }

    private void OnAboutClick(object sender, RoutedEventArgs e)
    {
        if (this._aboutWindow == null)
        {
            this._aboutWindow = new AboutWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
            };
            this._aboutWindow.Closed += (_, _) => this._aboutWindow = null;
        }

        this._aboutWindow.Show();
    }

    private void OnCloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // Closing goes through the pipeline's request, and Handled stops the command from routing
        // any further.
        App.Current().GetPipeline().RequestClose();
        e.Handled = true;
    }

    private void OnCloseMenuItemClick(object sender, RoutedEventArgs e)
    {
        App.Current().GetPipeline().RequestClose();
    }

    private void OnBadgeButtonClick(object sender, RoutedEventArgs e)
    {
        var release = this._latestRelease;
        if (release != null)
        {
            // A new update window is created on each click, showing the stored latest release.
            var updateWindow = new UpdateWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            updateWindow.ShowUpdateInfo(release);
            updateWindow.Show();
        }
    }

    private void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
    {
        // Runs the update check on the thread pool without awaiting it on the UI thread.
        Task.Run(async () => await App.Current().GetServiceInfo().CheckForUpdatesAsync());
    }

    private void OnOpenPreviewFileClick(object sender, RoutedEventArgs e)
    {
        this.OpenPreviewFile();
    }

    /// <summary>
    /// Unless Shift is held, asks for confirmation and stops on Cancel. It then tries the
    /// clipboard's file list, where the first file that loads wins, or otherwise the clipboard text
    /// as a path. Last, it falls back to a file dialog.
    /// </summary>
    private void OpenPreviewFile()
    {
        if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            && MessageBoxHelper.Confirm(
                StringTable.Lookup(-274419670),
                StringTable.Lookup(-274418885),
                StringTable.Lookup(-274418859),
                StringTable.Lookup(-274413991))
            == MessageBoxResult.Cancel)
        {
            return;
        }

        if (Clipboard.ContainsFileDropList())
        {
            var files = Clipboard.GetFileDropList();
            if (files != null)
            {
                foreach (var path in files.OfType<string>())
                {
                    if (File.Exists(path) && this.TryLoadPreviewFile(path))
                    {
                        return;
                    }
                }
            }
        }
        else if (Clipboard.ContainsText())
        {
            var text = Clipboard.GetText();
            if (File.Exists(text) && this.TryLoadPreviewFile(text))
            {
                return;
            }
        }

        // Also reached when every clipboard candidate fails to load.
        var dialog = new OpenFileDialog
        {
            Filter = StringTable.Lookup(-274418869),
            Title = StringTable.Lookup(-274418792),
            CheckFileExists = true,
        };
        if (dialog.ShowDialog(this) == true)
        {
            this.TryLoadPreviewFile(dialog.FileName);
        }
    }

    /// <summary>
    /// Accepts only files whose extension equals a lookup value exactly (case-sensitive) and that
    /// are under 4096 bytes. A 5000-byte file returns false, and the caller moves on to the next
    /// source.
    /// </summary>
    private bool TryLoadPreviewFile(string path)
    {
        if (Path.GetExtension(path) == StringTable.Lookup(-274418727))
        {
            var info = new FileInfo(path);
            if (info.Exists && info.Length < 4096L)
            {
                var content = File.ReadAllText(path, Encoding.UTF8);
                App.Current().GetRootViewModel().ApplyPreparePreview(content);
                // Marking a successful load persists the setting, so later sessions show the menu
                // item from InitializeDocking.
                this.MarkPreviewUsed();
                return true;
            }
        }

        return false;
    }

    private void MarkPreviewUsed()
    {
        App.Current().GetSimpleSettings().HasUsedPreparePreviewVersion = true;
        this.EnablePreviewMenu();
    }

    private void EnablePreviewMenu()
    {
        // Idempotent: the flag keeps a second call from adding another key binding.
        if (App.Current().GetSimpleSettings().HasUsedPreparePreviewVersion && !this._previewMenuEnabled)
        {
            this._previewMenuEnabled = true;
            this.openFileMenuItem.Visibility = Visibility.Visible;
            this.openFileMenuItem.InputBindings.Add(
                new KeyBinding(new DelegateCommand<Unit>(_ => this.OpenPreviewFile()), Key.F11, ModifierKeys.Alt));
        }
    }

    private void OnDiagnosticsClick(object sender, RoutedEventArgs e)
    {
        new LogViewerWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen }.Show();
    }

    private void OnReleasesChanged(IReadOnlyList<ReleaseInfo> releases)
    {
        // The first entry is taken as the latest; an empty list hides the badge.
        var latest = releases.FirstOrDefault();
        if (latest != null)
        {
            this._latestRelease = latest;
            this.badgeControl.BadgeModels = new BadgeCollection(
                new[]
                {
                    new Badge(
                        BadgeStyle.ItemCountGreen,
                        StringTable.Lookup(-274366498)
                        + latest.GetVersion()
                        + (latest.GetChannel() != StringTable.Lookup(-274367133)
                               ? StringTable.Lookup(-274371947) + latest.GetChannel() + StringTable.Lookup(-274358461)
                               : string.Empty),
                        null,
                        null,
                        null,
                        BadgeStyle2.Badge),
                });
            this.badgeButton.Visibility = Visibility.Visible;
            return;
        }

        this.badgeButton.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Forwards CreateView to the wrapped resolver, here the main window.
    /// </summary>
    private sealed class ViewProviderProxy : ITabHeaderResolver
    {
        private ITabHeaderResolver _inner;

        public ViewProviderProxy(ITabHeaderResolver inner)
        {
            this._inner = inner;
        }

        public UIElement? CreateView(DocumentTabHeaderView.CombinedTabInfo info)
        {
            return this._inner.CreateView(info);
        }
    }

    /// <summary>
    /// Matches exactly two strings, key first and title second. A null, a non-string or a different
    /// count yields null.
    /// </summary>
    private sealed class HeaderConverter : IMultiValueConverter
    {
        public HeaderConverter()
        {
        }

        public object? Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            return values is [string key, string title]
                       ? new DocumentTabHeaderView.CombinedTabInfo(title, key)
                       : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            // One-way only; headers are never written back.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Holds the current node list and three document managers for the node list view, and forwards
    /// menu building and node opening to the delegates given by the window.
    /// </summary>
    private sealed class DockSiteCoordinator : NodeListView.INodeMenuSource
    {
        private readonly Action<EndpointItemViewModel, Guid?, ILabeledItem?> _openNode;
        private readonly DockSite _dockSite;
        private readonly Func<EndpointItemViewModel, NodeListView.NodeMenu> _buildNodeMenu;
        private readonly WindowManagerBase<AccountAdminView> _endpointDocuments;
        private readonly WindowManagerBase<ActiveUpgradeDetailInformationWindow> _upgradeDocuments;
        private readonly WindowManagerBase<Control> _controls;
        /// <summary>
        /// Starts as an empty list scoped to the application lifetime, and UpdateNodes replaces it
        /// as a whole.
        /// </summary>
        private readonly MutableCurrentValue<ImmutableList<EndpointItemViewModel>> _nodes =
            new MutableCurrentValue<ImmutableList<EndpointItemViewModel>>(
                ImmutableList<EndpointItemViewModel>.Empty, Lifetime.AppLifetime);

        public DockSiteCoordinator(
            Action<EndpointItemViewModel, Guid?, ILabeledItem?> openNode,
            DockSite dockSite,
            Func<EndpointItemViewModel, NodeListView.NodeMenu> buildNodeMenu)
        {
            this._openNode = openNode;
            this._dockSite = dockSite;
            this._buildNodeMenu = buildNodeMenu;
            this._endpointDocuments = new DockWindowManager<AccountAdminView>(dockSite);
            this._upgradeDocuments = new DockWindowManager<ActiveUpgradeDetailInformationWindow>(dockSite);
            this._controls = new DockWindowManager<Control>(dockSite);
        }

        public NodeListView.NodeMenu BuildNodeMenu(EndpointItemViewModel node)
        {
            return this._buildNodeMenu.Invoke(node);
        }

        /// <summary>
        /// Defaults mean no endpoint ID and no context, which the window's OpenEndpointDocument
        /// accepts.
        /// </summary>
        public void OpenNode(EndpointItemViewModel node, Guid? endpointId = default, ILabeledItem? context = null)
        {
            this._openNode.Invoke(node, endpointId, context);
        }

        public ICurrentValue<ImmutableList<EndpointItemViewModel>> GetNodes()
        {
            return this._nodes.CurrentValue;
        }

        public WindowManagerBase<AccountAdminView> GetEndpointDocuments()
        {
            return this._endpointDocuments;
        }

        public WindowManagerBase<ActiveUpgradeDetailInformationWindow> GetUpgradeDocuments()
        {
            return this._upgradeDocuments;
        }

        public WindowManagerBase<Control> GetControls()
        {
            return this._controls;
        }

        public void UpdateNodes(ImmutableList<EndpointItemViewModel> nodes)
        {
            this._nodes.Update(nodes);
        }
    }
}
