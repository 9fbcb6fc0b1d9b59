/*
 * Shows a filterable, time-bounded list of observations from several detectors in a WPF control.
 * The user picks a date range and stacks filter conditions from a context menu. A search runs on a
 * background task that queries each detector, merges and sorts the rows, and then fills a data
 * grid, three charts and column group headers on the UI thread. SetContract must run before any
 * search or export, because it stores the contract, builds every possible condition with its menu
 * item, and fills the per-type column table. The active condition list is shared by menu
 * validation, the condition frames and the search, and the column width action is replaced on each
 * column rebuild and rerun on every grid layout pass. ShuttingDown releases the midnight timer,
 * the system time handler and the chart hosts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using CsvHelper.Configuration;
using Obvilin.Client;
using static Obvilin.ClientCommon.Core.AllKnownDetectors;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;
using CsvHelper;

namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Interaction logic for AccesLog.xaml
    /// </summary>
    public partial class AccessLog : UserControl 
    {
        /// <summary>
        /// Null until SetContract runs. The search, the IP column's link handler and the export
        /// dialog owner all read it, so those paths need SetContract to have been called first.
        /// </summary>
        private IContract _contract;
        /// <summary>
        /// Holds one entry for each provider created in SetContract, default providers included.
        /// Each entry is paired with exactly one menu item in _menuItems.
        /// </summary>
        private readonly ObservableCollection<ConditionViewModel> _possibleConditions = new ObservableCollection<ConditionViewModel>();
        /// <summary>
        /// Lists the conditions currently shown as frames, in the order they were added. A
        /// condition can be added only once, because its menu item is disabled while it is in this
        /// list. Entries are compared by reference in Contains and Remove.
        /// </summary>
        private readonly ObservableCollection<ConditionViewModel> _activeConditions = new ObservableCollection<ConditionViewModel>();
        /// <summary>
        /// Pairs each context menu item with its condition so that ValidateMenuItems can enable,
        /// disable and annotate the items after every change to the active list.
        /// </summary>
        private readonly List<Tuple<MenuItem, ConditionViewModel>> _menuItems = new List<Tuple<MenuItem, ConditionViewModel>>();
        /// <summary>
        /// A one-shot timer that fires at the next local midnight and is re-armed each time it
        /// fires. ShuttingDown sets it to null, after which SetNextDayTimer does nothing.
        /// </summary>
        private Timer _nextDay;
        /// <summary>
        /// Minus one millisecond means "disabled" to System.Threading.Timer. It is used as both the
        /// due time and the period, so the timer does not fire until SetNextDayTimer sets a real
        /// due time.
        /// </summary>
        private static TimeSpan _infiniteTimeout = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// One ToolTip instance is shared by every menu item that is disabled because of a type
        /// conflict. ValidateMenuItems assigns it and clears it again.
        /// </summary>
        private ToolTip _disabledBecauseOfDifferentObservationType = MakeDisabledBecauseOfDifferentObservationTypeToolTip();
        
        /// <summary>
        /// The key is a System.Type within a System.Type linq query, for example System.Type (ssh detector observation) or
        /// System.Type (ftp observation).
        /// </summary>
        private readonly Dictionary<Type, DataGridColumn[]> _columnsByType = new Dictionary<Type, DataGridColumn[]>();

        /// <summary>
        /// The key is an observation type, for example typeof(SshObservation). The value is a human-readable name
        /// of the detector handling it. This is used when displaying observations of that type in the column
        /// headers. If there are no headers, or if the configuration has not been run, this dictionary will not
        /// contain the corresponding key.
        /// </summary>
        private static readonly Dictionary<Type, string> _detectorDisplayNameByQueryObservationType = new Dictionary<Type, string>();
        
        /// <summary>
        /// The DataGrid control does not like layout changes in its columns. When filling it up, here are the steps we take:
        /// First remove all columns that were already there, and add new columns.
        /// Then find its ScrollViewer and save a reference to it (if we don't already have it).
        /// Then invoke this function (which was made with MatchWidthOfColumns) to fix up widths. The DataGrid control will
        /// lay out, and when it has done so, it will perform a couple of LayoutUpdated callbacks. We hook to this event
        /// callback. When it is invoked, we again match up column widths. This handles both a case, where we have not seen
        /// a match of this column group header and the column widths are now changed in the new match, which happens when
        /// the view has refreshed into a new dataset, and for when the user resizes the window. 
        /// </summary>
        private Action _matchWidthOfColumns = () => { };

        /// <summary>
        /// The default range is the seven days before today through today. _bothDatePickersInited
        /// is set last, so the SelectedDateChanged handlers raised by the assignments below return
        /// early until all picker limits have been set here.
        /// </summary>
        public AccessLog() {
            InitializeComponent();
            _hourlyChartInstructions = new ChartInstructions("By hour");
            _weeklyChartInstructions = new ChartInstructions("By weekday");
            _dailyChartInstructions = new ChartInstructions("By day");

            // Each chart gets its own tab. Reading WindowsFormsHost creates the host on first
            // access, so all three hosts exist once this loop has run.
            foreach (var chartInstruction in new[] { _hourlyChartInstructions, _weeklyChartInstructions, _dailyChartInstructions }) {
                tabCharts.Items.Add(new TabItem {
                    Header = chartInstruction.TabName,
                    Content = chartInstruction.WindowsFormsHost
                });
            }
            // The chart panel starts hidden. ButtonCharts_OnClick swaps it with the grid panel,
            // and ButtonLeaveCharts_OnClick swaps it back.
            dockCharts.Visibility = Visibility.Hidden;
            datePickerStart.SelectedDate = DateTime.Today.AddDays(-7);
            datePickerStop.SelectedDate = DateTime.Today;
            // SystemEvents.TimeChanged is a static event, so this subscription keeps the control
            // reachable until ShuttingDown removes the handler.
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEventsOnTimeChanged;
            _nextDay = new Timer(NextDay, null, _infiniteTimeout, _infiniteTimeout);
            SetNextDayTimer();
            // Keeps the stop picker from going past today, the start picker from going past the
            // chosen stop date, and the stop picker from going before the chosen start date.
            datePickerStop.DisplayDateEnd = DateTime.Today;
            datePickerStart.DisplayDateEnd = datePickerStop.SelectedDate;
            datePickerStop.DisplayDateStart = datePickerStart.SelectedDate;
            _bothDatePickersInited = true;
        }

        /// <summary>
        /// Disposes the timer first and sets it to null, so a callback that is already running
        /// cannot re-arm it. Tab items are removed before the chart hosts are disposed. Calling
        /// this twice is harmless for the timer but disposes the charts again.
        /// </summary>
        public void ShuttingDown() {
            if (_nextDay != null) {
                _nextDay.Dispose();
                _nextDay = null;
            }
            gridResults.ItemsSource = null;
            _menuItems.Clear();
            tabCharts.Items.Clear();
            _dailyChartInstructions.Dispose();
            _weeklyChartInstructions.Dispose();
            _hourlyChartInstructions.Dispose();
            Microsoft.Win32.SystemEvents.TimeChanged -= SystemEventsOnTimeChanged;
        }

        /// <summary>
        /// The due time is the span until the next local midnight. For example, at 22:30 it is 1 h
        /// 30 min. The period of -1 makes the timer fire once, and OnNextOrUnknownDay re-arms it.
        /// </summary>
        private void SetNextDayTimer() {
            if (_nextDay != null) {
                _nextDay.Change(DateTime.Today.AddDays(1) - DateTime.Now, TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// After a clock change the pending due time no longer points at midnight, so the limit is
        /// refreshed and the timer is rescheduled at once.
        /// </summary>
        private void SystemEventsOnTimeChanged(object sender, EventArgs eventArgs) {
            OnNextOrUnknownDay();
        }

        private void NextDay(object state) {
            OnNextOrUnknownDay();
        }

        /// <summary>
        /// The timer callback runs on a thread-pool thread, so the picker is updated through the
        /// dispatcher. The timer is re-armed directly on the calling thread, without waiting for
        /// the dispatched action.
        /// </summary>
        private void OnNextOrUnknownDay() {
            // This may be called on a separate thread
            Dispatcher.BeginInvoke(new Action(() => {
                // The end date on the date picker should keep up with the current time,
                // or if the end date is today, it will not
                datePickerStop.DisplayDateEnd = DateTime.Today;
            }));
            SetNextDayTimer();
        }

        /// <summary>
        /// Registers the contract and builds everything that depends on it: menu entries and
        /// possible conditions for the default providers and for each detector, the always-present
        /// basic columns, and per-detector columns with display names. It finishes by adding the
        /// default success condition and setting the menu state.
        /// </summary>
        public void SetContract(IContract contract) {
            _contract = contract;
            // These three providers report a null QueryObservationType, so they never limit which
            // detector types can be combined in the menu.
            var defaultQueryMatchProviders = new IQueryConditionProvider[] {
                new QueryConditionProviderIPMatch(),
                new QueryConditionProviderSuccessMatch(),
                new QueryConditionProviderUserMatch()
            };
            // For each detector the list starts with a specific-type match, followed by its
            // default and custom field editors sorted by AddDescription.
            var providers = contract.DetectorsAndFields.Select(m => Tuple.Create(m, m.GetDefaultAndCustomFieldEditors())).ToArray();
            // A leading entry with null metadata puts the default providers at the top of the
            // menu, with no header and no indentation.
            var allDetectors = new Tuple<DetectorAndFieldMetadata, IQueryConditionProvider[]>[] {
                Tuple.Create<DetectorAndFieldMetadata, IQueryConditionProvider[]>(null, defaultQueryMatchProviders)
            }.Concat(providers);

            // Add to context menu, remember to match things up in _menuItems
            var cm = addFilterContextMenu;
            foreach (var providerAndConditions in allDetectors) {
                var prefix = string.Empty;
                var conditions = providerAndConditions.Item2;
                if (conditions == null || !conditions.Any()) {
                    continue;
                }

                var detectormetadata = providerAndConditions.Item1;
                if (detectormetadata != null) {
                    // Detectors whose DetectorType equals the signatures constant get no menu
                    // entries here. They still get columns and display names below and are still
                    // searched.
                    if (detectormetadata.DetectorType == Signatures.SignaturesConstants.DetectorType) {
                        continue;
                    }
                    // Each detector's group gets a separator and a disabled header item showing
                    // its friendly name. The four-space prefix indents the group's entries under
                    // that header.
                    cm.Items.Add(new Separator());
                    var item = new MenuItem {
                        Header = detectormetadata.FriendlyDetectorName,
                        IsEnabled = false
                    };
                    prefix = @"    ";
                    cm.Items.Add(item);
                }

                foreach (var sourceProvider in conditions) {                
                    // The wrapper is built with a null actual type, so IsSpecificObservation is
                    // false for every wrapper created here. The ordering in RefreshSearch
                    // therefore keeps the order in which conditions were added.
                    var queryMatchProvider = new QueryConditionProviderWrapper(null, sourceProvider.GetConditionRowControl(), sourceProvider);
                    var condition = new ConditionViewModel() {
                        ProviderWrapper = queryMatchProvider
                    };
                    _possibleConditions.Add(condition);
                    var menuProvider = new MenuItem {Header = prefix + condition.ProviderWrapper.Provider.AddDescription };
                    _menuItems.Add(new Tuple<MenuItem, ConditionViewModel>(menuProvider, condition));
                    cm.Items.Add(menuProvider);
                    // The lambda captures the condition of this iteration, so each menu item adds
                    // its own condition.
                    menuProvider.Click += (sender, args) => AddCondition(condition);
                }

            }

            // One TextBlock style with padding, vertical centring and ellipsis trimming is shared
            // by every column built in this method.
            var columnStyle = new Style(typeof(TextBlock));
            columnStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 2, 5, 2)));
            columnStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
            columnStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

            // The success provider is always present in the default list, so First finds it.
            // Adding it without animation means every session starts with a success filter row.
            var defaultsucc = _possibleConditions.First(c => c.ProviderWrapper.Provider is QueryConditionProviderSuccessMatch);
            AddCondition(defaultsucc, false);

            // Add to datagrid, note there are two columns that are always visible and are the same for all event types
            var metadataType = new DataGridTextColumn() {
                Binding = new Binding() {
                    Converter = new FuncValueConverter<object>(o => {
                        // The binding has no path, so the converter receives the whole row.
                        // Observation types with no registered name show "<no name> " followed by
                        // the type name.
                        if (o == null || !(o is BaseObservationAndCountryCode)) return null;
                        var bo = (BaseObservationAndCountryCode)o;
                        var obstype = bo.BaseObservation.GetType();
                        string name;
                        if (!_detectorDisplayNameByQueryObservationType.TryGetValue(obstype, out name)) {
                            return @"<no name> " + obstype.Name;
                        }
                        return name;
                    })
                },
                Header = @"Detector",
                ElementStyle = columnStyle
            };

            // The IP column reads its value through FieldSelector from the wrapped observation,
            // and clicks on the link go to the contract's IPLinkHandler.
            var ipcolumn = new DataGridIPLinkColumn {
                Binding = new Binding("IP"), // new DataGridIPLinkColumn must bind to the correct thing
                Header = @"Remote IP address",
                ElementStyle = columnStyle,
                FieldSelector = (obj) => ((BaseObservationAndCountryCode)obj).BaseObservation.IP,
                IPLinkHandler = _contract.IPLinkHandler,
                HighlightBans = true
            };

            // Timestamps are stored in UTC and shown in local time. For example, 12:00 UTC
            // displays as 14:00 on a UTC+2 machine, formatted as yyyy-MM-dd HH:mm:ss.
            var timestampcolumn = new DataGridTextColumn {
                Binding = new Binding(@"UTCTimestamp")
                {
                    Converter = new FuncValueConverter<DateTime>(dt => dt.ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss"))
                },
                Header = @"Time",
                ElementStyle = columnStyle
            };

            var machinecolumn = new DataGridTextColumn {
                Binding = new Binding("MachineName"),
                Header = @"Machine",
                ElementStyle = columnStyle
            };

            var successcolumn = new DataGridTextColumn {
                Binding = new Binding("Success") {
                    Converter = new FuncValueConverter<bool>(succ => succ ? @"Success" : @"false")
                },
                Header = @"Success",
                ElementStyle = columnStyle
            };

            // The callback runs for each country flag cell and sets the text shown when a row has
            // no country code.
            var countryCodeColumn = new DataGridCountryNameFlagColumn(
                (cnf, countryCode) => {
                    cnf.PlaceholderText = @"No country";
                }
            ) {
                Binding = new Binding("CountryCode"),
                Header = @"Country",
                ElementStyle = columnStyle,
                FieldSelector = (obj) => ((BaseObservationAndCountryCode)obj).CountryCode
            };

            // The array order is the column display order. RefreshSearch always places this group
            // first, ahead of any detector-specific groups.
            var basicFields = new DataGridColumn[] {
                    metadataType,
                    machinecolumn,
                    ipcolumn,
                    timestampcolumn,
                    successcolumn,
                    countryCodeColumn
                };
            // Keyed by BaseObservation so RefreshSearch can find the basic group with First,
            // whatever types a search returns.
            _columnsByType[typeof(BaseObservation)] = basicFields;

            foreach (var detectormetadata in contract.DetectorsAndFields) {

                var queryObservationType = detectormetadata.QueryObservationType;
                // Fields without a DisplayName get no column. Each remaining field must match a
                // public instance property of the observation type, ignoring case, and the matched
                // property's exact name is passed on to GetConverter.
                var allDetectorColumns = detectormetadata.ObservationFields.Select(field => new {
                    field,
                    prop = queryObservationType.GetProperty(field.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                }).Where(a => a.field.DisplayName != null).Select(a => new {
                    a,
                    converter = GetConverter(a.field, queryObservationType, a.prop.Name)
                }).Select(a => {
                    // The binding has no path. The converter unwraps the row and reads the
                    // detector property by reflection, so each column shows a value only for rows
                    // of its own observation type.
                    var gr = new DataGridTextColumn {
                        Binding = new Binding() {
                            Converter = a.converter
                        },
                        Header = a.a.field.DisplayName ?? (@"<no name> " + queryObservationType + @"." + a.a.field.Name),
                        ElementStyle = columnStyle
                    };
                    return gr;
                }).ToArray();
                // If two detectors share an observation type, the later one overwrites the earlier
                // one's columns and display name. The display name dictionary is static, so it is
                // shared by all instances of this control.
                _columnsByType[queryObservationType] = allDetectorColumns;

                // This is a sloppy approach, because the column group header is bound to a type, although for samples like sftp
                // a friendly display name is different for the type in the configuration file.
                _detectorDisplayNameByQueryObservationType[queryObservationType] = detectormetadata.FriendlyDetectorName;
            }

            // Sets the initial enabled state of the menu items and the matching label now that the
            // success condition is active.
            ValidateMenuItems();
        }

        /// <summary>
        /// Used as the root extractor for detector columns: it unwraps the observation from a grid
        /// row and returns null for any other object.
        /// </summary>
        private static object ExtractBaseObservationFromBaseObservationAndCountryCode(object obj) {

            if(!(obj is BaseObservationAndCountryCode)) {
                return null;
            }
            return ((BaseObservationAndCountryCode)obj).BaseObservation;
        }

        /// <summary>
        /// This function gets a converter, either the default one, or a custom one supplied by a detector.
        /// The other arguments are necessary because the returned converter has to convert the entire ObservationEntity entry to the correct
        /// resulting text, so we have to handle extracting the property that the detector has supplied.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private IValueConverter GetConverter(DetectorExtraFieldInfo field, Type type, string propertyName) {

            // Chooses the converter from the runtime kind of the field info, checking boolean,
            // integer and string in that order. For example, an integer field yields a converter
            // that reads the property as long? and formats it with the field's
            // ReadableTextConverter.
            var boolField = field as DetectorExtraBooleanFieldInfo;
            if (boolField != null) {
                return new FuncValueConverter<bool?>(boolField.ReadableTextConverter, type, propertyName, ExtractBaseObservationFromBaseObservationAndCountryCode);
            }

            var intField = field as DetectorExtraIntegerFieldInfo;
            if (intField != null) {
                return new FuncValueConverter<long?>(intField.ReadableTextConverter, type, propertyName, ExtractBaseObservationFromBaseObservationAndCountryCode);
            }

            var strField = field as DetectorExtraStringFieldInfo;
            if (strField != null) {
                return new FuncValueConverter<string>(strField.ReadableTextConverter, type, propertyName, ExtractBaseObservationFromBaseObservationAndCountryCode);
            }
            // Should not hit this case
            return new FuncValueConverter<string>(str => str, type, propertyName, ExtractBaseObservationFromBaseObservationAndCountryCode);
        }

        /// <summary>
        /// Wraps the condition's control in a frame, gives it a removal callback that slides it
        /// away, resets the control, records the condition as active and optionally slides the
        /// frame in. The same control instance is reused each time a condition is re-added.
        /// </summary>
        private void AddCondition(ConditionViewModel possibleCondition, bool animate = true) {
            var framed = new AccessLogConditionFrame();

            Brush defaultBackgroundBrush = null;
            DependencyObject obj = this;
            // Walks up from this control to the visual root and takes the Background of the first
            // Control that has one. If none is found, the frame keeps its own background.
            do {
                var control = obj as Control;
                if (control != null) {
                    var objBrush = control.Background;
                    if (objBrush != null) {
                        defaultBackgroundBrush = objBrush;
                        break;
                    }
                }

                var nextParent = VisualTreeHelper.GetParent(obj);
                obj = nextParent;
            } while (obj != null);
            if (defaultBackgroundBrush != null) {
                framed.Background = defaultBackgroundBrush;
            }

            // Removal slides the frame's top margin from 0 to -35 over 150 ms, with z-index -99 so
            // it moves behind its neighbours, and removes it from the stack when the animation
            // completes. The active list and the menu are updated immediately, before the
            // animation ends, so a search started meanwhile already leaves the condition out.
            framed.SetRowContent(possibleCondition.ProviderWrapper.UserControl, () => {
                var ta = new ThicknessAnimation {
                    From = new Thickness(0),
                    To = new Thickness(0, -35, 0, 0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(150)),
                    EasingFunction = new QuadraticEase {
                        EasingMode = EasingMode.EaseOut
                    }
                };
                Storyboard.SetTarget(ta, framed);
                Storyboard.SetTargetProperty(ta, new PropertyPath(FrameworkElement.MarginProperty));
                Panel.SetZIndex(framed, -99);
                var sb = new Storyboard();
                sb.Children.Add(ta);
                sb.Completed += (sender, args) => {
                    stackConditions.Children.Remove(framed);
                };
                sb.Begin(framed);
                _activeConditions.Remove(possibleCondition);
                ValidateMenuItems();
            });
            // Clears whatever the shared control held the last time this condition was active.
            // Provider resets use Dispatcher.Invoke, so they run synchronously on the control's
            // thread.
            possibleCondition.ProviderWrapper.Provider.ResetControl();
            _activeConditions.Add(possibleCondition);
            stackConditions.Children.Add(framed);
            // The slide-in mirrors the removal: the margin goes from -35 to 0 while the frame sits
            // at z-index -99, and the z-index returns to 0 when the storyboard completes.
            if (animate) {
                Panel.SetZIndex(framed, -99);
                var ta = new ThicknessAnimation {
                    From = new Thickness(0,-35,0,0),
                    To = new Thickness(0),
                    Duration = new Duration(TimeSpan.FromMilliseconds(150)),
                    EasingFunction = new QuadraticEase {
                        EasingMode = EasingMode.EaseOut
                    }
                };
                Storyboard.SetTarget(ta, framed);
                Storyboard.SetTargetProperty(ta, new PropertyPath(FrameworkElement.MarginProperty));
                var storyboard = new Storyboard();
                storyboard.Children.Add(ta);
                storyboard.Completed += (sender, args) => {
                    Panel.SetZIndex(framed, 0);
                };
                storyboard.Begin(framed);
            }

            ValidateMenuItems();
        }

        private static ToolTip MakeDisabledBecauseOfDifferentObservationTypeToolTip() {
            var tt = new ToolTip {Content = @"Other filters restrict observation type, remove those to use this selector"};
            // Disabled menu items do not show tooltips by default in WPF, so ShowOnDisabled is
            // needed for this explanation to appear.
            ToolTipService.SetShowOnDisabled(tt, true);
            return tt;
        }

        /// <summary>
        /// Updates the joining label for zero, one or several active conditions, then enables each
        /// menu item unless its condition is already active or its observation type conflicts with
        /// the type required by the active conditions. For example, while a specific-type match for
        /// type A is active, every item tied to type B is disabled and shows the shared tooltip,
        /// and null-typed items such as IP address and User name stay enabled.
        /// </summary>
        private void ValidateMenuItems() {
            var count = _activeConditions.Count;
            switch (count) {
                case 1:
                    labelMatching.Content = @"that also ";
                    break;
                case 0:
                    labelMatching.Content = string.Empty;
                    break;
                default:
                    labelMatching.Content = @"that also both ";
                    break;
            }

            // Takes the first non-null type among the active conditions. Items with a different
            // type are disabled below, so the menu never lets two different non-null types become
            // active together.
            var queryType = _activeConditions.Select(cvm => cvm.ProviderWrapper.Provider.QueryObservationType).Distinct().FirstOrDefault(t => t != null);

            foreach (var tuple in _menuItems) {
                var menuitem = tuple.Item1;
                var cond = tuple.Item2;
                menuitem.ToolTip = null;
                var enabled = !_activeConditions.Contains(cond);
                var condType = cond.ProviderWrapper.Provider.QueryObservationType;
                if (enabled && queryType != null && condType != null && queryType != condType) {
                    enabled = false;
                    menuitem.ToolTip = _disabledBecauseOfDifferentObservationType;
                }
                menuitem.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// Wraps a Windows Forms chart with one chart area and one series; GUID suffixes keep the
        /// names unique. The WPF host is created on first access, and Configure empties the chart
        /// before the caller fills it for a new result set.
        /// </summary>
        private class ChartInstructions : IDisposable {
            private readonly string _tabName;
            private readonly System.Windows.Forms.DataVisualization.Charting.Chart _underlyingChart;
            private WindowsFormsHost _windowsFormsHost;
            
            public ChartInstructions(string tabName) {
                _tabName = tabName;
                var chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
                chart.BeginInit();

                var chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea("ChartArea" + Guid.NewGuid());
                chart.ChartAreas.Add(chartArea1);
                chart.Series.Add(new System.Windows.Forms.DataVisualization.Charting.Series("Series" + Guid.NewGuid()) {
                    ChartArea = chartArea1.Name
                });
                chart.Dock = System.Windows.Forms.DockStyle.Fill;
                // BeginInit and EndInit bracket the area and series setup so the chart applies it
                // in one step.
                chart.EndInit();
                _underlyingChart = chart;
            }

            public WindowsFormsHost WindowsFormsHost {
                get {
                    // EnsureInitialized creates the host once and returns the same instance on
                    // every later read.
                    LazyInitializer.EnsureInitialized(ref _windowsFormsHost, () => {
                        var host = new WindowsFormsHost {Child = _underlyingChart};
                        host.Background = Brushes.Transparent;
                        return host;
                    });
                    return _windowsFormsHost;
                }
            }

            public string TabName {
                get { return _tabName; }
            }

            /// <summary>
            /// Clears the previous points, legends and titles before the callback adds new ones. An
            /// X interval of 1 makes the axis show a label for every point.
            /// </summary>
            public void Configure(Action<System.Windows.Forms.DataVisualization.Charting.Chart> chart) {
                _underlyingChart.Series[0].Points.Clear();
                _underlyingChart.ChartAreas[0].AxisX.Interval = 1;
                _underlyingChart.Legends.Clear();
                _underlyingChart.Titles.Clear();
                chart(_underlyingChart);
            }

            /// <summary>
            /// Only the host is disposed, and the chart is its child. If the host was never created
            /// there is nothing to release, and a second call returns early.
            /// </summary>
            public void Dispose() {
                if (_windowsFormsHost == null) {
                    return;
                }
                _windowsFormsHost.Dispose();
                _windowsFormsHost = null;
            }
        }

        /// <summary>
        /// A reference-type holder; its identity is what _activeConditions and _menuItems compare.
        /// </summary>
        private class ConditionViewModel {
                public QueryConditionProviderWrapper ProviderWrapper { get; set; }
        }

        private void ButtonSearch_OnClick(object sender, RoutedEventArgs e) {
            RefreshSearch();
        }

        /// <summary>
        /// Reads the dates and the UI scheduler on the UI thread, runs all detector queries on a
        /// background task and then updates the grid and charts in a continuation on the UI thread.
        /// It returns without doing anything if either date is unset.
        /// </summary>
        private void RefreshSearch() {
            var updateUi = TaskScheduler.FromCurrentSynchronizationContext();
            if (!datePickerStart.SelectedDate.HasValue || !datePickerStop.SelectedDate.HasValue) {
                return;
            }
            labelCount.Visibility = Visibility.Hidden;
            progressBar.IsIndeterminate = true;
            progressBar.Visibility = Visibility.Visible;
            buttonExport.Visibility = Visibility.Collapsed;

            DateTime start = datePickerStart.SelectedDate.Value;
            DateTime stop = datePickerStop.SelectedDate.Value;
            // The background task fills this list and the continuation reads it. The continuation
            // starts only after the task has finished, so the two never use it at the same time.
            var types = new List<Type>();

            Task<BaseObservationAndCountryCode[]> task = Task.Factory.StartNew(() => {
                // OrderByDescending is stable, so conditions with equal IsSpecificObservation
                // values keep the order in which they were added.
                var allActiveConditionsSpecificConditionsFirst = _activeConditions.OrderByDescending(cvm => cvm.ProviderWrapper.IsSpecificObservation).ToArray();
                var list = new List<BaseObservationAndCountryCode>();
                foreach (var detectormetadata in _contract.DetectorsAndFields) {
                    var queryType = detectormetadata.QueryObservationType;
                    var t1 = typeof (Func<,>);
                    var t2 = typeof (IQueryable<>);
                    var t3 = t2.MakeGenericType(queryType);
                    var t4 = t1.MakeGenericType(t3, t3);
                    // The observation type is known only at run time, so DoSearch is closed over
                    // it by reflection. The result can be cast to IQueryable<BaseObservation>
                    // because IQueryable<T> is covariant for reference types.
                    Func<IQueryable<BaseObservation>> returnedQueryable = () => {
                        var supermethod = GetType().GetMethod(@"DoSearch", BindingFlags.Instance | BindingFlags.NonPublic);
                        var submethod = supermethod.MakeGenericMethod(queryType);
                        return (IQueryable<BaseObservation>) submethod.Invoke(this, new object[] {detectormetadata, allActiveConditionsSpecificConditionsFirst, start, stop});
                    };

                    IQueryable<BaseObservation> resultingQueryable = returnedQueryable();
                    // DoSearch returns null when a condition rules out this detector's type, and
                    // that is treated here as an empty result.
                    resultingQueryable = resultingQueryable ?? Enumerable.Empty<BaseObservation>().AsQueryable();
                    resultingQueryable = resultingQueryable.Where(obsq => obsq != null);
                    // Each detector's rows are materialised and then wrapped with country codes by
                    // that detector's own metadata before they are merged.
                    var resE = detectormetadata.FetchCountryCodes(resultingQueryable.ToArray());
                    list.AddRange(resE);
                }
                
                // Sorts newest first and keeps one row more than the 20000 display limit, so the
                // continuation can tell whether anything was cut off.
                var lst = list.OrderByDescending(qo => qo.BaseObservation.UTCTimestamp).Take(20001).ToArray();
                // Only types that appear among the kept rows count towards the column fingerprint.
                types.AddRange(lst.Select(q => q.BaseObservation.GetType()).Distinct());
                return lst;
            });
            // Runs on the UI scheduler captured earlier. The finally block restores the progress
            // and count controls even if reading the task's result throws.
            task.ContinueWith(evTask => {
                try {
                    BaseObservationAndCountryCode[] arr = evTask.Result;
                    string newColumnsFingerprint;
                    // For example, 20001 fetched rows sets the truncated flag, and only the newest
                    // 20000 are shown and charted.
                    bool arrTruncated = arr.Length > 20000;
                    if (arrTruncated) {
                        arr = arr.Take(20000).ToArray();
                    }

                    // We are working on the main thread now, so _hourlyChartInstructions cannot
                    // go away in the meantime.
                    var hourlyActivity = arr.GroupBy(rule => {
                        var t = rule.BaseObservation.UTCTimestamp;
                        return t.ToLocalTime().Hour;
                    }).ToDictionary(g => g.Key, g => g.Count());
                    _hourlyChartInstructions.Configure(chart => {
                        foreach (var kvp in hourlyActivity.OrderBy(kvp => kvp.Key)) {
                            var point = new System.Windows.Forms.DataVisualization.Charting.DataPoint();
                            point.AxisLabel = kvp.Key.ToString();
                            point.YValues = new double[] {kvp.Value};
                            chart.Series[0].Points.Add(point);
                        }
                        chart.Titles.Add(@"by hour of day: " + start.ToShortDateString() + @" to " + stop.ToShortDateString());
                    });

                    // Weekday is trivial, there can ony be seven
                    var weekdayActivity = arr.GroupBy(rule => {
                        var t = rule.BaseObservation.UTCTimestamp;
                        return t.ToLocalTime().DayOfWeek;
                    }).ToDictionary(g => g.Key, g => g.Count());
                    _weeklyChartInstructions.Configure(chart => {
                        foreach (var dayOfWeek in new[] {
                            System.DayOfWeek.Monday,
                            System.DayOfWeek.Tuesday,
                            System.DayOfWeek.Wednesday,
                            System.DayOfWeek.Thursday,
                            System.DayOfWeek.Friday,
                            System.DayOfWeek.Saturday,
                            System.DayOfWeek.Sunday
                        }) {
                            var point = new System.Windows.Forms.DataVisualization.Charting.DataPoint();
                            point.AxisLabel = dayOfWeek.ToString();
                            point.YValues = new double[1];
                            int count2;
                            if (!weekdayActivity.TryGetValue(dayOfWeek, out count2)) {
                                count2 = 0;
                            }
                            point.YValues[0] = count2;
                            chart.Series[0].Points.Add(point);
                        }
                        chart.Titles.Add(@"by weekday of the week: " + start.ToShortDateString() + @" to " + stop.ToShortDateString());
                    });

                    // This is a lot simpler than it looks: Just group by days. If a day has no
                    // entries, it will not show.
                    var dailyActivity = arr.GroupBy(rule => {
                        var t = rule.BaseObservation.UTCTimestamp;
                        return t.ToLocalTime().Day;
                    }).ToDictionary(g => g.Key, g => g.Count());
                    _dailyChartInstructions.Configure(chart => {
                        foreach (var kvp in dailyActivity.OrderBy(kvp => kvp.Key)) {
                            var point = new System.Windows.Forms.DataVisualization.Charting.DataPoint();
                            point.AxisLabel = kvp.Key.ToString();
                            point.YValues = new double[] { kvp.Value };
                            chart.Series[0].Points.Add(point);
                        }
                        chart.Titles.Add(@"by day of the month: " + start.ToShortDateString() + @" to " + stop.ToShortDateString());
                    });


                    // Charts and export are enabled only when there is at least one row to show.
                    buttonCharts.IsEnabled = buttonExport.IsEnabled = arr.Length > 0;
                    labelCount.Content = arrTruncated
                                             ? string.Format(@"First 20000 entries (maximum that can be displayed), or 20001 if you count the header row", arr.Length)
                                             : arr.Length == 1
                                                   ? @"1 entry"
                                                   : arr.Length + @" entries";
                    // The fingerprint is the sorted, concatenated type names, so the result types
                    // A and B give "AB" whatever order they arrive in. Columns and group headers
                    // are rebuilt only when this set changes.
                    newColumnsFingerprint = string.Join(@"", types.Select(t => t.Name).OrderBy(s => s));
                    if (newColumnsFingerprint != _columnsFingerprint) {

                        _columnsFingerprint = newColumnsFingerprint;
                        gridResults.Columns.Clear();
                        var widthSyncs = new List<Tuple<Label, DataGridColumn[], int>>();
                        stackPanelColumnGroupHeaders.Children.Clear();
                        bool anyColumnGroupHeadersFound = false;
                        var allColumns = new List<DataGridColumn>();
                        // The basic group always comes first, followed by every detector group
                        // whose type appears in the results, in the dictionary's enumeration
                        // order. Each group gets a header label and an entry recording which
                        // columns that label must span.
                        foreach (var kvp in new[] { _columnsByType.First(c => c.Key == typeof(BaseObservation)) }.Concat(_columnsByType.Where(kvp => types.Contains(kvp.Key)))) {
                            var columnGroup = kvp.Value;
                            allColumns.AddRange(columnGroup);
                            string displayName = @"Observations of unknown type";
                            // The basic group has no detector of its own, so it keeps the "unknown
                            // type" text, no left border and the extra 1, unless a detector
                            // reports BaseObservation as its type.
                            DetectorAndFieldMetadata found = _contract.DetectorsAndFields.FirstOrDefault(daf => daf.QueryObservationType == kvp.Key);
                            // Added to the label width after the column widths are summed. For
                            // example, a group without a detector whose columns are 120 and 80
                            // wide gets a 201-wide label, while a detector group of the same
                            // columns gets 200.
                            int backgroundColor = 1;
                            int leftBorderThickness = 0;
                            if (found != null) {
                                anyColumnGroupHeadersFound = true;
                                backgroundColor = 0;
                                leftBorderThickness = 1;
                                displayName = found.FriendlyDetectorName;
                            }
                            var columnGroupHeader = new Label {
                                Padding = new Thickness(4, 2, 4, 3),
                                FontSize = 9,
                                FontWeight = FontWeights.Bold,
                                Content = displayName,
                                BorderBrush = gridResults.HorizontalGridLinesBrush,
                                BorderThickness = new Thickness(leftBorderThickness, 0, 0, 0),
                                ToolTip = displayName
                            };
                            stackPanelColumnGroupHeaders.Children.Add(columnGroupHeader);
                            widthSyncs.Add(Tuple.Create(columnGroupHeader, columnGroup, backgroundColor));
                        }
                        // The header row appears only if at least one group belongs to a known
                        // detector.
                        stackPanelColumnGroupHeaders.Visibility = anyColumnGroupHeadersFound ? Visibility.Visible : Visibility.Collapsed;
                        // Columns that have not been measured yet report NaN, so they count as 5
                        // wide until layout gives them a real width.
                        Func<DataGridColumn,double> widthFromColumn = c => { return double.IsNaN( c.ActualWidth) ? 5.0 : c.ActualWidth; };
                        // Replaces the shared action with one bound to this rebuild's labels and
                        // columns. GridResults_OnLayoutUpdated reruns it after every layout pass.
                        _matchWidthOfColumns = () => {
                            foreach (var widthSync in widthSyncs) {
                                var label = widthSync.Item1;
                                var columns = widthSync.Item2;
                                label.Width = columns.Sum(c => widthFromColumn(c)) + widthSync.Item3;
                            }
                        };
                        foreach (var c in allColumns) {
                            gridResults.Columns.Add(c);
                        }
                        _matchWidthOfColumns();
                    }
                    // Set after the columns so that new rows are shown with the matching column
                    // set.
                    gridResults.ItemsSource = arr;
                }
                finally {
                    progressBar.IsIndeterminate = false;
                    progressBar.Visibility = Visibility.Collapsed;
                    labelCount.Visibility = Visibility.Visible;
                    buttonExport.Visibility = Visibility.Visible;
                }
            }, updateUi);
        }

        /// <summary>
        /// Created in the constructor and disposed in ShuttingDown. The search continuation fills
        /// them on the UI thread.
        /// </summary>
        private ChartInstructions _dailyChartInstructions;
        private ChartInstructions _weeklyChartInstructions;
        private ChartInstructions _hourlyChartInstructions;
        /// <summary>
        /// Null at first, so the first search always builds the columns.
        /// </summary>
        private string _columnsFingerprint;

        /// <summary>
        /// Returns nothing for meta detectors. Otherwise it hands the detector's query delegate a
        /// handler that runs every active condition in order and a CompositeDisposable for
        /// resources the delegate registers, then materialises the result before those resources
        /// are disposed.
        /// </summary>
        private IQueryable<TQueryObservation> DoSearch<TQueryObservation>(DetectorAndFieldMetadata meta, ConditionViewModel[] allActiveConditionsSpecificConditionsFirst, DateTime start, DateTime stop) where TQueryObservation : BaseObservation {
            if (meta.IsMetaDetector) {
                return Enumerable.Empty<TQueryObservation>().AsQueryable();
            }
            var chain = new List<Func<IQueryable<TQueryObservation>, IQueryable<TQueryObservation>>>();
            foreach (var condition in allActiveConditionsSpecificConditionsFirst) {
                chain.Add(condition.ProviderWrapper.Provider.ApplyCondition);
            }
            var cud = new CompositeDisposable();

            var res = meta.ApplyCondition<TQueryObservation>(start, stop, q => {
                var qs = q;
                foreach (var func in chain) {
                    var res2 = func(qs);
                    // A null from any condition, such as a specific-type match for another type,
                    // stops the chain and makes the whole result null, so this detector adds no
                    // rows.
                    if (res2 == null) return null;
                    qs = res2;
                }
                return qs;
            }, cud);
            // The query is enumerated here, before the registered resources are disposed.
            var materialized = res == null ? null : res.ToArray().AsQueryable();
            cud.Dispose();
            return materialized;
        }

        /// <summary>
        /// Keeps each picker's allowed range bounded by the other picker's chosen date. The flag
        /// keeps this from running during construction.
        /// </summary>
        private void DatePickerStart_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            if (!_bothDatePickersInited) {
                return;
            }
            datePickerStart.DisplayDateEnd = datePickerStop.SelectedDate;
            datePickerStop.DisplayDateStart = datePickerStart.SelectedDate;
        }

        private void DatePickerStop_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            if (!_bothDatePickersInited) {
                return;
            }
            datePickerStart.DisplayDateEnd = datePickerStop.SelectedDate;
            datePickerStop.DisplayDateStart = datePickerStart.SelectedDate;
        }
        /// <summary>
        /// Stays false until the constructor has set every picker limit.
        /// </summary>
        private bool _bothDatePickersInited;

        /// <summary>
        /// Immutable description of one detector: its names, observation type, display fields and
        /// query delegate. It builds the detector's condition providers by reflection, runs its
        /// query and attaches country codes to its results.
        /// </summary>
        public class DetectorAndFieldMetadata {
            private readonly string _friendlyDetectorName;
            private string _detectorType;
            private string _observationType;
            private readonly bool _isMetaDetector;
            private Type _queryObservationType;
            private DetectorExtraFieldInfo[] _observationFields;
            private readonly DetectorExtraFieldInfo[] _rulesWithDefaultFieldEditors;
            private Delegate _queryObservationsDelegate;
            private readonly object[] _conditionCustomFieldEditors;
            private readonly DetectorMetadata _detectorMetadata;

            public DetectorAndFieldMetadata(string friendlyDetectorName, string detectorType, string observationType, bool isMetaDetector, Type queryObservationType, DetectorExtraFieldInfo[] observationFields, DetectorExtraFieldInfo[] rulesWithDefaultFieldEditors, Delegate queryObservationsDelegate, object[] conditionCustomFieldEditors, DetectorMetadata detectorMetadata) {
                _friendlyDetectorName = friendlyDetectorName;
                _detectorType = detectorType;
                _observationType = observationType;
                _isMetaDetector = isMetaDetector;
                _queryObservationType = queryObservationType;
                _observationFields = observationFields;
                _rulesWithDefaultFieldEditors = rulesWithDefaultFieldEditors;
                _queryObservationsDelegate = queryObservationsDelegate;
                _conditionCustomFieldEditors = conditionCustomFieldEditors;
                _detectorMetadata = detectorMetadata;
            }

            /// <summary>
            /// Returns the specific-type match first, followed by the default and custom editors
            /// sorted by their menu text, so SetContract never gets an empty list for a detector.
            /// </summary>
            public IQueryConditionProvider[] GetDefaultAndCustomFieldEditors() {
                var type = new QueryConditionProviderSpecificTypeMatch(_queryObservationType, _friendlyDetectorName);
                return (new[]{(IQueryConditionProvider)type}).Concat((GetDefaultFieldEditors()).Concat(GetCustomFieldEditors()).OrderBy(p => p.AddDescription)).ToArray();
            }

            public IQueryConditionProvider[] GetDefaultFieldEditors() {
                if (_rulesWithDefaultFieldEditors == null || !_rulesWithDefaultFieldEditors.Any()) {
                    return new IQueryConditionProvider[]{};
                }
                // Only fields of the String kind get a default editor. The cast relies on the Type
                // value matching the runtime field info class.
                var defaults = from field in _rulesWithDefaultFieldEditors where (field.Type == DetectorExtraFieldType.String) select new {
                    field,
                    strField = (DetectorExtraStringFieldInfo)field // Causes a cast failure if corrupt type
                } into a select new {
                    a, p = MakeEditor(a.strField)
                } into a select a.p;
                return defaults.ToArray();
            }

            // Use reflection for making a condition handler (used for the default detector field editors)
            private IQueryConditionProvider MakeEditor(DetectorExtraStringFieldInfo strField) {
                // The observation type is known only at run time, so the generic factory is closed
                // over it by reflection.
                var method = GetType().GetMethod(@"MakeEditorGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
                var generic = method.MakeGenericMethod(_queryObservationType);
                return (IQueryConditionProvider)generic.Invoke(this, new object[] { strField });
            }

            [UsedImplicitly]
            private IQueryConditionProvider MakeEditorGeneric<TQueryObservation>(DetectorExtraStringFieldInfo strField) where TQueryObservation : BaseObservation {
                // The generic argument equals _queryObservationType, so the provider's type check
                // passes only for this detector's queries.
                return new QueryConditionProviderCustomFieldString<TQueryObservation>(strField.DisplayName, strField.PropertyName, _queryObservationType);
            }

            /// <summary>
            /// A null from the generic helper becomes an empty array, so callers can always
            /// concatenate the result.
            /// </summary>
            public IQueryConditionProvider[] GetCustomFieldEditors() {
                var method = GetType().GetMethod(@"GetCustomFieldEditorsGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
                var generic = method.MakeGenericMethod(_queryObservationType);
                var returnvalue = (IQueryConditionProvider[])generic.Invoke(this, new object[] { });
                return returnvalue ?? new IQueryConditionProvider[] { };
            }

            [UsedImplicitly]
            private IQueryConditionProvider[] GetCustomFieldEditorsGeneric<TQueryObservation>()  where TQueryObservation : BaseObservation {
                // Custom editors are used only if the array's element type is exactly
                // IConditionEditing of this observation type. For example, an object[] holding
                // valid editors returns null, and so does an array built for a different
                // observation type.
                if (_conditionCustomFieldEditors == null) return null;
                var t1 = typeof (IConditionEditing<TQueryObservation>);
                var t2 = _conditionCustomFieldEditors.GetType().GetElementType();
                if (t2 == t1) {
                    var cceCasted = _conditionCustomFieldEditors.OfType<IConditionEditing<TQueryObservation>>().ToArray();
                    return cceCasted.Select(ed => new QueryConditionProviderCustom<TQueryObservation>(ed)).Cast<IQueryConditionProvider>().ToArray();
                }
                return null;
            }

            /// <summary>
            /// The stored delegate must have exactly this Func signature for the given type
            /// argument; otherwise the cast throws. The handler narrows the detector's query, and
            /// resources go into the supplied CompositeDisposable.
            /// </summary>
            public IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(DateTime start, DateTime stop, Func<IQueryable<TQueryObservation>, IQueryable<TQueryObservation>> handler, CompositeDisposable compositeDisposable) where TQueryObservation : BaseObservation {
                return ((Func<DateTime, DateTime, Func<IQueryable<TQueryObservation>, IQueryable<TQueryObservation>>, CompositeDisposable, IQueryable<TQueryObservation>>)_queryObservationsDelegate)(start, stop, handler, compositeDisposable);
            }

            /// <summary>
            /// Delegates to the detector's metadata, which pairs each observation with its country
            /// code.
            /// </summary>
            public IList<BaseObservationAndCountryCode> FetchCountryCodes(IList<BaseObservation> obs) {
                return _detectorMetadata.WrapObservationsAndCountryCodes(obs);
            }

            public DetectorExtraFieldInfo[] RulesWithDefaultFieldEditors {
                get { return _rulesWithDefaultFieldEditors; }
            }

            public string FriendlyDetectorName {
                get { return _friendlyDetectorName; }
            }

            public string DetectorType {
                get { return _detectorType; }
            }

            public DetectorExtraFieldInfo[] ObservationFields {
                get { return _observationFields; }
            }

            public string ObservationType {
                get { return _observationType; }
            }

            public Type QueryObservationType {
                get { return _queryObservationType; }
            }

            public bool IsMetaDetector {
                get { return _isMetaDetector; }
            }
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled or closed. The dialog
        /// opens in My Documents and is owned by the contract's window.
        /// </summary>
        private string GetFilenameForSave(string initialFilename) {
            var dialog = new SaveFileDialog {
                FileName = initialFilename,
                Filter = @"CSV files (*.csv)|*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Title = @"Export Access Log"
            };
            // ShowDialog returns bool?, and only an explicit true counts as confirmation.
            bool? showDialog = dialog.ShowDialog(_contract.Window);
            if (showDialog != null && showDialog.Value) {
                return dialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Builds one clipboard row from the visible columns only. A header row uses each column's
        /// Header object, and any other row uses the text each column produces for the item. The
        /// export reuses this with synthetic event arguments, so copied and exported text match.
        /// </summary>
        protected virtual void OnCopyingRowClipboardContent(DataGridRowClipboardEventArgs args) {
            if (args.IsColumnHeadersRow) {
                foreach (var column in gridResults.Columns) {
                    if (column.Visibility == Visibility.Visible)
                        args.ClipboardRowContent.Add(new DataGridClipboardCellContent(args.Item, column, column.Header));
                }
            }
            else {
                foreach (var column in gridResults.Columns) {
                    if (column.Visibility == Visibility.Visible) {
                        object content = null;
                        content = column.OnCopyingCellClipboardContent(args.Item);
                        args.ClipboardRowContent.Add(new DataGridClipboardCellContent(args.Item, column, content));
                    }
                }
            }
        }

        private void ButtonLeaveCharts_OnClick(object sender, RoutedEventArgs e) {
            dockCharts.Visibility = Visibility.Hidden;
            gridAllButCharts.Visibility = Visibility.Visible;
        }

        private void ButtonCharts_OnClick(object sender, RoutedEventArgs e) {
            dockCharts.Visibility = Visibility.Visible;
            gridAllButCharts.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Supplies what the control needs from its host: the detectors to search and display, the
        /// owner window for the save dialog, and the handler for IP links.
        /// </summary>
        public interface IContract {
            DetectorAndFieldMetadata[] DetectorsAndFields { get; }
            Window Window { get; }
            IIPLinkHandler IPLinkHandler { get; }
        }

        /// <summary>
        /// Writes a pipe-delimited CSV with a header row followed by one row for each item in the
        /// grid's source, using the clipboard text of the visible columns. Every loaded row is
        /// exported, including rows that are scrolled out of view.
        /// </summary>
        private void ButtonExport_OnClick(object sender, RoutedEventArgs e) {
            // A save date
            var momentNow = DateTime.Now.ToString(@"yyyy-MM-dd_HH-mm-ss");
            var initialFilename = @"Obvilin ExportedActivity " + momentNow;
            var filename = GetFilenameForSave(initialFilename);
            if (string.IsNullOrEmpty(filename)) return;
            using (var textWriter = new StreamWriter(filename)) {
                var writer = new CsvWriter(textWriter, new Configuration {
                    Delimiter = @"|"
                });
                // The end column index is inclusive, so the last valid index is the column count
                // minus one.
                var clipboardCount = gridResults.Columns.Count - 1;
                var headerArgs = new DataGridRowClipboardEventArgs(null, 0, clipboardCount, true);
                OnCopyingRowClipboardContent(headerArgs);
                foreach (var content in headerArgs.ClipboardRowContent) {
                    writer.WriteField(content.Content.ToString());
                }
                writer.NextRecord();
                foreach (var item in gridResults.ItemsSource) {
                    var itm = new DataGridRowClipboardEventArgs(item, 0, clipboardCount, false);
                    OnCopyingRowClipboardContent(itm);
                    foreach (var content in itm.ClipboardRowContent) {
                        writer.WriteField(content.Content.ToString());
                    }
                    writer.NextRecord();
                }
                textWriter.Close();
            }
        }

        /// <summary>
        /// The first call also locates the grid's inner ScrollViewer. Every call re-syncs the group
        /// header widths.
        /// </summary>
        private void GridResults_OnLayoutUpdated(object sender, EventArgs e) {

            // This inefficiency is for the better of the mankind, and we listen on the LayoutUpdated-event
            // because very unintuitive, there is no other event where the layout has finished.
            
            // In a gentle way, the grid sends through micro changes 12 times in a row, some without
            // any effect at all, some resizes by a pixel.
            GetScrollViewer(gridResults);
            _matchWidthOfColumns();
        }

        private ScrollViewer _gridScrollViewer;

        /// <summary>
        /// Searches the visual tree depth first for the grid's ScrollViewer named DG_ScrollViewer
        /// and attaches a handler that shifts the header panel left by the horizontal scroll
        /// offset, keeping it aligned with the columns. Once the field is set, every further call
        /// returns at once.
        /// </summary>
        private void GetScrollViewer(DependencyObject obj) { // http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/8426f95a-69cb-4ae1-8859-2c89e59f565d/855d248d-cc84-4101-9c80-167f3396ee0b
            if (_gridScrollViewer != null) return;
            var scroll = obj as ScrollViewer;
            if (scroll != null) {
                if (scroll.Name.Equals("DG_ScrollViewer")) {
                    _gridScrollViewer = scroll;
                    _gridScrollViewer.ScrollChanged += delegate(object sender, ScrollChangedEventArgs args) {
                        stackPanelColumnGroupHeaders.Width = gridResults.Width;
                        stackPanelColumnGroupHeaders.Margin = new Thickness(-args.HorizontalOffset, 0, 0, 0);
                    };
                }
                else {
                    // A ScrollViewer with another name is searched like any other element, because
                    // the named one can be nested inside it.
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                        GetScrollViewer(VisualTreeHelper.GetChild(obj, i));
                    }
                }
            }
            else {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                    GetScrollViewer(VisualTreeHelper.GetChild(obj, i));
                }
            }
        }

        /// <summary>
        /// Extracts a value from an object of a known type with
        /// an unknown property, and renders the value by a known converter.
        /// </summary>
        /// <typeparam name="TInput"></typeparam>
        private class FuncValueConverter<TInput> : IValueConverter {
            /// <summary>
            /// Set in both constructors: it turns the extracted value into display text.
            /// </summary>
            private readonly Func<TInput, string> _convertToStringFunc;
            /// <summary>
            /// The observation type whose property is read; null in the single-argument
            /// constructor.
            /// </summary>
            private readonly Type _type;
            private readonly string _propertyName;
            /// <summary>
            /// Optional step that turns the bound row into the object whose property is read.
            /// </summary>
            private readonly Func<object, object> _rootExtractor;
            /// <summary>
            /// Reads the property by reflection. When null, Convert uses the bound value itself.
            /// </summary>
            private readonly Func<object, TInput> _propertyExtractor;

            public FuncValueConverter(Func<TInput, string> convertToStringFunc, Type type, string propertyName, Func<object, object> rootExtractor = null) {
                _convertToStringFunc = convertToStringFunc;
                _type = type;
                _propertyName = propertyName;
                _rootExtractor = rootExtractor;
                // The lookup is case-sensitive, so it depends on GetConverter passing the exact
                // property name found earlier.
                var prop = _type.GetProperty(propertyName);
                // One result is that if the object supplied is not of the type _type, the default value
                // will be supplied for the conversion, this happens if for example the sshobservation type
                // has behind it a property not in the earlier versions of the aggregator.
                _propertyExtractor = obj => {
                    if (obj == null) return default(TInput);
                    if (!_type.IsInstanceOfType(obj)) return default(TInput);
                    return (TInput)prop.GetValue(obj, null);
                };
            }

            /// <summary>
            /// This constructor is used when the method Convert will be supplied with an object that is already
            /// of the class of which there will be perused a property.
            /// </summary>
            /// <param name="convertToStringFunc"></param>
            public FuncValueConverter(Func<TInput, string> convertToStringFunc) {
                _convertToStringFunc = convertToStringFunc;
                _propertyExtractor = null;
            }

            /// <summary>
            /// In value-only mode the bound value itself is formatted. In property mode the row is
            /// unwrapped, the row's type is checked and the property value is formatted. Rows of
            /// another observation type produce an empty string, so a detector column stays blank
            /// for other detectors' rows.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                // For example, the Success column binds a bool: true goes straight to the function
                // and displays "Success".
                if (_propertyExtractor == null) {
                    if (_rootExtractor != null) {
                        value = _rootExtractor(value);
                    }
                    if (_convertToStringFunc == null) {
                        return value ?? string.Empty;
                    }
                    if (value == null) {
                        return _convertToStringFunc(default(TInput));
                    }
                    // A value that is not of TInput is returned unchanged, and the binding shows
                    // its default text.
                    if (typeof(TInput).IsInstanceOfType(value)) {
                        return _convertToStringFunc((TInput)value);
                    }
                    return value;
                }
                if (_rootExtractor != null) {
                    value = _rootExtractor(value);
                }
                // The property is read before the type check, but the extractor returns a default
                // value for a wrong type, and the check below then turns that row into an empty
                // string.
                var extracted = _propertyExtractor(value);
                if (!_type.IsInstanceOfType(value)) return string.Empty;
                if (_convertToStringFunc == null) {
                    return (object)extracted ?? string.Empty;
                }
                // A missing value, such as a nullable property with no value, is still passed to
                // the function as the default, so the field's own text for "no value" is shown.
                if (extracted == null) {
                    return _convertToStringFunc(default(TInput));
                }
                if (typeof(TInput).IsInstanceOfType(extracted)) {
                    return _convertToStringFunc(extracted);
                }
                return value;
            }

            /// <summary>
            /// Conversion works one way only; the grid columns never write edits back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// ApplyCondition returns the narrowed query, returns the input when the condition is
        /// blank, or returns null to exclude the observation type altogether. A null
        /// QueryObservationType means the condition fits every detector.
        /// </summary>
        public interface IQueryConditionProvider {
            IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation;
            UserControl GetConditionRowControl();
            void ResetControl();
            string AddDescription { get; }
            Type QueryObservationType { get; }
        }

        /// <summary>
        /// Pairs a provider with its row control. When given a type, it also builds IQueryable of
        /// that type; IsSpecificObservation is true only then.
        /// </summary>
        public class QueryConditionProviderWrapper  {
            private readonly Type _actualQueryObservationType;
            private Type _specificQueryableType;
            private UserControl _uc;
            private readonly IQueryConditionProvider _provider;

            public QueryConditionProviderWrapper(Type actualQueryObservationType, UserControl uc, IQueryConditionProvider provider) {
                _actualQueryObservationType = actualQueryObservationType;
                if (actualQueryObservationType != null) {
                    var type = typeof (IQueryable<>);
                    _specificQueryableType = type.MakeGenericType(_actualQueryObservationType);
                }
                _uc = uc;
                _provider = provider;
            }

            public bool IsSpecificObservation {
                get {
                    return _actualQueryObservationType != null;
                }
            }

            public UserControl UserControl {
                get { return _uc; }
            }

            public IQueryConditionProvider Provider {
                get { return _provider; }
            }
        }

        /// <summary>
        /// Passes the query through unchanged for its own observation type and returns null for any
        /// other type, so DoSearch returns no rows for the other detectors.
        /// </summary>
        private class QueryConditionProviderSpecificTypeMatch : IQueryConditionProvider {
            private readonly Type _queryObservationType;
            private readonly string _readableName;
            private AccessLogTypeCondition _accessLogTypeCondition;

            public QueryConditionProviderSpecificTypeMatch(Type queryObservationType, string readableName) {
                _queryObservationType = queryObservationType;
                _readableName = readableName;
                _accessLogTypeCondition = new AccessLogTypeCondition();
                _accessLogTypeCondition.SetTypeFriendlyName(readableName);
            }

            public IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation {

                if (typeof (TQueryObservation) != _queryObservationType) {
                    // Looking too specifically?
                    return null;
                }
                return input;
            }

            public UserControl GetConditionRowControl() {
                return _accessLogTypeCondition;
            }

            public void ResetControl() {
                // Nothing
            }

            public string AddDescription {
                get { return @"Specific type " + _readableName; }
            }

            public Type QueryObservationType {
                get { return _queryObservationType; }
            }
        }

        /// <summary>
        /// Filters on a substring of the IP text. Blank input passes everything, and Invert keeps
        /// the non-matching rows instead. For example, "10.0." keeps every address that contains
        /// that text anywhere.
        /// </summary>
        private class QueryConditionProviderIPMatch : IQueryConditionProvider {
            private AccessLogIPCondition _accessLogIPCondition;

            public QueryConditionProviderIPMatch() {
                _accessLogIPCondition = new AccessLogIPCondition();
            }

            public IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation {
                var ipMatch = _accessLogIPCondition.IPAddressText;
                if (string.IsNullOrWhiteSpace(ipMatch)) {
                    return input;
                }
                return _accessLogIPCondition.Invert ? 
                       input.Where(observation => !observation.IP.Contains(ipMatch)) :
                       input.Where(observation => observation.IP.Contains(ipMatch));
            }

            public UserControl GetConditionRowControl() {
                return _accessLogIPCondition;
            }

            /// <summary>
            /// Dispatcher.Invoke runs the reset synchronously on the control's thread, whichever
            /// thread calls it.
            /// </summary>
            public void ResetControl() {
                _accessLogIPCondition.Dispatcher.Invoke(new Action(() => {
                    _accessLogIPCondition.Reset();
                }));
            }

            public string AddDescription {
                get { return @"IP address"; }
            }

            public Type QueryObservationType {
                get { return null; }
            }
        }

        /// <summary>
        /// A null RequireSuccess means either outcome is accepted and the query is returned
        /// unchanged. Otherwise only rows with the chosen outcome are kept.
        /// </summary>
        private class QueryConditionProviderSuccessMatch : IQueryConditionProvider {
            private AccessLogSuccessCondition _accessLogSuccessCondition;

            public QueryConditionProviderSuccessMatch() {
                _accessLogSuccessCondition = new AccessLogSuccessCondition();
            }

            public IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation {
                var succ = _accessLogSuccessCondition.RequireSuccess;
                if (!succ.HasValue) {
                    return input;
                }
                var succValue = succ.Value;
                return input.Where(observation => observation.Success == succValue);
            }

            public UserControl GetConditionRowControl() {
                return _accessLogSuccessCondition;
            }

            public void ResetControl() {
                _accessLogSuccessCondition.Dispatcher.Invoke(new Action(() => {
                    _accessLogSuccessCondition.Reset();
                }));
            }

            public string AddDescription {
                get { return @"Success"; }
            }

            public Type QueryObservationType {
                get { return null; }
            }
        }

        /// <summary>
        /// Substring match on the user name, applied through the base class. Invert keeps the rows
        /// that do not contain the text.
        /// </summary>
        private class QueryConditionProviderUserMatch : QueryConditionProviderFieldMatch {

            public QueryConditionProviderUserMatch() {
                
            }

            protected override IQueryable<TQueryObservation> DoApplyMatch<TQueryObservation>(IQueryable<TQueryObservation> input, string substr, bool invert) {
                return invert ? input.Where(observation => !observation.User.Contains(substr)) : input.Where(observation => observation.User.Contains(substr));
            }

            public override string AddDescription {
                get { return @"User name"; }
            }

            public override Type QueryObservationType {
                get { return null; }
            }
        }

        /// <summary>
        /// Default string-field filter built for one observation type. It builds the Where clause
        /// as an expression tree, because the property is known only by name. Queries for any other
        /// type become empty, which also leaves those detectors without rows.
        /// </summary>
        private class QueryConditionProviderCustomFieldString<TQueryObservation> : QueryConditionProviderFieldMatch where TQueryObservation : BaseObservation {
            private readonly string _fullName;
            private readonly string _fieldName;
            private readonly Type _queryObservationType;
            private AccessLogStringCondition _userControl;

            public QueryConditionProviderCustomFieldString(string fullName, string fieldName, Type queryObservationType) {
                _fullName = fullName;
                _fieldName = fieldName;
                _queryObservationType = queryObservationType;
                _userControl = new AccessLogStringCondition();
                _userControl.SetFieldLabel(fullName);
                // The label is set here, and ResetControl sets it again from AddDescription after
                // each reset clears the control.
                _userControl.Reset();
            }

            protected override IQueryable<TQueryObservationX> DoApplyMatch<TQueryObservationX>(IQueryable<TQueryObservationX> input, string substr, bool invert) {
                if (typeof (TQueryObservationX) != _queryObservationType) {
                    return Enumerable.Empty<TQueryObservationX>().AsQueryable();
                }
                var input1 = input;
                var parameterExpression = Expression.Parameter(typeof (TQueryObservationX),@"input");
                // The property is matched case-insensitively, as it was for the grid columns, and
                // must be a string for Contains to bind.
                var memberExpression = Expression.Property(parameterExpression, typeof(TQueryObservationX).GetProperty(_fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase));
                Expression containsExpression = Expression.Call(memberExpression, typeof (string).GetMethod(@"Contains", new[]{typeof(string)}), Expression.Constant(substr));
                if (invert) containsExpression = Expression.Not(containsExpression);
                // Calling Queryable.Where through the input's expression keeps the filter inside
                // the query, so the provider can translate it rather than running it in memory.
                var whereExpression = Expression.Call(
                    typeof (Queryable),
                    @"Where",
                    new[] {input1.ElementType},
                    input1.Expression,
                    Expression.Lambda<Func<TQueryObservationX, bool>>(containsExpression, parameterExpression));
                return input1.Provider.CreateQuery<TQueryObservationX>(whereExpression);
            }

            public override string AddDescription {
                get { return _fullName; }
            }

            public override Type QueryObservationType {
                get { return _queryObservationType; }
            }
        }

        /// <summary>
        /// Holds the shared text control. Blank text passes every row, and otherwise the subclass
        /// applies the match together with the Invert flag.
        /// </summary>
        private abstract class QueryConditionProviderFieldMatch : IQueryConditionProvider {
            private AccessLogStringCondition _accessLogStringCondition;

            protected QueryConditionProviderFieldMatch() {
                _accessLogStringCondition = new AccessLogStringCondition();
            }

            public IQueryable<TQueryObservation> ApplyCondition<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation {
                var substr = _accessLogStringCondition.MatchText;
                if (string.IsNullOrWhiteSpace(substr)) {
                    return input;
                }
                return DoApplyMatch(input, substr, _accessLogStringCondition.Invert);
            }

            protected abstract IQueryable<TQueryObservation> DoApplyMatch<TQueryObservation>(IQueryable<TQueryObservation> input, string substr, bool invert) where TQueryObservation : BaseObservation;

            public UserControl GetConditionRowControl() {
                return _accessLogStringCondition;
            }

            public void ResetControl() {
                _accessLogStringCondition.Dispatcher.Invoke(new Action(() => {
                    _accessLogStringCondition.Reset();
                    // AddDescription is abstract, so the label shows the subclass's own text after
                    // every reset.
                    _accessLogStringCondition.SetFieldLabel(AddDescription);
                }));
            }

            public abstract string AddDescription { get; }

            public abstract Type QueryObservationType { get; }
        }

        /// <summary>
        /// Adapts a detector-supplied condition editor. Its control is created once at construction
        /// and reused each time the condition is re-added.
        /// </summary>
        private class QueryConditionProviderCustom<TQueryObservation> : IQueryConditionProvider where TQueryObservation : BaseObservation
        {
            private IConditionEditing<TQueryObservation> _conditionEditing;
            private IConditionEditingUserControl<TQueryObservation> _userControlInstance;

            public QueryConditionProviderCustom(IConditionEditing<TQueryObservation> conditionEditing) {
                _conditionEditing = conditionEditing;
                _userControlInstance = _conditionEditing.MakeNewEditingControl();
                _userControlInstance.ResetControl();
            }

            /// <summary>
            /// Filtering is left entirely to the editor's control, including handling queries of
            /// observation types other than its own.
            /// </summary>
            public IQueryable<TQueryObservationX> ApplyCondition<TQueryObservationX>(IQueryable<TQueryObservationX> input) where TQueryObservationX : BaseObservation {
                return _userControlInstance.ApplyConditions(input);
            }

            public UserControl GetConditionRowControl() {
                return _userControlInstance.Control;
            }

            public void ResetControl() {
                _userControlInstance.Control.Dispatcher.Invoke(new Action(() => {
                    _userControlInstance.ResetControl();
                }));
            }

            public string AddDescription
            {
                get { return _conditionEditing.AddDescription; }
            }

            public Type QueryObservationType
            {
                get { return typeof (TQueryObservation); }
            }
        }
    }
}
