/*
 * Provides the editor for manual GeoIP overrides, where the user maps an IP range to a country
 * code and an optional description. The typed range, description and chosen country are held in
 * three observable current values, and one combined subscription turns them into the validation
 * label, the flag and the enabled state of the Add button. SetContract must run before any list
 * loading, because it supplies the data and mutation models that LoadList, add, delete and rename
 * all use. After every change the list is rebuilt from the data model, along with a set of
 * existing ranges that new input is checked against for overlap.
 */
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.Constants;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ClientCommon.WPF.RadarModels.Filters;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obvilin.ClientCommon.WPF
{
    public partial class GeoIPData : UserControl
    {
        /// <summary>
        /// Supplies the collaborators the control needs: the editor panel model holding the data
        /// model, the host settings control for status and owner window, and the link handler
        /// shared by all row view models.
        /// </summary>
        internal interface IContract
        {
            IGeoIPOverrideEditorPanelModel EditorPanelModel { get; }
            ISettingsControl SettingsControl { get; }
            IIPLinkHandler IPLinkHandler { get; }
        }

        public ObservableCollection<GeoIPOverrideItemViewModel> Entries = new ObservableCollection<GeoIPOverrideItemViewModel>();
        /// <summary>
        /// Holds the range of each listed entry, compared by IPRangeEqualityComparer rather than by
        /// reference; ReparseIP scans it for the first range that overlaps the typed one.
        /// </summary>
        private readonly HashSet<IPRange> _exactRanges = new HashSet<IPRange>(IPRangeEqualityComparer.Instance);

        private GeoIPData.IContract _contract;
        private readonly Brush _validColor;
        private readonly Brush _invalidColor;
        private bool _everythingLoaded;

        private MutableCurrentValue<string> _currentDescription = new MutableCurrentValue<string>(null);
        private MutableCurrentValue<string> _currentCountryCode = new MutableCurrentValue<string>(null);
        /// <summary>
        /// Holds the parsed input range plus the text of any overlapping existing range, or null
        /// while the input does not parse.
        /// </summary>
        private readonly MutableCurrentValue<IPRangeWithConflict> _parsedAddRange = new MutableCurrentValue<IPRangeWithConflict>(null);

        private IGeoIPOverrideDataModel _dataModel;
        private IGeoIPOverrideDataMutation _mutationModel;

        public GeoIPData()
        {
            InitializeComponent();
            _everythingLoaded = true;
            _validColor = labelResolvedIPRange.Foreground;
            _invalidColor = Brushes.Maroon;

            // Runs again whenever any of the three values changes. Add stays enabled only when the
            // range parses, overlaps nothing already listed, and a country is chosen; the
            // description may be null because the add handler replaces it with an empty string.
            CombinedLatestValues
                .CombinedValues(_parsedAddRange, _currentDescription, _currentCountryCode)
                .Observable
                .Subscribe(t =>
                {
                    var range = t.Item1;
                    var description = t.Item2;
                    var countryCode = t.Item3;

                    var goodRange = true;

                    if (range == null)
                    {
                        // Not correct IP or not complete IP
                        labelResolvedIPRange.Content = Localization.Picker_GeoIPOverrideEditor_BadIPRange;
                        labelResolvedIPRange.Foreground = _validColor;
                        goodRange = false;
                    }
                    else if (range.ConflictedRange != null)
                    {
                        // Explains why the IP is invalid
                        var conflictedRange = range.ConflictedRange;
                        var tryParseRange = range.IPRange.ToString();
                        // The message depends on the overlapping range's text. If it matches the
                        // typed range's text, the range is reported as already added; otherwise
                        // the message names the other range it overlaps.
                        var conflictText = conflictedRange == tryParseRange
                            ? Localization.Picker_GeoIPOverrideEditor_BadIPRange_AlreadyAdded
                            : Localization.Picker_GeoIPOverrideEditor_BadIPRange_Conflicts + conflictedRange;

                        labelResolvedIPRange.Content = tryParseRange + conflictText;
                        labelResolvedIPRange.Foreground = _invalidColor;
                        goodRange = false;
                    }
                    else
                    {
                        // Show valid IP
                        labelResolvedIPRange.Content = range.IPRange.ToString();
                        labelResolvedIPRange.Foreground = _validColor;
                    }

                    countryFlag.CountryCode = countryCode;

                    if (countryCode == null)
                    {
                        goodRange = false;
                    }

                    btnAdd.IsEnabled = goodRange;
                });

            ReparseIP(); // Trigger parse with empty string
        }

        /// <summary>
        /// Call this once after construction and before anything that reloads the list. It
        /// subscribes to database info and to data changes on the dispatcher, sets the static link
        /// handler for every row view model, and then loads the list the first time.
        /// </summary>
        internal void SetContract(GeoIPData.IContract contract)
        {
            _contract = contract;
            _dataModel = _contract.EditorPanelModel.DataModel;
            _mutationModel = _dataModel.Mutation;

            _dataModel.GeoIPDatabaseInfoCurrentValue.Observable.ObserveOnDispatcher().Subscribe(info =>
            {
                if (info == null)
                {
                    // null can be broadcasted when there were errors when retrieving the db info
                    this.labelDatabaseInformation.Content = Localization.Picker_GeoIPOverrideEditor_DatabaseInfo_NoInformation;
                    this.panelLatestUpdateCheck.Visibility = Visibility.Collapsed;
                    return;
                }

                // The label shows the readable type and version joined by one space. The last
                // update check appears only when it has a value, converted to local time and shown
                // to the minute.
                this.labelDatabaseInformation.Content = info.ReadableDatabaseType + @" " + info.ReadableDatabaseVersion;
                if (info.LastUpdateCheck != null)
                {
                    this.panelLatestUpdateCheck.Visibility = Visibility.Visible;
                    this.labelLatestUpdateCheck.Content = info.LastUpdateCheck.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                }
                else
                {
                    this.panelLatestUpdateCheck.Visibility = Visibility.Collapsed;
                }
            });

            // Every change reported by the data model rebuilds the list on the UI thread. Add,
            // delete and rename also call LoadList directly, so one edit can rebuild the list
            // twice.
            _dataModel.ChangesObservable.ObserveOnDispatcher().Subscribe(_ => LoadList());

            GeoIPOverrideItemViewModel.SetIPLinkHandler(_contract.IPLinkHandler);

            LoadList();
        }

        /// <summary>
        /// Rebuilds the view from the data model: entries without an ID are skipped, and the rest
        /// are wrapped in view models and sorted by first address using IPAddressComparer.
        /// </summary>
        private void LoadList()
        {
            ReparseIP();

            Entries.Clear();
            _exactRanges.Clear();

            var entries = _dataModel.AllEntries;
            // ToArray is needed because both loops below must see the same view model instances.
            // Without it, the query would run twice and build a second set of objects for Entries.
            var entriesSorted
                = entries
                .Where(m => m.ID != null)
                .Select(t => new GeoIPOverrideItemViewModel(t.ID.Value, t.IPRange, t.CountryCode, t.Description))
                .OrderBy(m => m.Range.FirstAddress, IPAddressComparer.Instance)
                .ToArray(); // Force lazy linq to evaluate sorting now

            // Add _exactRanges before adding entries to Entries to avoid conflicts with slow Collection CollectionChanged event subscribers on new entry.
            // Guard against very slow CollectionChanged event subscribers.
            foreach (var entry in entriesSorted)
            {
                _exactRanges.Add(entry.Range);
            }

            foreach (var entry in entriesSorted)
            {
                Entries.Add(entry);
            }

            // The same collection object is assigned each time, so the binding keeps pointing at
            // Entries.
            lbList.ItemsSource = Entries;

            var count = 0;
            if (count == 0)
            {
                _contract.SettingsControl.HideStatus();
            }
            else
            {
                var ipString = count.ToString();
                _contract.SettingsControl.UpdateStatus(
                    displayValue: ipString,
                    header: string.Format(
                        Localization.Picker_GeoIPOverrideEditor_StatusMessage,
                        count > 0 ? ipString : "None",
                        count == 1 ? "entry" : "entries",
                        count == 1 ? "is" : "are"
                    ),
                    backColor: new SolidColorBrush(Color.FromArgb(255, 225, 234, 244)),
                    foreColor: new SolidColorBrush(Color.FromArgb(220, 99, 133, 166))
                );
            }
        }

        /// <summary>
        /// Sends the parsed range, country and description to the mutation model. It then clears
        /// all three inputs, so the combined subscription disables Add again, and puts focus back
        /// in the IP box for the next entry.
        /// </summary>
        private void btnAddIP_Click(object sender, RoutedEventArgs e)
        {
            if (_parsedAddRange == null)
            {
                return;
            }

            if (_mutationModel == null)
            {
                return;
            }

            _mutationModel.AddEntry(_parsedAddRange.Value.IPRange, _currentCountryCode.Value, _currentDescription.Value ?? "");

            txtBoxIPInput.Clear();
            _parsedAddRange.Value = null;

            textDescription.Clear();
            _currentDescription.Value = null;

            _currentCountryCode.Value = null;
            // An empty set leaves the country selector with no selection, in step with the cleared
            // country value.
            countrySelector.SelectedCountryCodes = new HashSet<string>();

            txtBoxIPInput.Focus();
            LoadList();
        }

        private void btnRenameIP_Click(object sender, RoutedEventArgs e)
        {
            var item = lbList.SelectedItem as GeoIPOverrideItemViewModel;
            StartRename(item);
        }

        private void btnDeleteIP_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItem();
        }

        /// <summary>
        /// Deletes every selected row after a Yes/No warning. The warning lists each row as IP,
        /// country name and, when present, the description, and uses a single or plural question
        /// depending on how many rows are selected.
        /// </summary>
        private void DeleteSelectedItem()
        {
            var items = lbList.SelectedItems.OfType<GeoIPOverrideItemViewModel>().ToArray();
            if (!items.Any() || _mutationModel == null)
            {
                return;
            }

            var messageBoxResult = MessageBox.Show(
                (items.Length > 1
                    ? Localization.Picker_GeoIPOverrideEditor_Delete_MessageBox_Question
                    : Localization.Picker_GeoIPOverrideEditor_Delete_MessageBox_QuestionSingle
                ) + Environment.NewLine + string.Join(Environment.NewLine, items.Select(m =>
                    m.IP + " - " + GetCountryName(m.CountryCode) + ""
                    + (string.IsNullOrWhiteSpace(m.Description) ? string.Empty : " - " + m.Description + "")
                )),
                Localization.Picker_GeoIPOverrideEditor_Delete_MessageBox_Caption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (messageBoxResult != MessageBoxResult.Yes) return;

            // The ranges are removed locally first. The later LoadList rebuilds the set from the
            // data model in any case.
            foreach (var item in items)
            {
                _exactRanges.Remove(item.Range);
            }

            // All selected IDs go to the mutation model in one call.
            _mutationModel.DeleteEntries(items.Select(x => x.ID).ToArray());
            LoadList();
        }

        private void txtBoxIPInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReparseIP();
        }

        /// <summary>
        /// Parses the trimmed input text. On success it looks for the first listed range that
        /// overlaps the parsed one; on failure it publishes null, which the combined subscription
        /// shows as a bad range.
        /// </summary>
        private void ReparseIP()
        {
            if (_everythingLoaded == false)
            {
                return;
            }

            var trimmedIP = txtBoxIPInput.Text.Trim();
            var tryParseRange = IPRange.TryParse(trimmedIP);
            if (tryParseRange != null)
            {
                var conflictedRange = _exactRanges.FirstOrDefault(r => r.ContainsOverlap(tryParseRange));
                _parsedAddRange.Value = new IPRangeWithConflict(tryParseRange, conflictedRange == null ? null : conflictedRange.ToString());
                return;
            }

            _parsedAddRange.Value = null;
        }

        /// <summary>
        /// Delete is enabled when at least one row is selected, and Rename only when exactly one
        /// is. For example, with two rows selected, Delete is on and Rename is off.
        /// </summary>
        private void lbList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selSet = lbList.SelectedItems.OfType<GeoIPOverrideItemViewModel>().Count();
            var singleSelected = selSet > 0;
            var multipleSelected = selSet > 1;

            btnDelete.IsEnabled = singleSelected;
            btnRename.IsEnabled = singleSelected && !multipleSelected;
        }

        private void lbList_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace deletes as well as Delete, but only while the Delete button is enabled, so
            // nothing happens when no row is selected.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                if (btnDelete.IsEnabled)
                {
                    DeleteSelectedItem();
                }
            }
            else if (IsCopyKeyPress(e))
            {
                CopySelectedItems();
            }
        }

        /// <summary>
        /// Copies the selected rows to the clipboard, one line per row in the "IP, country,
        /// description" form from the view model's ToString.
        /// </summary>
        private void CopySelectedItems()
        {
            var items = lbList.SelectedItems.OfType<GeoIPOverrideItemViewModel>().ToArray();
            if (!items.Any())
            {
                return;
            }

            var stringBuilder = new StringBuilder();
            foreach (var item in items.OrderBy(e => e.IP))
            {
                stringBuilder.AppendLine(item.ToString());
            }

            Clipboard.Clear();
            Clipboard.SetText(stringBuilder.ToString());
        }

        /// <summary>
        /// The modifiers must be exactly Control, so Ctrl+Shift+C does not count. Ctrl+C and
        /// Ctrl+Insert both count as copy.
        /// </summary>
        private bool IsCopyKeyPress(KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.C)
                {
                    return true;
                }

                if (e.Key == Key.Insert)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up from the clicked element toward the list box and starts a rename only if a
        /// ListBoxItem is found on the way. A double-click on empty list space or the scrollbar
        /// reaches lbList or null and does nothing.
        /// </summary>
        private void lbList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = (DependencyObject)e.OriginalSource;

            while (originalSource != null && originalSource != this.lbList)
            {
                if (originalSource is ListBoxItem)
                {
                    var item = lbList.SelectedItem as GeoIPOverrideItemViewModel;
                    StartRename(item);
                    return;
                }

                // Text elements such as runs have no visual parent, so their logical Parent is
                // followed instead of VisualTreeHelper.
                var textElement = originalSource as System.Windows.Documents.TextElement;
                if (textElement != null)
                {
                    originalSource = textElement.Parent;
                }
                else
                {
                    originalSource = System.Windows.Media.VisualTreeHelper.GetParent(originalSource);
                }
            }
        }

        private string GetCountryName(string countryCode)
        {
            return SharedCountryInfo.GetCountryNameOrFallbackString(countryCode);
        }

        /// <summary>
        /// Opens a modal dialog owned by the settings window, titled with the IP and country name
        /// and prefilled with the current description. Its validator accepts any text, and
        /// confirming renames the entry through the mutation model and reloads the list.
        /// </summary>
        private void StartRename(GeoIPOverrideItemViewModel model)
        {
            if (model == null) return;

            var window = new EditDescriptionWindow();
            window.SetParameters(
                model.IP + " - " + GetCountryName(model.CountryCode) + "",
                model.Description,
                s => true,
                s =>
                {
                    _mutationModel.RenameEntry(model.ID, s);
                    LoadList();
                });

            window.Owner = _contract.SettingsControl.Window;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        /// <summary>
        /// Seeds the selector with the currently chosen country, or with nothing, before the popup
        /// shows, so it reflects the current value and not a selection the user left unconfirmed.
        /// </summary>
        private void PopupButton_OnPopupOpening(object sender, ActiproSoftware.Windows.CancelRoutedEventArgs e)
        {
            countrySelector.SelectedCountryCodes = _currentCountryCode.Value != null
                ? new HashSet<string> { _currentCountryCode.Value }
                : new HashSet<string>();

            countrySelector.ReselectCountryCode();
        }

        private void ButtonConfirmChooseCountry_OnClick(object sender, RoutedEventArgs e)
        {
            SelectCountryAndDismissPopup();
        }

        /// <summary>
        /// Closes the popup and keeps a country only when exactly one code is selected. Zero or
        /// several selected give null, and that disables Add.
        /// </summary>
        private void SelectCountryAndDismissPopup()
        {
            popupButtonChooseCountry.IsPopupOpen = false;
            var countryCodes = countrySelector.SelectedCountryCodes;

            _currentCountryCode.Value = countryCodes.Count == 1 ? countryCodes.First() : null;
        }

        private void CountrySelector_OnCountryDoubleClickSingleSelectMode()
        {
            SelectCountryAndDismissPopup();
        }

        /// <summary>
        /// Only trailing whitespace is removed. Text that is empty or all whitespace becomes null,
        /// so no description is stored.
        /// </summary>
        private void TextDescription_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var t = textDescription.Text.TrimEnd();

            if (string.IsNullOrWhiteSpace(t))
            {
                _currentDescription.Value = null;
                return;
            }

            _currentDescription.Value = t;
        }

        /// <summary>
        /// Immutable pair of a parsed range and the text of the first existing range it overlaps;
        /// that text is null when there is no overlap.
        /// </summary>
        public class IPRangeWithConflict
        {
            private readonly IPRange _ipRange;
            private readonly string _conflictedRange;

            public IPRangeWithConflict(IPRange ipRange, string conflictedRange)
            {
                _ipRange = ipRange;
                _conflictedRange = conflictedRange;
            }

            public IPRange IPRange
            {
                get { return _ipRange; }
            }

            public string ConflictedRange
            {
                get { return _conflictedRange; }
            }
        }
    }

    /// <summary>
    /// Read-only row model for one override entry, backed by its ID, range, country code and
    /// description. A null range is rejected with an exception.
    /// </summary>
    public class GeoIPOverrideItemViewModel
    {
        private readonly Guid _id;
        private readonly IPRange _range;
        private readonly string _countryCode;
        private readonly string _description;
        /// <summary>
        /// One handler is shared by all rows. It is set in SetContract and read each time IPControl
        /// is fetched.
        /// </summary>
        private static IIPLinkHandler _ipLinkHandler;

        public GeoIPOverrideItemViewModel(Guid id, IPRange range, string countryCode, string description)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            this._id = id;
            this._range = range;
            this._countryCode = countryCode;
            this._description = description;
        }

        public string CountryCode
        {
            get { return _countryCode; }
        }

        public string Description
        {
            // A null description comes back as an empty string for binding and the delete prompt.
            get { return _description ?? string.Empty; }
        }

        public Guid ID
        {
            get { return _id; }
        }

        public IPRange Range
        {
            get { return _range; }
        }

        public IPLinkControl IPControl
        {
            // Each read builds a new link control from the current shared handler.
            get { return new IPLinkControl { IPRange = _range, IPLinkHandler = _ipLinkHandler }; }
        }

        internal static void SetIPLinkHandler(IIPLinkHandler linkHandler)
        {
            _ipLinkHandler = linkHandler;
        }

        public string IP
        {
            get { return _range.ToString(); }
        }

        /// <summary>
        /// Uses the raw description field, so when it is null the string ends with ", " followed by
        /// nothing.
        /// </summary>
        public override string ToString()
        {
            var countryName = SharedCountryInfo.GetCountryNameOrFallbackString(_countryCode);
            return IP + ", " + countryName + ", " + _description;
        }

        /// <summary>
        /// Parses the IP text and builds a row only when parsing does not report Failed.
        /// </summary>
        public static GeoIPOverrideItemViewModel TryParse(Guid id, string ip, string countryCode, string description)
        {
            IPRange range;
            var attempt = IPRange.TryParse(ip, out range);

            // A failed parse yields null instead of an item.
            if (attempt == IPRangeParseAttempt.Failed) return null;

            return new GeoIPOverrideItemViewModel(id, range, countryCode, description);
        }
    }
}
