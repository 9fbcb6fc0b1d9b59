/*
 * Builds an access report of logon observations over a chosen date range and shows it as a
 * two-level tree, grouped either by IP address then account or by account then IP address, with
 * counts on each node. ShowRightTV starts a background load: LoadTVBase reads the date pickers
 * through the dispatcher and calls GetObservationLoadTV once per detector store through
 * reflection. A continuation on the UI thread then sorts the groups according to the combo boxes,
 * builds the tree and notes addresses already on the global blacklist. Selecting a node parses its
 * header and Tag into an address/account pair, and LoadDetails fills a DataTable that the grid
 * shows and ExportCSVFile writes as semicolon-delimited CSV. The success/failure checkboxes set a
 * three-state filter that both kinds of load use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Microsoft.Win32;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.Core;
using static Obvilin.ClientCommon.Core.AllKnownDetectors;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;
using System.Net;
using CsvHelper.Configuration;
using DateTime = System.DateTime;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for ucAccessReport.xaml
    /// </summary>
    /// 
    public partial class ucAccessReport : SettingsControlWithUniverse
    {
        /// <summary>
        /// Shared empty result returned for meta-detectors, so GetObservationLoadTV skips them
        /// without querying their store.
        /// </summary>
        private static readonly Repository.DetectorLogAccountIPAddress[] _emptyLogAccountIPAddress = new Repository.DetectorLogAccountIPAddress[0];
        /// <summary>
        /// Shared empty result that GetObservationLoadDetails returns for meta-detectors.
        /// </summary>
        private static readonly ImmutableList<SelectedDetailsModel> _emptyObservationLoadDetails = ImmutableList<SelectedDetailsModel>.Empty;

        private Universe _universe;

        #region Male variables
        /// <summary>
        /// Success filter set by checkFailSucc_Checked: false keeps only failed logons, true only
        /// successful ones, and null keeps both. Both loads pass it on as successFilter.
        /// </summary>
        private bool? _TrackLoginOK = null;

        // Private

        private DataTable UserDtDevices;
        /// <summary>
        /// Address part of the current tree selection, used by LoadDetails and in the export file
        /// name. ShowRightTV clears it.
        /// </summary>
        private string _ipAddress = null;
        /// <summary>
        /// Account part of the current tree selection. It may hold "(Blank)", which LoadDetails
        /// turns back into a null filter and the export name turns into "Unknown".
        /// </summary>
        private string _account = null;
        /// <summary>
        /// Gates the selection handlers. ShowRightTV sets it to false before clearing the tree, so
        /// selection events raised by the clear do not call LoadDetails. It is set back to true as
        /// soon as the background load has started, not when the load finishes.
        /// </summary>
        private bool _EventsOK = false;
        /// <summary>
        /// Lets checkFailSucc_Checked ignore Checked events raised while InitializeComponent is
        /// still running, when the checkbox fields may not yet be assigned.
        /// </summary>
        private bool _hasInited = false;
        private DetectorMetadata _metaCountryDetectorMetadata;
        #endregion

        #region Sys
        /// <summary>
        /// WPF can raise Loaded more than once. This flag makes the setup in UserControl_Loaded run
        /// only the first time.
        /// </summary>
        private bool hasLoaded = false;
        #endregion

        #region Initialization
        /// <summary>
        /// After the XAML is built, the handler is called once so _TrackLoginOK matches the initial
        /// checkbox states. _EventsOK is still false here, so no load is started.
        /// </summary>
        public ucAccessReport()
        {
            InitializeComponent();
            _hasInited = true;
            checkFailSucc_Checked(null, null);
        }

        /// <summary>
        /// Stores the universe whose repository factory each tree load uses for the blacklist
        /// lookup. It also gives the detail grid a link handler for address cells.
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
            IPAddresses.IPLinkHandler = new UniverseIPLinkHandler(_universe);
        }

        /// <summary>
        /// Grouping key for addresses that IPInterning.TryParse cannot parse. Tree headers show it
        /// as "Unknown".
        /// </summary>
        IPAddress _fallbackAddress = IPInterning.TryParse("0.0.0.0");
        /// <summary>
        /// Sets the default range to the last seven days through today and loads the first tree.
        /// hasLoaded is set before the work starts, so a setup error is reported once through
        /// HandleLoadingError and not retried on the next Loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (hasLoaded) return;
            try
            {
                hasLoaded = true;
                DateTo.SelectedDate = DateTime.Today;
                DateFrom.SelectedDate = DateTime.Today.AddDays(-7);

                DefineColumns();
                UpdateCombosFromView();
                ShowRightTV();
            }
            catch (Exception ex)
            {
                SettingsWindow.HandleLoadingError(GetType().Name, ex);
            }
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Resets the title and appends the loaded count when it is zero or more. For example, 1
        /// gives "Access Report (1 observation loaded)" and 12 gives "Access Report (12
        /// observations loaded)".
        /// </summary>
        private void UpdateMainLabel(int count)
        {
            MainLabel.Content = "Access Report";
            if (count >= 0)
                MainLabel.Content = MainLabel.Content + " (" + count + (count == 1 ? " observation" : " observations") + " loaded)";
        }

        /// <summary>
        /// Repopulates the count, sort and detail combos for the view named by ComboView's item
        /// text and selects their first entries. The SelectionChanged events this raises are
        /// ignored, because either isBusy is set by the calling handler or _EventsOK is still false
        /// during the first load.
        /// </summary>
        private void UpdateCombosFromView()
        {
            var SelView = (ComboBoxItem)ComboView.SelectedItem;
            ComboMasterCount.Items.Clear();
            ComboMasterSort.Items.Clear();
            ComboDetail.Items.Clear();

            // The view is decided by matching the selected item's text; any text other than "IP
            // Address" is treated as the account view.
            if (SelView.Content.ToString() == "IP Address")
            {
                ComboAdd(ComboMasterCount, "Number of Accounts");
                ComboAdd(ComboMasterCount, "Total Logons");
                ComboAdd(ComboMasterSort, "Number of Accounts");
                ComboAdd(ComboMasterSort, "IP Address");
                ComboAdd(ComboDetail, "Accounts");
                ComboAdd(ComboDetail, "Securable");
                LblDetailSortOrder.Content = "by Account";
            }
            else
            {
                ComboAdd(ComboMasterCount, "Number of Logons");
                ComboAdd(ComboMasterCount, "Total Logons");
                ComboAdd(ComboMasterSort, "Number of Logons");
                ComboAdd(ComboMasterSort, "Securable");
                ComboAdd(ComboDetail, "IP Address");
                ComboAdd(ComboDetail, "IP Address");
                LblDetailSortOrder.Content = "by IP Address";
            }
            ComboMasterCount.SelectedIndex = 0;
            ComboMasterSort.SelectedIndex = 0;
            ComboDetail.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds only the sort combo, so that its first option is the measure chosen in the
        /// count combo, followed by the name-based sort. Nothing is done until the first load has
        /// begun.
        /// </summary>
        private void UpdateCombosFromMasterCount()
        {
            if (_EventsOK == true)
            {
                ComboMasterSort.Items.Clear();
                var SelView = (ComboBoxItem)ComboView.SelectedItem;
                var SelCnt = (ComboBoxItem)ComboMasterCount.SelectedItem;
                if (SelView.Content.ToString() == "IP Address")
                {
                    if (SelCnt.Content.ToString() == "Number of Accounts") ComboAdd(ComboMasterSort, "Number of Accounts");
                    if (SelCnt.Content.ToString() == "Total Logons") ComboAdd(ComboMasterSort, "Total Logons");
                    ComboAdd(ComboMasterSort, "IP Address");
                }
                if (SelView.Content.ToString() == "Account Name")
                {
                    if (SelCnt.Content.ToString() == "Number of Logons") ComboAdd(ComboMasterSort, "Number of Logons");
                    if (SelCnt.Content.ToString() == "Total Logons") ComboAdd(ComboMasterSort, "Total Logons");
                    ComboAdd(ComboMasterSort, "Securable");
                }
                ComboMasterSort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Wraps the text in a ComboBoxItem because every handler reads choices back through
        /// ComboBoxItem.Content.
        /// </summary>
        private void ComboAdd(ComboBox Cb, string Item)
        {
            var cbi = new ComboBoxItem();
            cbi.Content = Item;
            Cb.Items.Add(cbi);
        }

        /// <summary>
        /// Does nothing while either date picker is empty. Otherwise it resets the selection, the
        /// detail grid and the export button, then starts the load for the selected view. The load
        /// runs asynchronously, so this method returns before the tree is filled.
        /// </summary>
        private void ShowRightTV()
        {
            if (DateFrom.SelectedDate == null || DateTo.SelectedDate == null)
                return;

            _EventsOK = false;
            TV.Items.Clear();
            ButtonExport.IsEnabled = false;
            _account = null;
            _ipAddress = null;
            // Gives the grid an empty table, so details from the previous selection are not shown
            // against the new tree.
            UserDtDevices = new DataTable();
            IPAddresses.dataTable = UserDtDevices;
            var SelView = (ComboBoxItem)(ComboView.SelectedItem);
            if (SelView.Content.ToString() == "IP Address") LoadTVIP(); else LoadTVAccount();

            _EventsOK = true;
        }

        /// <summary>
        /// Groups the observations by address and then by account on a worker thread. The
        /// continuation runs on the captured UI scheduler because it touches controls.
        /// </summary>
        private void LoadTVIP()
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            labelNoneFound.Visibility = Visibility.Hidden;
            activityIndicator.Visibility = Visibility.Visible;
            Task.Factory.StartNew(() =>
            {
                var addresses = LoadTVBase();
                var gr = addresses.GroupBy(p => IPInterning.TryParse(p.FromIPAddress) ?? _fallbackAddress);
                var all = gr.ToDictionary(p => p.Key, p1 => p1.GroupBy(p2 => 
                    string.IsNullOrEmpty(p2.Account) ? "(Blank)" : p2.Account).ToDictionary(p3 => p3.Key, p3 => p3.Count()));

                return Tuple.Create(all, addresses.Count());
            })
            .ContinueWith(result =>
            {
                // On failure only the spinner is hidden and the base exception is reported. The
                // tree stays cleared.
                if (result.IsFaulted)
                {
                    activityIndicator.Visibility = Visibility.Hidden;
                    SettingsWindow.HandleLoadingError(GetType().Name, result.Exception.GetBaseException());
                    return;
                }

                var all = result.Result.Item1;
                UpdateMainLabel(result.Result.Item2);

                IOrderedEnumerable<KeyValuePair<IPAddress, Dictionary<string, int>>> sorted2;
                bool first = true;
                var SelCnt = (ComboBoxItem)(ComboMasterCount.SelectedItem);
                if (SelCnt.Content.ToString() == "Total Logons")
                {
                    sorted2 = all.OrderByDescending(p => p.Value.Select(p1 => p1.Value).Sum()).ThenBy(p2 => p2.Key, Obvilin.ProviderInterface.IPAddressComparer.Instance);
                    first = false;
                }
                else
                {
                    sorted2 = all.OrderByDescending(p => p.Value.Count()).ThenBy(p => p.Key, Obvilin.ProviderInterface.IPAddressComparer.Instance);
                    first = true;
                }
                var SelSrt = (ComboBoxItem)(ComboMasterSort.SelectedItem);
                // An "IP Address" sort replaces the count order with a plain address order, but
                // first still decides which number appears in each header.
                if (SelSrt.Content.ToString() == "IP Address") sorted2 = all.OrderBy(p => p.Key, Obvilin.ProviderInterface.IPAddressComparer.Instance);

                bool desc = false;
                var SelDtl = (ComboBoxItem)(ComboDetail.SelectedItem);
                // The "Accounts" detail choice lists the accounts under each address by logon
                // count, highest first, then by name. Otherwise they are listed by name, then by
                // count.
                if (SelDtl.Content.ToString() == "Accounts") desc = true;

                TV.Items.Clear();
                // The blacklist is read again on the UI thread for each load.
                var cnt = new GlobalBlacklistRepository(_universe.RepositoryFactory);
                var globalBlacklistAddresses = cnt.GetGlobalBlacklistAddresses();

                foreach (var ips in sorted2)
                {
                    var htvi = new TreeViewItem();
                    // A first Tag character of "I" tells TV_SelectedItemChanged that this header
                    // holds an address. A Tag of length 1 carries no account.
                    htvi.Tag = "I";
                    htvi.Header = ips.Key.ToString() == "0.0.0.0" ? "Unknown" : ips.Key.ToString();
                    if (first)
                        htvi.Header = htvi.Header + " (" + ips.Value.Count() + ")";
                    else
                        htvi.Header = htvi.Header + " (" + ips.Value.Select(p => p.Value).Sum() + ")";

                    // Matches on the address's string form; SingleOrDefault expects at most one
                    // blacklist entry per address.
                    var globalBlacklistMatch = globalBlacklistAddresses.SingleOrDefault(p => p.IPAddress == ips.Key.ToString());
                    if (globalBlacklistMatch != null)
                    {
                        htvi.Header = htvi.Header + " (" + globalBlacklistMatch.ComputerCount + " computers already blocked)";
                    }

                    IOrderedEnumerable<KeyValuePair<string, int>> norm;
                    if (desc)
                        norm = ips.Value.OrderByDescending(p => p.Value).ThenBy(p => p.Key);
                    else
                        norm = ips.Value.OrderBy(p => p.Key).ThenByDescending(p => p.Value);

                    foreach (var norms in norm)
                    {
                        TreeViewItem td = new TreeViewItem();
                        td.Header = norms.Key + " (" + norms.Value + ")";
                        td.Tag = "AC" + ips.Key.ToString();
                        htvi.Items.Add(td);
                    }
                    TV.Items.Add(htvi);
                }
                labelNoneFound.Visibility = TV.Items.Count > 0 ? Visibility.Hidden : Visibility.Visible;
                activityIndicator.Visibility = Visibility.Hidden;
            }, scheduler);
        }

        /// <summary>
        /// Runs on the worker thread, so the pickers are read through Dispatcher.Invoke. Adding a
        /// day to the end date makes the range cover the whole of the To day. The generic method is
        /// looked up by name and handed with its trailing arguments to CallForEveryStore. The
        /// combining lambda flattens the per-store results with ToArray, so the queries are
        /// enumerated before the using block disposes compositeDisposable.
        /// </summary>
        private Repository.DetectorLogAccountIPAddress[] LoadTVBase()
        {
            var dateFrom = default(DateTime);
            var dateTo = default(DateTime);
            Dispatcher.Invoke(new Action(() =>
            {
                dateFrom = DateFrom.SelectedDate.Value.Date;
                dateTo = DateTo.SelectedDate.Value.Date.AddDays(1);
            }));

            var method = GetType().GetMethod(nameof(GetObservationLoadTV), BindingFlags.NonPublic | BindingFlags.Instance);
            // The filter is copied into a local so one value is passed along with the other
            // arguments.
            var blockLogin = _TrackLoginOK;

            using (var compositeDisposable = new System.Reactive.Disposables.CompositeDisposable())
            {
                return AllKnownDetectors.CallForEveryStore(
                    method, this,
                    (IEnumerable<Repository.DetectorLogAccountIPAddress>[] addresses) => addresses.SelectMany(zz => zz).ToArray(),
                    dateFrom, dateTo, blockLogin, compositeDisposable);
            }
        }

        /// <summary>
        /// Called only through reflection, which is why it is marked UsedImplicitly. The arguments
        /// passed after metadata and store in LoadTVBase must match the order of its remaining
        /// parameters. A null successFilter leaves the query unfiltered. Each observation becomes
        /// an account, address and success triple.
        /// </summary>
        [UsedImplicitly]
        private IEnumerable<Repository.DetectorLogAccountIPAddress> GetObservationLoadTV<TQueryObservation>(DetectorMetadata metadata, ObservationStore store, DateTime dateFrom, DateTime dateTo, bool? successFilter, System.Reactive.Disposables.CompositeDisposable compositeDisposable)
            where TQueryObservation : BaseObservation
        {
            if (metadata.IsMetaDetector) return _emptyLogAccountIPAddress;

            return store
                .QueryObservations<TQueryObservation>(dateFrom, dateTo, q =>
                {
                    if (!successFilter.HasValue) return q;

                    return q.Where(o => o.Success == successFilter.Value);
                }, compositeDisposable)
                .AsEnumerable()
                .Select(o => new Repository.DetectorLogAccountIPAddress
                {
                    Account = o.User,
                    FromIPAddress = o.IP,
                    Success = o.Success,
                });
        }

        /// <summary>
        /// Mirror of LoadTVIP with the nesting reversed: accounts first (empty or null accounts as
        /// "(Blank)"), then addresses, with unparseable ones as 0.0.0.0. The tagging and blacklist
        /// notes are adjusted for this layout.
        /// </summary>
        private void LoadTVAccount()
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            labelNoneFound.Visibility = Visibility.Hidden;
            activityIndicator.Visibility = Visibility.Visible;
            Task.Factory.StartNew(() =>
            {
                var addresses = LoadTVBase();
                var gr = addresses.GroupBy(p => string.IsNullOrEmpty(p.Account) ? "(Blank)" : p.Account);
                var all = gr.ToDictionary(p => p.Key,
                    p1 => p1.GroupBy(p2 => IPInterning.TryParse(p2.FromIPAddress) ?? _fallbackAddress).ToDictionary(p3 => p3.Key, p3 => p3.Count()));

                return Tuple.Create(all, addresses.Count());
            })
            .ContinueWith(result =>
            {
                if (result.IsFaulted)
                {
                    activityIndicator.Visibility = Visibility.Hidden;
                    SettingsWindow.HandleLoadingError(GetType().Name, result.Exception.GetBaseException());
                    return;
                }

                var all = result.Result.Item1;
                UpdateMainLabel(result.Result.Item2);

                IOrderedEnumerable<KeyValuePair<string, Dictionary<IPAddress, int>>> sorted2;
                bool first = true;
                var SelCnt = (ComboBoxItem)(ComboMasterCount.SelectedItem);
                if (SelCnt.Content.ToString() == "Total Logons")
                {
                    sorted2 = all.OrderByDescending(p => p.Value.Select(p1 => p1.Value).Sum()).ThenBy(p => p.Key);
                    first = false;
                }
                else
                {
                    sorted2 = all.OrderByDescending(p => p.Value.Count()).ThenBy(p => p.Key);
                    first = true;
                }
                var SelSrt = (ComboBoxItem)(ComboMasterSort.SelectedItem);
                // The "Securable" sort orders the top level by account name only, while first
                // still chooses the number shown in each header.
                if (SelSrt.Content.ToString() == "Securable") sorted2 = all.OrderBy(p => p.Key);

                bool desc = false;
                var SelDtl = (ComboBoxItem)(ComboDetail.SelectedItem);
                // The "IP Address" detail choice lists the addresses under each account by logon
                // count, highest first, then by the address comparer.
                if (SelDtl.Content.ToString() == "IP Address") desc = true;

                TV.Items.Clear();
                var cnt = new GlobalBlacklistRepository(_universe.RepositoryFactory);
                var globalBlacklistAddresses = cnt.GetGlobalBlacklistAddresses();

                foreach (var ips in sorted2)
                {
                    var htvi = new TreeViewItem();
                    htvi.Header = ips.Key;
                    if (first)
                        htvi.Header = htvi.Header + " (" + ips.Value.Count() + ")";
                    else
                        htvi.Header = htvi.Header + " (" + ips.Value.Select(p => p.Value).Sum() + ")";

                    // "AC" has length 2, so selecting an account node leaves _ipAddress null and
                    // loads details for the account alone.
                    htvi.Tag = "AC";
                    
                    IOrderedEnumerable<KeyValuePair<IPAddress, int>> norm;
                    if (desc)
                        norm = ips.Value.OrderByDescending(p => p.Value).ThenBy(p => p.Key, Obvilin.ProviderInterface.IPAddressComparer.Instance);
                    else
                        norm = ips.Value.OrderBy(p => p.Key, Obvilin.ProviderInterface.IPAddressComparer.Instance).ThenByDescending(p => p.Value);

                    foreach (var norms in norm)
                    {
                        TreeViewItem td = new TreeViewItem();
                        td.Header = norms.Key + " (" + norms.Value + ")";
                        // The first character "I" makes the handler read this header as the
                        // address, and the Tag from index 2 onward gives the account. For example,
                        // "IAalice" yields the account alice.
                        td.Tag = "IA" + ips.Key;

                        // In this view the blacklist note is added to each address child rather
                        // than to the top-level node.
                        var globalBlacklistMatch = globalBlacklistAddresses.SingleOrDefault(p => p.IPAddress == norms.Key.ToString());
                        if (globalBlacklistMatch != null)
                        {
                            td.Header = td.Header + " (" + globalBlacklistMatch.ComputerCount + " computers already blocked)";
                        }

                        htvi.Items.Add(td);
                    }
                    TV.Items.Add(htvi);
                }
                labelNoneFound.Visibility = TV.Items.Count > 0 ? Visibility.Hidden : Visibility.Visible;
                activityIndicator.Visibility = Visibility.Hidden;
            }, scheduler);
        }

        /// <summary>
        /// The dictionary keys are the same strings as the column names LoadDetails adds, so each
        /// definition applies to the matching DataTable column.
        /// </summary>
        private void DefineColumns()
        {
            var dict = new Dictionary<string, ucDataGridColumnDefs>
            {
                { "IP", new ucDataGridColumnDefs { ColumnText = "IP Address", ColumnWidth = "100*", ColumnType = ucDataGridColumnDefs.ucColumnType.IP } },
                { "Country", new ucDataGridColumnDefs { ColumnText = "Country", ColumnWidth = "100*", ColumnType = ucDataGridColumnDefs.ucColumnType.CountryCode} },
                { "Local Time", new ucDataGridColumnDefs { ColumnText = "Local Time", ColumnWidth = "100*", ColumnType = ucDataGridColumnDefs.ucColumnType.Text}},
                { "Successful", new ucDataGridColumnDefs { ColumnText = "Successful", ColumnWidth = "100*", ColumnType = ucDataGridColumnDefs.ucColumnType.Text} },
                { "Origin", new ucDataGridColumnDefs { ColumnText = "Origin", ColumnWidth = "150*", ColumnType = ucDataGridColumnDefs.ucColumnType.Text } },
                { "Account", new ucDataGridColumnDefs { ColumnText = "Account", ColumnWidth = "150*", ColumnType = ucDataGridColumnDefs.ucColumnType.Text } },
                { "Extra", new ucDataGridColumnDefs { ColumnText = "Extra", ColumnWidth = "150*", ColumnType = ucDataGridColumnDefs.ucColumnType.Text } }
            };
            IPAddresses.AddColumns(dict);
        }

        /// <summary>
        /// Called through reflection from LoadDetails, with parameters in the order of the
        /// arguments passed there. It keeps observations whose address and user exactly equal the
        /// given values and that pass the success filter. Each store's metadata adds the country
        /// codes and formats the account and extra text, and timestamps are converted from UTC to
        /// local time.
        /// </summary>
        [UsedImplicitly]
        private IEnumerable<SelectedDetailsModel> GetObservationLoadDetails<TQueryObservation>(DetectorMetadata metadata, ObservationStore store, DateTime dateFrom, DateTime dateTo, bool? successFilter, string ipAddress, string filterAccount, System.Reactive.Disposables.CompositeDisposable compositeDisposable) 
            where TQueryObservation : BaseObservation
        {
            if (metadata.IsMetaDetector) return _emptyObservationLoadDetails;

            var observations = store
                .QueryObservations<TQueryObservation>(dateFrom, dateTo, q =>
                {
                    return q.Where(o => o.IP == ipAddress && o.User == filterAccount && (successFilter.HasValue == false || o.Success == successFilter.Value));
                }, compositeDisposable)
                .AsEnumerable();

            var observationsAndCodes = metadata.WrapObservationsAndCountryCodes(
                observations.OfType<BaseObservation>().ToArray());

            return observationsAndCodes.Select(o => new SelectedDetailsModel
            {
                CountryCode = o.CountryCode,
                FromIPAddress = o.BaseObservation.IP,
                LocalDate = o.BaseObservation.UTCTimestamp.ToLocalTime(),
                Success = o.BaseObservation.Success,
                Origin = metadata.FriendlyName,
                Extra = metadata.GetAccessReportFormattedExtra(o.BaseObservation),
                Account = metadata.GetAccessReportFormattedAccount(o.BaseObservation),
            });
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It rebuilds the detail table from every store for
        /// the selected address and account within the picker range, adding a day to the end date
        /// as the tree load does.
        /// </summary>
        private void LoadDetails(string ipAddress, string account)
        {
            if (DateFrom.SelectedDate == null || DateTo.SelectedDate == null)
                return;

            UserDtDevices = new DataTable();
            var ipAddresscolumn = UserDtDevices.Columns.Add("IP", typeof(string));
            var localTimecolumn = UserDtDevices.Columns.Add("Local Time", typeof(DateTime));
            var successcolumn = UserDtDevices.Columns.Add("Successful", typeof(string));
            var originColumn = UserDtDevices.Columns.Add("Origin", typeof(string));
            var accountColumn = UserDtDevices.Columns.Add("Account", typeof(string));
            var extraColumn = UserDtDevices.Columns.Add("Extra", typeof(string));
            var countryColumn = UserDtDevices.Columns.Add("Country", typeof(string));

            DataRow row;

            var dateFrom = DateFrom.SelectedDate.Value.Date;
            var dateTo = DateTo.SelectedDate.Value.Date.AddDays(1);
            _metaCountryDetectorMetadata = AllKnownDetectors.GetDetectorByName(DetectorName.Metadetector.Country);

            var method = GetType().GetMethod(nameof(GetObservationLoadDetails), BindingFlags.NonPublic | BindingFlags.Instance);
            // "(Blank)" is the tree's label for empty accounts, so it becomes a null account
            // filter here.
            var filterAccount = account == "(Blank)" ? null : account;
            var blockLogin = _TrackLoginOK;
            using (var compositeDisposable = new System.Reactive.Disposables.CompositeDisposable())
            {
                var allModels = AllKnownDetectors.CallForEveryStore(
                    method, this,

                    (IEnumerable<SelectedDetailsModel>[] addresses) => addresses.SelectMany(zz => zz).ToArray(),
                    dateFrom, dateTo, blockLogin, ipAddress, filterAccount, compositeDisposable);

                // Rows are added newest first.
                foreach (var selectedDetailsModel in allModels.OrderByDescending(p => p.LocalDate))
                {
                    row = UserDtDevices.NewRow();
                    row["Account"] = selectedDetailsModel.Account;
                    row["IP"] = selectedDetailsModel.FromIPAddress;
                    row["Local Time"] = selectedDetailsModel.LocalDate;
                    row["Successful"] = selectedDetailsModel.Success ? "Yes" : "No";
                    row["Origin"] = selectedDetailsModel.Origin;
                    row["Extra"] = selectedDetailsModel.Extra;
                    row["Country"] = selectedDetailsModel.CountryCode;
                    UserDtDevices.Rows.Add(row);
                }
            }

            // The filled table is bound to the grid, and only now can it be exported.
            IPAddresses.dataTable = UserDtDevices;
            ButtonExport.IsEnabled = true;
        }

        private string AccountForDetectorType(DetectorLog detectorLog)
        {
            return "(Blank)";
        }

        private string ExtraForDetectorType(DetectorLog detectorLog)
        {
            return "(Blank)";
        }

        /// <summary>
        /// Maps three detector names to display labels. Any other name is returned as "Unknown: "
        /// followed by the name.
        /// </summary>
        private string HumanReadableDetectorType(string detectorType)
        {
            switch (detectorType)
            {
                case DetectorName.UserLogon:
                    return "Kerberos";
                case DetectorName.RemoteDesktop:
                    return "Remote Desktop";
                case DetectorName.Authentication:
                    return "NTLM";
            }
            return "Unknown: " + detectorType;
        }
        #endregion

        #region GUI events
        private void LB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Prevents re-entry while a handler runs. Clearing and refilling the combos in
        /// UpdateCombosFromView raises further SelectionChanged events, and those events see isBusy
        /// set and return.
        /// </summary>
        private bool isBusy = false;
        private void ComboView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_EventsOK && !isBusy)
            {
                isBusy = true;
                UpdateCombosFromView();
                ShowRightTV();
                isBusy = false;
            }
        }

        /// <summary>
        /// A change of count measure first rebuilds the sort options so they match it, then reloads
        /// the tree.
        /// </summary>
        private void ComboMasterCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_EventsOK && !isBusy)
            {
                isBusy = true;
                UpdateCombosFromMasterCount();
                ShowRightTV();
                isBusy = false;
            }
        }

        private void ComboMasterSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_EventsOK && !isBusy)
            {
                isBusy = true;
                ShowRightTV();
                isBusy = false;
            }
        }

        private void ComboDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_EventsOK && !isBusy)
            {
                isBusy = true;
                ShowRightTV();
                isBusy = false;
            }
        }

        /// <summary>
        /// Any date change reloads the tree. ShowRightTV itself returns if either date is empty.
        /// </summary>
        private void Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_EventsOK && !isBusy)
            {
                isBusy = true;
                ShowRightTV();
                isBusy = false;
            }
        }

        private void TV_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_EventsOK == false) return;
            TreeViewItem tvi = (TreeViewItem)TV.SelectedItem;
            var SelView = (ComboBoxItem)ComboView.SelectedItem;
            if (tvi == null || SelView == null) return;
            if (tvi != null)
            {
                // Tags beginning with "I" mark nodes whose header is an address, and all others
                // nodes whose header is an account. The header text before the first '(' is taken as the selected value, which
                // removes the appended counts.
                var ta = tvi.Tag.ToString().Substring(0, 1);
                if (ta == "I")
                {
                    _ipAddress = tvi.Header.ToString().Split('(')[0].Trim();
                    _account = null;
                    // The Tag from index 2 onward holds the other half of the selection. A bare
                    // "I" tag leaves the account null, and a bare "AC" tag leaves the address
                    // null.
                    if (tvi.Tag.ToString().Length > 2) _account = tvi.Tag.ToString().Substring(2, tvi.Tag.ToString().Length - 2);
                }
                else
                {
                    _account = tvi.Header.ToString().Split('(')[0].Trim();
                    _ipAddress = null;
                    if (tvi.Tag.ToString().Length > 2) _ipAddress = tvi.Tag.ToString().Substring(2, tvi.Tag.ToString().Length - 2);
                }
                LoadDetails(_ipAddress, _account);
            }
        }

        /// <summary>
        /// Exports whatever table is currently bound. The button is enabled only after LoadDetails
        /// has filled one.
        /// </summary>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            ExportCSVFile();
        }

        /// <summary>
        /// The suggested name is "Export_" plus the current date as dd_MM_yyyy, followed by the
        /// account ("(Blank)" becomes "Unknown") and the address when they are set. If the dialog
        /// is cancelled, nothing is written.
        /// </summary>
        private void ExportCSVFile()
        {
            string d = DateTime.Now.ToString("dd_MM_yyyy");
            string initFF = "Export_" + d;
            if (!string.IsNullOrEmpty(_account))
            {
                initFF = initFF + "_";
                initFF = initFF + (_account == "(Blank)" ? "Unknown" : _account);
            }
            if (!string.IsNullOrEmpty(_ipAddress)) initFF = initFF + "_" + _ipAddress;

            string folder = GetFolderForSave(initFF);
            if (folder == null) return;
            // The chosen path is opened for writing, replacing any existing file.
            using (var fw = new StreamWriter(folder))
            {
                var dt = UserDtDevices;
                // A semicolon delimiter is set on the CsvHelper configuration. The first record
                // holds the column names in table order, and each later record holds one row's
                // values as strings.
                var conf = new Configuration();
                conf.Delimiter = ";";
                using (var cv = new CsvHelper.CsvWriter(fw, conf))
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        cv.WriteField(dc.ColumnName);
                    }
                    cv.NextRecord();

                    foreach (DataRow dr in UserDtDevices.Rows)
                    {
                        foreach (var val in dr.ItemArray)
                        {
                            cv.WriteField(val == null ? string.Empty : val.ToString());
                        }
                        cv.NextRecord();
                    }
                }
                fw.Close();
            }

            // Reports how many detail rows were written.
            MessageBox.Show("" + UserDtDevices.Rows.Count + " observations", "Export Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns the full file path picked in the save dialog, which is owned by the settings
        /// window, or null if the user cancels.
        /// </summary>
        private String GetFolderForSave(string initialFilename)
        {
            var ffd = new SaveFileDialog
            {
                FileName = initialFilename,
                Filter = "CSV Files (*.csv)|*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Title = "Select folder and filename to export",

            };

            if (ffd.ShowDialog(this.SettingsWindow) == true)
            {
                return ffd.FileName;
            }
            return null;
        }

        private void ButtonLoadTest_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Maps the two checkboxes to _TrackLoginOK: only failures checked gives false, only
        /// successes gives true, and both or neither gives null. When exactly one box is checked it
        /// is disabled, so the user cannot clear the last one. The tree reloads only once loading
        /// is enabled.
        /// </summary>
        private void checkFailSucc_Checked(object sender, RoutedEventArgs e)
        {
            if (_hasInited == false) return;
            bool f = checkFailures.IsChecked.GetValueOrDefault();
            bool s = checkSuccesses.IsChecked.GetValueOrDefault();
            checkFailures.IsEnabled = true;
            checkSuccesses.IsEnabled = true;

            if (f == true && s == false)
            {
                _TrackLoginOK = false;
                checkFailures.IsEnabled = false;
            }
            else if (s == true && f == false)
            {
                _TrackLoginOK = true;
                checkSuccesses.IsEnabled = false;
            }
            else _TrackLoginOK = null;
            if (_EventsOK == true) ShowRightTV();
        }

        /// <summary>
        /// One detail row as produced by GetObservationLoadDetails and copied column by column into
        /// the detail table by LoadDetails.
        /// </summary>
        private class SelectedDetailsModel
        {
            public string FromIPAddress { get; set; }
            public string CountryCode { get; set; }
            public DateTime LocalDate { get; set; }
            public bool Success { get; set; }
            public string Origin { get; set; }
            public string Account { get; set; }
            public string Extra { get; set; }
        }
    }
}
