/*
 * Shows the observations returned by an access query in a tree list. The user edits criteria in a
 * rule editor, sends them through the view model's endpoint, and can export the results as
 * tab-separated text to a file or the clipboard. The constructor registers fixed export columns.
 * Activation wires the view model streams: detector info loads default criteria once and drives
 * the query button, detector type models rebuild the per-field columns, and each new observation
 * list ends the pending tracking item and refreshes column visibility. Consecutive visible columns
 * are grouped into labels above the grid, and those labels are resized on layout, resize and
 * scroll.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Windows.Themes;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Win32;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

namespace Shell
{
    public sealed partial class AccessLogView : AccessLogViewBase, ICriteriaView
    {
        /// <summary>
        /// Shared by all instances; each constructor calls Hush on it before any logging happens in
        /// RunQuery.
        /// </summary>
        private static InAppLogger Logger = InAppLog.MakeLogger(StringTable.Lookup(-274366803));

        /// <summary>
        /// A dependency property so OneWayBind can push the view model's value into it. The
        /// criteria loader dereferences it with "!" to get the time zone id, so it must be bound
        /// before detector info arrives.
        /// </summary>
        public static readonly DependencyProperty IPInfoContextProperty = DependencyProperty.Register(nameof(IPInfoContext), typeof(PeerFilterManager), typeof(AccessLogView), new PropertyMetadata(null));
        public PeerFilterManager? IPInfoContext
        {
            get => (PeerFilterManager?)GetValue(IPInfoContextProperty);
            set => SetValue(IPInfoContextProperty, value);
        }

        /// <summary>
        /// Initialised with null! and given an internal setter, so callers must assign it before
        /// reading.
        /// </summary>
        public ICurrentValue<ParsedTZInfo?> AccessRules { get; internal set; } = null!;
        /// <summary>
        /// Holds the list currently shown and exported. SetScope wraps it as the list's root, and
        /// each view model's Observations stream is passed to it with Succeed.
        /// </summary>
        private SerialCurrentValue<IReadOnlyList<ObservationViewModel>> observations;
        private Brush headerBorderBrush;
        private readonly SerialCurrentValue<bool> queryEnabled;
        private ColumnManager columnManager;
        /// <summary>
        /// Makes the default criteria load only on the first detector info, so later updates keep
        /// what the user has edited.
        /// </summary>
        private bool criteriaInitialized = false;
        public TrackingNode? ActiveTrackingNode { get; private set; }
        /// <summary>
        /// columnLayoutKey caches the last visible-column signature. arrangeHeaderLabels is a no-op
        /// until ArrangeColumnHeaders builds groups. listScrollViewer is cached once found. cleanup
        /// is emptied in TearDown.
        /// </summary>
        private string columnLayoutKey = string.Empty; private Action arrangeHeaderLabels = () => { }; private ScrollViewer? listScrollViewer; private Lifetime? scope; private readonly CompositeDisposable cleanup = new();

        public AccessLogView()
        {
            // Seeded with an empty list and false, so readers such as MarkShownColumns and the
            // export code have a value before any stream delivers one.
            observations = new SerialCurrentValue<IReadOnlyList<ObservationViewModel>>(Array.Empty<ObservationViewModel>(), null);
            queryEnabled = new SerialCurrentValue<bool>(false, null);

            InitializeComponent();

            Logger.Hush();
            // Rule editor teardown is deferred: it runs when TearDown clears the
            // CompositeDisposable, which disposes its contents.
            this.cleanup.Add(Disposable.Create(() => RuleEditor.TearDown()));

            // These registrations give the export its fixed columns, keyed by column name.
            // FinishColumnSetup is called again after ApplyDetectorColumns adds per-field readers.
            this.columnManager = new ColumnManager(this.ObservationList);
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>("IPAddress", static observation => observation.IPAddress);
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>(StringTable.Lookup(-274366879), static observation => observation.GetDetectorKey());
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>("ObservationTimestampAsLocalTime", static observation => observation.TimestampAsLocalTime);
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>("ObservationType", static observation => observation.FriendlyType);
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>("Username", static observation => observation.Username);
            // Registered without a read function, unlike its neighbours.
            this.columnManager.RegisterEmptyColumn(StringTable.Lookup(-274366837));
            // The country code is turned into a country name for export text.
            this.columnManager.RegisterReadStringFunc<ObservationViewModel>("CountryCode", static observation => CountryLookup.GetCountryName(observation.CountryCode));
            this.columnManager.FinishColumnSetup();

            // TrackingView is where RunQuery later creates the progress item for each query.
            this.TrackingView.Attach(this.ToolbarGrid, null, false);

            // Falls back to the system gray-text colour when the theme does not supply the header
            // border brush.
            this.headerBorderBrush = this.TryFindResource(AssetResourceKeys.ListHeaderBorderNormalBrushKey) as Brush ?? new SolidColorBrush(SystemColors.GrayTextColor);

            // Rows expose children through DescendantItems and start expanded.
            this.ObservationList.ItemAdapter = new ObservationItemAdapter() { ChildrenPath = "DescendantItems", ChildrenBinding = new Binding("DescendantItems"), IsExpandedDefault = true };

            // Shared by RunQuery and OnObservationsChanged. It is non-null only between sending a
            // query and receiving the next observation list, which tells the handler that a query
            // result has arrived.
            TrackingHandle? activeQuery = null;
            this.WhenActivated(disposables =>
            {
                // A no-op until detector info arrives and a loader bound to that detector pair
                // replaces it.
                Action<ConditionComponentMsgPack> applyCriteria = _ => { };

                this.OneWayBind(this.ViewModel, viewModel => viewModel.IPInfoContext, view => view.IPInfoContext).DisposeWith(disposables);

                this.queryEnabled.Subscribe(this.SetNavigableRefreshEnabled).DisposeWith(disposables);

                // With detector info present, builds the default criteria: an Or group of an empty
                // condition, a boolean field set to false, an empty username, and a timestamp at
                // the start of the previous UTC day. For example, if the UTC date is the 10th, the
                // timestamp is the 9th at 00:00 UTC.
                this.ViewModel!.CurrentDetectorInfo.ObserveOn(RxApp.MainThreadScheduler).Subscribe(info =>
                {
                    if (info.HasValue)
                    {
                        var detectorInfo = info.Value;
                        var defaultCriteria = new ProofChain(CombineKind.Or, new ConditionComponentMsgPack[]
                        {
                            new EmptyCondition(string.Empty),
                            new ServiceConfigRecord(null, RuleTreeEditor.GetBooleanField().Identifier, CombineMode.Boolean, new BoolLiteral(false), ConditionComponentFieldOperatorFlags.None, null),
                            new ServiceConfigRecord(null, RuleTreeEditor.GetUsernameField().Identifier, CombineMode.Text, new RuleValue(string.Empty), ConditionComponentFieldOperatorFlags.None, null),
                            new ServiceConfigRecord(null, RuleTreeEditor.GetTimestampField().Identifier, CombineMode.DateTime, new TimestampMessage(DateTime.UtcNow.Date.AddDays(-1)), ConditionComponentFieldOperatorFlags.TypeSpecific2, new TextSetting2(string.Empty)),
                        });
                        // A lone condition is wrapped in a one-item Or group, because LoadCriteria
                        // takes a group.
                        applyCriteria = node =>
                        {
                            ProofChain group = node as ProofChain ?? new ProofChain(CombineKind.Or, new[] { node });
                            this.RuleEditor.LoadCriteria(group, detectorInfo.Item1, detectorInfo.Item2, this.ViewModel!.TranslationUtilities, this.IPInfoContext!.GetTimeZoneId());
                        };
                        if (!this.criteriaInitialized)
                        {
                            this.criteriaInitialized = true;
                            applyCriteria(defaultCriteria);
                        }
                        // From here the query button follows the rule editor's empty-state stream.
                        // Without detector info it is forced off.
                        this.queryEnabled.Succeed(this.RuleEditor.EmptyStateStream());
                        return;
                    }
                    this.queryEnabled.Succeed(false);
                }).DisposeWith(disposables);

                // The DelegateCommand<int> needs an int parameter; RunQuery ignores its value.
                this.QueryButton.CommandParameter = 0;
                this.QueryButton.Command = new DelegateCommand<int>(RunQuery);

                // Per-field columns are rebuilt on the dispatcher each time the detector type
                // models change, because columns are UI objects.
                this.WhenAnyValue(view => view.ViewModel!.AllDetectorTypeModels).ObserveOn(this.Dispatcher).Subscribe(this.ApplyDetectorColumns).DisposeWith(disposables);

                // Each non-null view model's Observations stream feeds both the change handler and
                // the observations value that the list displays.
                this.WhenAnyValue(view => view.ViewModel).Where(viewModel => viewModel != null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(viewModel =>
                {
                    viewModel!.Observations.ObserveOnDispatcher().Subscribe(OnObservationsChanged).DisposeWith(disposables);
                    this.observations.Succeed(viewModel.Observations);
                }).DisposeWith(disposables);

                // Test save is enabled only while the setting holds a non-null value.
                App.Current().GetSimpleSettings().TemporaryTestAccessLogSaveValues.ObserveOnDispatcher().Subscribe(value =>
                {
                    this.TestSaveButton.IsEnabled = value != null;
                }).DisposeWith(disposables);

                // As with the query button, the int parameter only satisfies the command type.
                this.ExportButton.CommandParameter = 0;
                this.ExportButton.Command = new DelegateCommand<int>(this.OnExportCommand);
            });

            // Exits silently when the editor has no criteria or there is no endpoint. Otherwise it
            // opens a tracking item, registers a new request id with the view model, and sends the
            // criteria with that id.
            void RunQuery(int _)
            {
                ConditionComponentMsgPack? criteria = this.RuleEditor.GetCurrentNode();
                if (criteria == null)
                    return;
                IServiceConfigurationConnection? endpoint = this.ViewModel!.Endpoint.Value;
                if (endpoint == null)
                    return;
                activeQuery = this.TrackingView.TrackItem("ExamineBlips", TrackingKind.Default, null);
                this.ActiveTrackingNode = activeQuery.GetNode();
                Logger.Log("Collecting blip data from " + endpoint.DebugConnectionIdentity);
                Guid requestIdentifier = Guid.NewGuid();
                this.ViewModel.PoseQuery(requestIdentifier);
                endpoint.SendMessage(new BlipQueryObservationsMessageToService(criteria, requestIdentifier));
                Logger.Log("Collected blip data from " + endpoint.DebugConnectionIdentity);
            }

            // Tracking cleanup, enabling export and the count label happen only when a query is
            // pending. Column visibility and headers refresh on every list. One result gets the
            // singular text; any other count, including 0, is formatted and followed by a suffix.
            void OnObservationsChanged(IReadOnlyList<ObservationViewModel> blips)
            {
                if (activeQuery != null)
                {
                    activeQuery.Dispose();
                    this.ActiveTrackingNode = null;
                    activeQuery = null;

                    this.ExportButton.IsEnabled = true;

                    int count = blips.Count;
                    if (count == 1)
                        this.ResultCountLabel.Content = StringTable.Lookup(-274366937);
                    else
                        this.ResultCountLabel.Content = count.ToString(StringTable.Lookup(-274345634)) + StringTable.Lookup(-274366922);
                }
                this.MarkShownColumns();
                this.ArrangeColumnHeaders();
            }
        }

        public Lifetime? GetScope()
        {
            return scope;
        }

        /// <summary>
        /// Each call replaces the list's root with a holder over the same observations value, tied
        /// to the new scope.
        /// </summary>
        public void SetScope(Lifetime? scope)
        {
            this.scope = scope;
            ObservationList.RootItem = new ObservableItemsHolder(observations, this.scope);
        }

        /// <summary>
        /// Derive visibility based upon observation data.
        /// </summary>
        private void MarkShownColumns()
        {
            // Collects distinct observation type ids with ordinal comparison. A tagged column is
            // shown only if an observation of its detector type is present and its field is
            // enabled. For example, with only type A observations, every column of detector B is
            // hidden. Untagged columns are never changed here.
            var observationTypes = new SortedSet<string>(StringComparer.Ordinal);
            foreach (ObservationViewModel observation in this.observations.Value)
            {
                _ = observationTypes.Add(observation.GetObservation().ObservationTypeIdentifier);
            }
            foreach (TreeListViewColumn checkedColumn in this.ObservationList.Columns)
            {
                if (checkedColumn is TaggedTreeColumn<ColumnTag> taggedColumn)
                {
                    checkedColumn.IsVisible = observationTypes.Contains(taggedColumn.Tag.DetectorType.Identifier) && taggedColumn.Tag.Category.GetEnabled();
                }
            }
        }

        private void ArrangeColumnHeaders()
        {
            // Description of data for use in defining headers above columns
            string dataIdentifier = string.Join('\t', this.ObservationList.Columns.Where(static _ => _.IsVisible).Select(GetColumnKey));
            if (dataIdentifier != this.columnLayoutKey)
            {
                columnLayoutKey = dataIdentifier;

                // Description of column header to place (or extend) over column(s)
                var headerProperties = new List<(Label Label, ImmutableList<TreeListViewColumn> Columns, int IndentColumnCount)>();

                this.ColumnGroupHeaderPanel.Children.Clear();
                DetectorTypeModel? processingDetector = null;
                (Label Label, ImmutableList<TreeListViewColumn> Columns, int IndentColumnCount)? headerProperties1 = default;
                Brush headerBorderBrush = this.headerBorderBrush;
                bool hasColumnHeaders = false;
                // Only the first group's label has no left border; every later group gets a
                // 1-pixel left border.
                bool isHeaderIndentColumn = true;

                Label CreateHeaderPlaceLabel(string content, bool isIndentColumn)
                {
                    return new Label()
                    {
                        Padding = new Thickness(4, 2, 4, 3),
                        FontSize = 11,
                        Content = new TextBlock(new Run(content)) { TextTrimming = TextTrimming.CharacterEllipsis },
                        BorderBrush = headerBorderBrush,
                        BorderThickness = new Thickness(isIndentColumn ? 0 : 1, 0, 0, 0),
                        ToolTip = content,
                    };
                }

                // Tagged columns of the same detector in a row share a label named after the
                // detector. Untagged columns in a row share one common label. Each switch starts a
                // new group. Example: IP, User, A.f1, A.f2, B.g1, Country gives the groups [IP,
                // User], [A.f1, A.f2], [B.g1], [Country].
                foreach (TreeListViewColumn checkedColumn in this.ObservationList.Columns.Where(static _ => _.IsVisible))
                {
                    if (checkedColumn is TaggedTreeColumn<ColumnTag> taggedColumn)
                    {
                        hasColumnHeaders = true;

                        DetectorTypeModel detector = taggedColumn.Tag.DetectorType;
                        string detectorName = detector.GetDisplayName();
                        if (processingDetector == detector && headerProperties1 is var v1u && v1u != null)
                        {
                            var columns = v1u.Value.Columns.Add(checkedColumn);
                            headerProperties1 = (v1u.Value.Label, columns, v1u.Value.IndentColumnCount);
                        }
                        else
                        {
                            if (headerProperties1 is var v2u && v2u != null)
                            {
                                headerProperties.Add(v2u.Value);
                                isHeaderIndentColumn = false;
                            }
                            Label label2 = CreateHeaderPlaceLabel(detectorName, isHeaderIndentColumn);
                            headerProperties1 = (label2, ImmutableList<TreeListViewColumn>.Empty.Add(checkedColumn), isHeaderIndentColumn ? -1 : 0);
                        }
                        processingDetector = detector;
                    }
                    else
                    {
                        if (processingDetector == null)
                        {
                            if (headerProperties1 is var v3u && v3u != null)
                            {
                                var columns1 = v3u.Value.Columns.Add(checkedColumn);
                                headerProperties1 = (v3u.Value.Label, columns1, v3u.Value.IndentColumnCount);
                            }
                            else
                            {
                                Label label3 = CreateHeaderPlaceLabel(StringTable.Lookup(-274366735), isHeaderIndentColumn);
                                headerProperties1 = (label3, ImmutableList<TreeListViewColumn>.Empty.Add(checkedColumn), isHeaderIndentColumn ? -1 : 0);
                            }
                        }
                        else
                        {
                            if (headerProperties1 is var v4u && v4u != null)
                            {
                                headerProperties.Add(v4u.Value);
                                isHeaderIndentColumn = false;
                            }
                            Label label4 = CreateHeaderPlaceLabel(StringTable.Lookup(-274366735), isHeaderIndentColumn);
                            headerProperties1 = (label4, ImmutableList<TreeListViewColumn>.Empty.Add(checkedColumn), isHeaderIndentColumn ? -1 : 0);
                        }
                        processingDetector = null;
                    }
                }

                // Closes the last open group.
                if (headerProperties1 is var v5u && v5u != null)
                    headerProperties.Add(v5u.Value);

                // Labels go in column order; their widths are set later by arrangeHeaderLabels.
                foreach (Label label in headerProperties.Select(static _ => _.Label))
                {
                    ColumnGroupHeaderPanel.Children.Add(label);
                }

                // The group header row appears only when at least one per-field column is visible.
                this.ColumnGroupHeaderPanel.Visibility = hasColumnHeaders ? Visibility.Visible : Visibility.Collapsed;

                // Captures the groups so widths can be recomputed cheaply on every layout pass. A
                // label's width is the sum of its columns' widths: for example, columns of 120 and
                // 80 give a 200-wide label.
                this.arrangeHeaderLabels = () =>
                {
                    foreach (var headerProperty in headerProperties)
                    {
                        int indent = Math.Max(headerProperty.IndentColumnCount, 0);
                        headerProperty.Label.Width = headerProperty.Columns.Sum(GetColumnWidth) + indent;
                    }
                };
            }

            // Runs even when grouping is unchanged, because column widths may have changed.
            ArrangeHeaderWidth();
        }

        /// <summary>
        /// Tagged columns are keyed by detector id, a separator and field id. Other columns use
        /// their string header, or their Title if the header is not a string.
        /// </summary>
        private static string GetColumnKey(TreeListViewColumn column)
        {
            if (column is TaggedTreeColumn<ColumnTag> taggedColumn)
                return taggedColumn.Tag.DetectorType.Identifier + StringTable.Lookup(-274366553) + taggedColumn.Tag.Category.Identifier;
            return column.Header as string ?? column.Title;
        }

        /// <summary>
        /// LayoutUpdated fires often; after the scroll viewer is cached, the search returns at once
        /// and only label widths are recomputed.
        /// </summary>
        private void ObservationList_LayoutUpdated(object? _, System.EventArgs __)
        {
            ArrangeHeaderWidth();
        }

        private void ArrangeHeaderWidth()
        {
            ResizeActiveElements(this.ObservationList);
            this.arrangeHeaderLabels();
        }

        /// <summary>
        /// Probe the shape of the TreeListView template to find the ScrollViewer.
        /// </summary>
        private bool ResizeActiveElements(DependencyObject element)
        {
            if (this.listScrollViewer != null) return true;
            if (element is ScrollViewer scrollViewer)
            {
                if (scrollViewer.Name.Equals("ListPanelScrollViewer"))
                {
                    this.listScrollViewer = scrollViewer;
                    this.listScrollViewer.ScrollChanged += this.ListScrollViewer_ScrollChanged;
                }
                else
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                        if (ResizeActiveElements(VisualTreeHelper.GetChild(element, i)))
                            return true;
            }
            else
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                    if (ResizeActiveElements(VisualTreeHelper.GetChild(element, i)))
                        return true;
            return false;
        }

        /// <summary>
        /// Visibility changes alter the grouping, so the headers are fully rebuilt.
        /// </summary>
        private void ObservationList_ColumnIsVisibleChanged(object? _, TreeListViewColumnEventArgs __)
        {
            ArrangeColumnHeaders();
        }
        /// <summary>
        /// Reordering can split or merge groups, so the headers are rebuilt.
        /// </summary>
        private void TreeListView_ColumnReordered(object? _, TreeListViewColumnEventArgs __)
        {
            ArrangeColumnHeaders();
        }

        /// <summary>
        /// Resizing changes only widths.
        /// </summary>
        private void TreeListView_ColumnsResized(object _, RoutedEventArgs __)
        {
            ArrangeHeaderWidth();
        }

        /// <summary>
        /// Removes the toggle items that follow the menu's first separator and adds them back, with
        /// a heading inserted whenever the detector changes from one column to the next. Items are
        /// paired with toggleable columns by position through Zip (a null CanToggleVisibility
        /// counts as toggleable), so the pairing assumes both are in the same order. Zip stops at
        /// the shorter sequence.
        /// </summary>
        private void TreeListView_ColumnMenuRequested(object? _, TreeListViewColumnMenuEventArgs _2)
        {
            var contextMenu = _2.Menu;

            TreeListViewColumn[] toggleableColumns = this.ObservationList.Columns.Where(static _ => _.CanToggleVisibility ?? true).ToArray();
            bool headerAlreadyFound = false;
            List<MenuItem> menuItems = new();
            foreach (var item in contextMenu.Items.OfType<object>().ToArray())
            {
                if (!headerAlreadyFound)
                {
                    if (item is Separator)
                        headerAlreadyFound = true;
                }
                else if (item is MenuItem e)
                {
                    menuItems.Add(e);
                    contextMenu.Items.Remove(item);
                }
            }

            var columnMenuItems = toggleableColumns.Zip(menuItems).ToArray();
            DetectorTypeModel? processingContextMenu = null;
            var menuHeaderStyle = Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey) as Style;
            foreach (var (currentColumn, menuItem) in columnMenuItems)
            {
                if (currentColumn is TaggedTreeColumn<ColumnTag> taggedColumn)
                {
                    if (taggedColumn.Tag.DetectorType != processingContextMenu)
                    {
                        var header = new MenuItem()
                        {
                            Style = menuHeaderStyle,
                            Header = taggedColumn.Tag.DetectorType.GetDisplayName(),
                        };
                        contextMenu.Items.Add(header);
                    }
                    processingContextMenu = taggedColumn.Tag.DetectorType;
                }
                else
                {
                    if (processingContextMenu != null)
                    {
                        var header = new MenuItem()
                        {
                            Style = menuHeaderStyle,
                            Header = StringTable.Lookup(-274366735),
                        };
                        contextMenu.Items.Add(header);
                    }
                    processingContextMenu = null;
                }
                contextMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Returns the chosen path, or null if the dialog is cancelled or closed. The dialog starts
        /// in the user's Documents folder.
        /// </summary>
        private string? GetDefaultExportFilename(string nameWithoutExtension)
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = nameWithoutExtension,
                Filter = StringTable.Lookup(-274368225),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Title = StringTable.Lookup(-274368216),
            };
            return true == saveFileDialog.ShowDialog(Window.GetWindow(this)) ? saveFileDialog.FileName : null;
        }

        /// <summary>
        /// The default name is a fixed prefix plus the local time. The whole current list is
        /// exported, not the selection. A cancelled dialog writes nothing.
        /// </summary>
        private void ExportData()
        {
            string timestamp = DateTime.Now.ToString(StringTable.Lookup(-274368190));
            string baseName = StringTable.Lookup(-274368140) + timestamp;
            var targetPath = GetDefaultExportFilename(baseName);
            if (String.IsNullOrEmpty(targetPath)) return;
            var observations = this.observations.Value;
            using var file = new StreamWriter(targetPath);
            ExportData(file, observations);
        }

        /// <summary>
        /// Writes tab-delimited records with invariant culture: one header row from the registered
        /// read-string columns, then one row per non-null observation. Nulls come from selected
        /// items that are not observations and are skipped. The writer is closed at the end.
        /// </summary>
        private void ExportData(TextWriter fileWriter, IReadOnlyList<ObservationViewModel?> observations)
        {
            var headerInformation = this.columnManager.GetReadStringColumns(true);
            var headers = headerInformation.GetHeaders();
            var csv = new CsvWriter(fileWriter, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = "\t" });
            foreach (var headerColumn in headers)
            {
                csv.WriteField(headerColumn);
            }
            csv.NextRecord();
            foreach (ObservationViewModel? observation in observations)
            {
                if (observation == null) continue;
                foreach (var resultColumn in headerInformation.ReadColumns(observation))
                {
                    csv.WriteField(resultColumn);
                }
                csv.NextRecord();
            }
            fileWriter.Close();
        }

        /// <summary>
        /// Copy is enabled only while at least one selected item is an observation.
        /// </summary>
        private void OnResultsExportCommandCanExecute(object _, CanExecuteRoutedEventArgs c)
        {
            if (this.ObservationList.SelectedItems.OfType<ObservationViewModel>().Any())
                c.CanExecute = true;
            else
                c.CanExecute = false;
        }

        /// <summary>
        /// Copies the selected rows as tab-separated text to the clipboard. The finally block
        /// disposes the StringWriter even if the export or the clipboard call throws.
        /// </summary>
        private void OnResultsExportCommandExecuted(object _, ExecutedRoutedEventArgs _2)
        {
            var selectionExport = new SelectedItemList<ObservationViewModel>(this.ObservationList.SelectedItems);

            var output = new StringWriter();
            try
            {
                ExportData(output, selectionExport);
                Clipboard.SetText(output.ToString());
            }
            finally
            {
                output.Dispose();
            }
        }

        /// <summary>
        /// Clearing the CompositeDisposable disposes everything added to it, including the rule
        /// editor teardown registered in the constructor.
        /// </summary>
        public void TearDown()
        {
            this.TrackingView.TearDown();
            this.cleanup.Clear();
        }

        private void SetNavigableRefreshEnabled(bool enabled)
        {
            this.QueryButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Builds one column per detector field, sorting detectors by display name and fields by
        /// name. Each cell renders a DetectorFieldView bound to the row's data context. Disabled
        /// fields start hidden, and each column registers an export reader under a
        /// detector-plus-field key.
        /// </summary>
        private void ApplyDetectorColumns(IReadOnlyDictionary<string, DetectorTypeModel> detectors)
        {
            var treeListViewColumns = new List<TreeListViewColumn>();
            foreach (DetectorTypeModel typeModel in detectors.Values.OrderBy(static _ => _.GetDisplayName()))
            {
                foreach (ExtraFieldModel attribute in typeModel.GetFields().OrderBy(static _ => _.GetName()))
                {
                    DataTemplate cellTemplate = new(typeof(ObservationViewModel));
                    FrameworkElementFactory factory = new(typeof(DetectorFieldView));
                    factory.SetValue(DetectorFieldView.DetectorTypeProperty, typeModel);
                    factory.SetValue(DetectorFieldView.FieldProperty, attribute);
                    factory.SetValue(FrameworkElement.DataContextProperty, new Binding("DataContext"));
                    cellTemplate.VisualTree = factory;
                    TaggedTreeColumn<ColumnTag> treeListViewColumn = new(new ColumnTag(typeModel, attribute))
                    {
                        Header = attribute.GetName(),
                        Title = attribute.GetName(),
                        CellTemplate = cellTemplate,
                    };
                    treeListViewColumns.Add(treeListViewColumn);

                    if (!attribute.GetEnabled())
                        treeListViewColumn.IsVisible = false;

                    string columnKey = typeModel.Identifier + StringTable.Lookup(-274368016) + attribute.Identifier;
                    CopyableText.SetTextCopyableKey(treeListViewColumn, columnKey);
                    this.columnManager.RegisterReadStringFunc<ObservationViewModel>(columnKey, observation => DetectorFieldView.FormatExtraFieldValue(observation.GetObservation(), typeModel, attribute));
                }
            }

            // Removes any per-field columns from an earlier call before the new set is inserted.
            foreach (var treeListViewColumn in this.ObservationList.Columns.ToArray())
                if (treeListViewColumn is TaggedTreeColumn<ColumnTag>)
                    _ = this.ObservationList.Columns.Remove(treeListViewColumn);

            this.columnManager.FinishColumnSetup();

            // sort dynamic columns, but insert ahead of statically-defined column(s)
            var insertionIndex = this.ObservationList.Columns.IndexOf(this.ObservationList.Columns.First(static _ => _.Header as string == "TableConnectors"));
            // Inserting in reverse at one fixed index keeps the sorted order: inserting c, then b,
            // then a at index i yields a, b, c.
            foreach (var treeListViewColumn in treeListViewColumns.AsEnumerable().Reverse())
                this.ObservationList.Columns.Insert(insertionIndex, treeListViewColumn);

            MarkShownColumns();
            ArrangeColumnHeaders();
        }

        private void OnExportCommand(int _)
        {
            ExportData();
        }

        /// <summary>
        /// Hidden columns add nothing, and a NaN ActualWidth counts as 5, so group label widths are
        /// never NaN.
        /// </summary>
        internal static double GetColumnWidth(TreeListViewColumn column)
        {
            if (!column.IsVisible) return 0;
            if (!Double.IsNaN(column.ActualWidth)) return column.ActualWidth;
            return 5;
        }

        /// <summary>
        /// Moves the header panel left by the horizontal scroll offset, so the labels stay above
        /// their columns while the list scrolls.
        /// </summary>
        private void ListScrollViewer_ScrollChanged(object _, ScrollChangedEventArgs e)
        {
            this.ColumnGroupHeaderPanel.Width = this.ObservationList.Width;
            this.ColumnGroupHeaderPanel.Margin = new Thickness(-e.HorizontalOffset, 0, 0, 0);
        }

        /// <summary>
        /// Presents the grid's selection as a read-only list. Items that are not T appear as null,
        /// which ExportData skips. The casts require the collection to implement IEnumerable,
        /// ICollection and IList of object.
        /// </summary>
        private sealed class SelectedItemList<T> : IReadOnlyList<T?> where T : class
        {
            private readonly ISelectedTreeItemCollection items;

            public SelectedItemList(ISelectedTreeItemCollection items)
            {
                this.items = items;
            }

            public IEnumerator<T?> GetEnumerator()
            {
                foreach (object item in (IEnumerable<object>)this.items)
                    yield return item as T;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public int Count => ((ICollection<object>)this.items).Count;

            public T? this[int index] => ((IList<object>)this.items)[index] as T;
        }

        /// <summary>
        /// Links a per-field column to its detector and field; grouping, visibility, menu headings
        /// and column keys all read it.
        /// </summary>
        private sealed record ColumnTag(DetectorTypeModel DetectorType, ExtraFieldModel Category);
    }
}
