/*
 * Shows the live block entries from a data model as a sorted list, with a details pane for the
 * selected entry and buttons to pardon or whitelist it. SetContract must run first: it takes the
 * data model and mutation model from the host contract, subscribes to the model's change stream
 * and fills the list. Each change rebuilds every view model through UpdateBanInstructions, which
 * then calls SetLayout. SetLayout builds the details grid for the selected entry and enables the
 * buttons. The selection survives rebuilds because its IPAddresses string is remembered and
 * matched again.
 */
using Obvilin.ClientCommon.Core;
using Obvilin.Client.Wpf;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using SystemColors = System.Windows.SystemColors;

namespace Obvilin.ClientCommon.WPF
{
    public partial class LiveRules
    {
        /// <summary>
        /// Supplies the localized text for the unban confirmation dialog.
        /// </summary>
        private Obvilin.Client.Wpf.UIStringsHelper _uiStrings = new Obvilin.Client.Wpf.UIStringsHelper(@"Client WPF LiveRules", System.Reflection.Assembly.GetExecutingAssembly());

        private static readonly System.Windows.Media.Brush _backgroundBrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 244, 227, 227));
        private static readonly System.Windows.Media.Brush _foregroundBrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, 166, 99, 99));

        public ObservableCollection<LiveRuleViewModel> LiveRulesList;
        IContract _contract;

        Obvilin.ClientCommon.Core.ILiveRulesDataModel _dataModel;
        Obvilin.ClientCommon.Core.ILiveRulesDataMutation _mutationModel;

        /// <summary>
        /// Holds the latest snapshot of AllEntries, replaced on every rebuild.
        /// </summary>
        Obvilin.ClientCommon.WPF.RadarModels.RBanInstruction[] _currentInstructions;

        /// <summary>
        /// While true, SetLayout returns at once; this keeps clearing the list from wiping the
        /// remembered selection.
        /// </summary>
        bool _avoidSetLayout;
        /// <summary>
        /// The IPAddresses text of the last selected entry. A rebuild uses it to select the
        /// matching new view model again, and it is set to null when nothing is selected.
        /// </summary>
        string _selectedIPAddressesEntry;

        /// <summary>
        /// When false, entries that are globally blacklisted and not reportable are left out of the
        /// list.
        /// </summary>
        bool _showGlobalBlacklist;

        public LiveRules()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before any handler that touches the data model, because _dataModel and
        /// _contract stay null until then.
        /// </summary>
        internal void SetContract(IContract contract)
        {
            _contract = contract;
            _dataModel = _contract.EditorPanelModel.DataModel;
            _mutationModel = _dataModel.Mutation;

            // This is a static call on the view model class, made before this control builds any
            // view model.
            LiveRuleViewModel.SetIPLinkHandler(_contract.IPLinkHandler);

            // Every change notification is moved onto the dispatcher thread before the list is
            // rebuilt, because the rebuild touches WPF controls.
            _dataModel.ChangesObservable
                .ObserveOnDispatcher()
                .Subscribe(_ => { UpdateBanInstructions(); });

            // Fills the list once at start, without waiting for the first change.
            UpdateBanInstructions();
        }

        private void UpdateBanInstructions()
        {
            _currentInstructions = _dataModel.AllEntries;

            // The collection is created once and then cleared and refilled, so the list box stays
            // bound to the same instance.
            if (LiveRulesList == null)
            {
                LiveRulesList = new ObservableCollection<LiveRuleViewModel>();
            }

            RBanInstruction[] rBanInstructionsAfterFilters = _currentInstructions;

            // Clearing a bound collection fires SelectionChanged with nothing selected. Without
            // the guard, SetLayout would reset _selectedIPAddressesEntry to null and the selection
            // could not be restored.
            _avoidSetLayout = true;
            LiveRulesList.Clear();
            _avoidSetLayout = false;

            LiveRuleViewModel which = null;

            var blacklistedLoadedInstructionCount = 0;

            // Sorted by IP range with IPRangeComparer, so the list order does not depend on the
            // model's order.
            foreach (var ri in rBanInstructionsAfterFilters
                .OrderBy(bi => bi.FilteredIPRange, IPRangeComparer.Instance))
            {
                var viewModel = new LiveRuleViewModel(ri);

                // Counted before the visibility check, so the checkbox label shows how many
                // entries the option would reveal even while they are hidden.
                if (viewModel.GlobalBlacklisted && !viewModel.Reportable)
                {
                    blacklistedLoadedInstructionCount++;
                }

                if (viewModel.GlobalBlacklisted && !viewModel.Reportable && !_showGlobalBlacklist)
                {
                    continue;
                }

                // Matches by string value; if several entries match, the last one in sorted order
                // is selected.
                if (viewModel.IPAddresses == _selectedIPAddressesEntry)
                {
                    which = viewModel;
                }

                LiveRulesList.Add(viewModel);
            }

            // With 1 the label reads "Also show global blacklist (1 address)"; with 3 it reads "(3
            // addresses)".
            checkShowGlobalBlacklist.Content = "Also show global blacklist (" +
                                               blacklistedLoadedInstructionCount +
                                               " address" +
                                               (blacklistedLoadedInstructionCount == 1 ? string.Empty : "es") +
                                               ")";

            lbRules.ItemsSource = LiveRulesList;
            // If which is null, nothing is selected and the details pane shows the prompt text.
            lbRules.SelectedItem = which;

            SetLayout();

            // Counts every loaded entry, including the blacklist entries hidden from the list.
            var numTotal = rBanInstructionsAfterFilters.Length;

            if (numTotal == 0)
            {
                _contract.SettingsControl.HideStatus();
            }
            else
            {
                // With 2 entries the status text reads "2 loaded ranges; double-click entry to see
                // details".
                _contract.SettingsControl.UpdateStatus(numTotal.ToString(),
                    string.Format("{0} loaded range{1}; double-click entry to see details",
                        numTotal > 0 ? numTotal.ToString() : "none", numTotal == 1 ? @"" : @"s",
                        numTotal == 1 ? @"it" : @"them"),
                    _backgroundBrush,
                    _foregroundBrush);
            }
        }

        void SetLayout()
        {
            if (_avoidSetLayout)
            {
                return;
            }

            var selected = lbRules.SelectedItem as LiveRuleViewModel;
            var anyIsSelected = selected != null;

            // Removal is offered only for a single address that the view model marks as
            // pardonable; whitelisting is offered for any selected entry.
            var canRemove = false;
            if (anyIsSelected && selected.IPRange.CoversSingleAddress && selected.CanBePardoned)
            {
                canRemove = true;
            }

            var canQueue = anyIsSelected;

            btnRemoveRule.IsEnabled = canRemove;
            btnMakeWhitelistException.IsEnabled = canQueue;

            // A new two-column grid of equal width is built on every call. The lambdas below
            // append rows to it and share the row counter.
            var grid = new System.Windows.Controls.Grid();

            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
            {
                Width = new System.Windows.GridLength(1.0, GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
            {
                Width = new System.Windows.GridLength(1.0, GridUnitType.Star)
            });

            int row = 0;

            // Adds a transparent row 8 units high as a gap between block conditions.
            System.Action addSeparatorRow = () =>
            {
                var sep = new Separator()
                {
                    Background = Brushes.Transparent
                };

                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                {
                    Height = new System.Windows.GridLength(8)
                });

                System.Windows.Controls.Grid.SetColumn(sep, 0);
                System.Windows.Controls.Grid.SetRow(sep, row);
                grid.Children.Add(sep);

                row++;
            };

            // Puts a bold label in column 0 and the value in column 1 on a new auto-height row.
            // When dim is true, both are drawn at 0.68 opacity.
            System.Action<string,UIElement,bool> addRowControl = (name, control, dim) =>
            {
                var textBlock = new System.Windows.Controls.TextBlock()
                {
                    Text = name,
                    FontWeight = FontWeights.Bold,
                    TextWrapping = TextWrapping.Wrap,
                    Padding = new Thickness(0, 0, 0, 4)
                };
                var valueControl = control;

                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(1.0, GridUnitType.Auto) });

                System.Windows.Controls.Grid.SetColumn(textBlock, 0);
                System.Windows.Controls.Grid.SetRow(textBlock, row);
                System.Windows.Controls.Grid.SetColumn(valueControl, 1);
                System.Windows.Controls.Grid.SetRow(valueControl, row);

                grid.Children.Add(textBlock);
                grid.Children.Add(valueControl);

                if (dim)
                {
                    textBlock.Opacity = 0.68;
                    valueControl.Opacity = 0.68;
                }

                row++;
            };

            System.Action<string,string,bool> addRow = (name, value, dim) =>
            {
                addRowControl(name, new TextBlock() { Text = value, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(0, 0, 0, 4) }, dim);
            };

            if (selected != null)
            {
                // Stays false for the first block condition, so its rows are drawn at full
                // opacity. It becomes true before the second one, and every later row is then
                // dimmed.
                var showDetailsSeparator = false;

                _selectedIPAddressesEntry = selected.IPAddresses;

                addRowControl("IP address" + (selected.IPRange.CoversSingleAddress ? string.Empty : @"es") + ":", selected.IPControl, showDetailsSeparator);

                if (selected.FromBlacklist)
                {
                    addRow(@"Status:",
                        selected.GlobalBlacklisted ? @"Blacklisted" : @"Unknown address",
                        showDetailsSeparator);
                }
                else
                {
                    addRow(@"Block until:", selected.Until.ToString(@"dd MMM HH:mm:ss"), showDetailsSeparator);
                }

                var blockDetailsSeparator = false;

                // Conditions are sorted by lock-out time, longest first. A formatted condition
                // with no lock-out time counts as 36500 days and so comes first. An unformattable
                // one counts as 5 ticks and comes last.
                foreach (var condition in
                    selected.RBanInstruction.BlockConditions
                        .Select(rc => new {rc, content = FormatCondition(rc)})
                        .OrderByDescending(x => x.content != null
                            ? x.content.LockOutTimeIfPresent ?? TimeSpan.FromDays(36500)
                            : TimeSpan.FromTicks(5)))
                {
                    // For conditions A, B and C: A is shown plain. Before B, the block below adds
                    // one gap and a "Block details:" heading. Before C, this branch adds one gap.
                    if (blockDetailsSeparator)
                    {
                        if (showDetailsSeparator)
                        {
                            addSeparatorRow();
                        }
                    }

                    if (blockDetailsSeparator && !showDetailsSeparator)
                    {
                        showDetailsSeparator = true;

                        addSeparatorRow();
                        addRow("Block details:", string.Empty, showDetailsSeparator);
                    }

                    RBlockCondition rc = condition.rc;
                    FormattedCondition content = condition.content;

                    if (content != null)
                    {
                        var displayInfo = content.FriendlyType;

                        IEnumerable<KeyValuePair<string,string>> displayPairs = content.OrderedPairs;

                        // Country detector conditions get location rows instead of the generic
                        // "Detector:" row.
                        if (rc.ProviderName == SampleDetectors.CountryDetectorName)
                        {
                            addRow("Previous location:", "New country", showDetailsSeparator);

                            // Takes the newest observation of the country meta type. If there is
                            // none, the current location row is left out.
                            RObservation observationWithCountry = rc.Observations
                                .OrderByDescending(ro => ro.Timestamp)
                                .FirstOrDefault(o =>
                                    o.ObservationType == DetectorObservationConstants.CountryMetaObservationType);

                            if (observationWithCountry != null)
                            {
                                var countryCode = observationWithCountry.ExtraInfo.StringValue(@"c");

                                addRowControl("Current location:",
                                    new CountryNameFlag() { CountryCode = countryCode },
                                    showDetailsSeparator);
                            }
                        }
                        else
                        {
                            addRow("Detector:", displayInfo + " detected", showDetailsSeparator);
                        }

                        foreach (var pair in displayPairs)
                        {
                            addRow(pair.Key + ":", pair.Value, showDetailsSeparator);
                        }
                    }

                    // Entries from the blacklist show nothing for unformattable conditions; other
                    // entries get a placeholder row.
                    if (content == null && !selected.FromBlacklist)
                    {
                        addRow(string.Empty, "Undisplayable: internal block condition", showDetailsSeparator);
                    }

                    blockDetailsSeparator = true;
                }

                scrollDetails.Content = grid;
            }
            else
            {
                // Clearing the remembered entry means the next rebuild selects nothing.
                _selectedIPAddressesEntry = null;

                var textBlock = new System.Windows.Controls.TextBlock()
                {
                    Text = "To see details, select from the list on the left.",
                    Foreground = SystemColors.GrayTextBrush,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                };

                scrollDetails.Content = textBlock;
            }
        }

        /// <summary>
        /// Always asks for detailed information, and returns null when the condition cannot be
        /// formatted; the callers above handle that null.
        /// </summary>
        FormattedCondition FormatCondition(RBlockCondition blockCondition)
        {
            bool provideDetailedInformation = true;

            return
                ConditionFormattingKnowingDetectors.BestEffortFormatCondition(blockCondition,
                    provideDetailedInformation);
        }

        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLayout();
        }

        private void lbRules_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Queues a pardon on the mutation model only after the user confirms with OK. The list is
        /// not rebuilt here; it changes only when the data model's change stream fires.
        /// </summary>
        private void btnRemoveRule_Click(object sender, RoutedEventArgs e)
        {
            var selected = lbRules.SelectedItem as LiveRuleViewModel;

            if (selected == null)
            {
                return;
            }

            if (_mutationModel == null)
            {
                return;
            }

            var result = MessageBox.Show(_uiStrings.LocalizedString(@"Unban Query"),
                _uiStrings.LocalizedString(@"Unban Caption"),
                MessageBoxButton.OKCancel,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.OK)
            {
                _mutationModel.AddPardon(selected.RBanInstruction);
            }
        }

        private void btnMakeWhitelistException_Click(object sender, RoutedEventArgs e)
        {
            var selected = lbRules.SelectedItem as LiveRuleViewModel;

            if (selected == null)
            {
                return;
            }

            if (_mutationModel == null)
            {
                return;
            }

            // The whitelist reason includes the local time when the button was clicked.
            _mutationModel.AddToWhitelist(selected.RBanInstruction, @"Whitelisted by user commands: " + DateTime.Now.ToString(@"dd MMM HH:mm:ss"));
        }

        private void CheckShowGlobalBlacklist_OnChecked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as false; after the flag changes, the list is rebuilt.
            _showGlobalBlacklist = checkShowGlobalBlacklist.IsChecked.GetValueOrDefault();
            UpdateBanInstructions();
            SetLayout();
        }

        private void CheckShowGlobalBlacklist_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Does the same as the checked handler, so both check states go through one path.
            _showGlobalBlacklist = checkShowGlobalBlacklist.IsChecked.GetValueOrDefault();
            UpdateBanInstructions();
            SetLayout();
        }

        /// <summary>
        /// Supplies what the host provides to this control: the editor panel model that holds the
        /// data model, the settings control that shows status, and the handler for IP links.
        /// </summary>
        internal interface IContract
        {
            ILiveRulesEditorPanelModel EditorPanelModel { get; }
            ISettingsControl SettingsControl { get; }
            IIPLinkHandler IPLinkHandler { get; }
        }
    }
}
