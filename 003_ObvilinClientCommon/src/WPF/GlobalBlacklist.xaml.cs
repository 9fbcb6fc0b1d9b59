/*
 * Shows the global blacklist in a data grid and lets the user edit the age in days that decides
 * which entries are enabled. SetContract connects the control to its data model, subscribes to
 * change notifications and fills the grid. Each reload rebuilds the shared Blacklist collection,
 * copies the stored age into the text box and refreshes the status badge in the settings control.
 * Typing an age re-evaluates each row's enabled state locally, Save writes the age through the
 * mutation model, and Cancel reloads from the data model.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obvilin.Client;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ClientCommon.Core;
using System.Collections.ObjectModel;
using Obvilin.Client.Wpf;

namespace Obvilin.ClientCommon.WPF
{
    public partial class GlobalBlacklist : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the data model, the settings control that shows the status badge, and the
        /// handler for clicked IP links.
        /// </summary>
        internal interface IContract
        {
            IGlobalBlacklistEditorPanelModel EditorPanelModel { get; }
            ISettingsControl SettingsControl { get; }
            IIPLinkHandler IPLinkHandler { get; }
        }

        private int _gblAge = 0;

        private readonly UIStringsHelper _uIStrings = new UIStringsHelper("Obvilin.Client.ClientCommon.WPF.Languages.GlobalBlacklist", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Created once and then cleared and refilled on each reload, so the grid keeps binding to
        /// the same instance.
        /// </summary>
        public ObservableCollection<GlobalBlacklistItemViewModel> Blacklist;

        private IIPLinkHandler _ipLinkHandler;
        private IContract _contract;

        private IGlobalBlacklistDataModel _dataModel;
        private IGlobalBlacklistDataMutation _mutationModel;

        /// <summary>
        /// Matches any single non-digit character, so replacing matches with an empty string turns
        /// "1a2" into "12".
        /// </summary>
        private Regex _digitsOnly = new Regex("[^0-9]");
        
        public GlobalBlacklist()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the grid raises events or the buttons are used, because their handlers
        /// read the fields set here.
        /// </summary>
        internal void SetContract(IContract contract)
        {
            _contract = contract;
            _dataModel = _contract.EditorPanelModel.DataModel;
            _mutationModel = _dataModel.Mutation;
            _ipLinkHandler = _contract.IPLinkHandler;

            // Every change notification triggers a full reload. ObserveOnDispatcher moves it onto
            // the UI thread, which LoadGBLData needs because it writes to the text box and the
            // grid.
            _dataModel.ChangesObservable.ObserveOnDispatcher().Subscribe(dummy => LoadGBLData());

            LoadGBLData();
        }

        private void LoadGBLData()
        {
            if (Blacklist == null)
            {
                Blacklist = new ObservableCollection<GlobalBlacklistItemViewModel>();
            }
            Blacklist.Clear();

            var blacklist = _dataModel.AllEntries;
            var age = _dataModel.Days;

            // Newest entries come first, and entries with equal LastUpdate are ordered by higher
            // Score. Each view model gets the stored age so it can work out its own enabled state.
            var blacklistItems = blacklist.Select(x => new GlobalBlacklistItemViewModel(x, age)).OrderByDescending(gbl => gbl.LastUpdate).ThenByDescending(gbl => gbl.Score);
            foreach (var item in blacklistItems)
            {
                Blacklist.Add(item);
            }

            _gblAge = age;
            // Setting the text can raise txtBoxAge_TextChanged, which re-applies the age to the
            // rows and refreshes the status.
            txtBoxAge.Text = _gblAge.ToString();

            dataGridGBL.ItemsSource = Blacklist;

            ReloadStatusInfo();
        }

        private void ReloadStatusInfo()
        {
            // With no enabled rows the badge is hidden. Otherwise it shows the count, and the text
            // reads "1 global blacklist entry protecting from it." for 1 and "3 global blacklist
            // entries protecting from them." for 3.
            var enabled = Blacklist.Where(b => b.Enabled).Count();
            if (enabled == 0)
            {
                _contract.SettingsControl.HideStatus();
            }
            else
            {
                _contract.SettingsControl.UpdateStatus(
                    enabled.ToString(),
                    string.Format("{0} global blacklist {1} protecting from {2}.", enabled > 0 ? enabled.ToString() : "No", enabled == 1 ? "entry" : "entries", enabled == 1 ? "it" : "them"),
                    // background
                    new SolidColorBrush(Color.FromArgb(255, 225, 234, 244)),
                    // foreground
                    new SolidColorBrush(Color.FromArgb(220, 99, 133, 166)));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void linkLearnMore_MouseUp(object sender, MouseButtonEventArgs e)
        {
            InfoPresenter infoPresenter = InfoPresenter.Instance;
            infoPresenter.MainText = _uIStrings.LocalizedString("InfoSummary");
            infoPresenter.HeaderText = _uIStrings.LocalizedString("InfoHeader");
            infoPresenter.ShowInfo();
        }

        private void txtBoxAge_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Non-digit characters are stripped from the box. When the trimmed text parses as an
            // integer, each row re-evaluates its enabled state against it, and the status badge is
            // refreshed either way.
            string input = txtBoxAge.Text.Trim();
            txtBoxAge.Text = _digitsOnly.Replace(input, String.Empty);
            int value;
            if (int.TryParse(input, out value))
            {
                foreach (GlobalBlacklistItemViewModel gblItem in Blacklist)
                {
                    gblItem.UpdateEnabled(value);
                }
            }
            ReloadStatusInfo();
        }

        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The IP column becomes a link column whose cells read the row's IP for the link
            // handler. Rows that are not GlobalBlacklistItemViewModel yield null.
            if (e.PropertyName == "IP")
            {
                DataGridIPLinkColumn col = new DataGridIPLinkColumn() { IPLinkHandler = _ipLinkHandler };
                col.FieldSelector = (o) =>
                {
                    var gbl = o as GlobalBlacklistItemViewModel;
                    return gbl != null ? gbl.IP : null;
                };
                e.Column = col;
            }

            if (e.PropertyName == "Enabled")
            {
                // Returning early keeps Enabled out of the grid and skips the header assignment
                // below, which would otherwise run on a null column.
                e.Column = null;
                return;
            }

            // In manual mode the IP and IsGlobal columns become text columns whose background and
            // foreground are both the mask brush, so the text blends into its cell.
            if (_contract.EditorPanelModel.IsManualModeCurrentValue.Value)
            {
                if (e.PropertyName == "IP" || e.PropertyName == "IsGlobal")
                {
                    var textColumn = new DataGridTextColumn();
                    var style = new Style(typeof(DataGridCell));
                    style.Setters.Add(new Setter()
                    {
                        Property = Control.BackgroundProperty,
                        Value = ManualModeStyles.MaskBrush
                    });
                    style.Setters.Add(new Setter()
                    {
                        Property = Control.ForegroundProperty,
                        Value = ManualModeStyles.MaskBrush
                    });
                    textColumn.CellStyle = style;
                    e.Column = textColumn;
                }
            }
            // Headers come from the localized resources under "GridHeader" plus the property name,
            // for example "GridHeaderIP".
            e.Column.Header = _uIStrings.LocalizedString("GridHeader" + e.PropertyName);
        }

        private bool ValidateInput(out int value)
        {
            // Shows an error box and returns false when the trimmed text is not a 32-bit integer.
            bool success = Int32.TryParse(txtBoxAge.Text.Trim(), out value);
            if (!success)
            {
                MessageBox.Show("Failed to convert input to a number.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return success;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloading from the data model discards any age typed but not saved and restores each
            // row's enabled state.
            LoadGBLData();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (ValidateInput(out value))
            {
                // The age is persisted only after it parses, while the reload below runs whether
                // or not it was saved.
                _mutationModel.SetDays(value);
                WpfHelpers.ShowSavedMsgBox(null);
            }
            LoadGBLData(); // To re-sort the blacklist
        }
    }
}
