/*
 * Loads detector log records for a chosen date range and shows them as a two-level tree, grouped
 * either by source IP address with accounts beneath, or by account with IP addresses beneath.
 * Counting and grouping run on a background task; a continuation on the UI scheduler then sorts
 * the groups by the three combo choices and fills the tree. Selecting a tree node reads the
 * address and account back from its header and Tag and fills a grid with the matching raw log
 * rows. The _EventsOK and isBuzy flags keep selection handlers from reloading while the combos or
 * tree are being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ProviderInterface;
using System.Threading.Tasks;
using System.Net;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Windows.Input;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for ucAccessInvestigate.xaml
    /// </summary>
    public partial class ucAccessInvestigate : SettingsControlWithUniverse
    {
        /// <summary>
        /// Assigned by SetUniverse; its RepositoryFactory builds every repository here, so it must
        /// be set before the control loads data.
        /// </summary>
        Universe _universe;
        InnerControl _innerControl = null;
        /// <summary>
        /// Rebuilt from scratch on every LoadDetails call and then handed to the grid.
        /// </summary>
        System.Data.DataTable UserDtDevices;
        /// <summary>
        /// Success filter taken from ComboLogin: true keeps only successful logons, false only
        /// failed ones, null keeps both.
        /// </summary>
        bool? _TrackLoginOK = null;
        /// <summary>
        /// Starts false, so handlers that fire while the control is being set up on Loaded do not
        /// trigger a load; ShowRightTV sets it true only after it has started a load.
        /// </summary>
        bool _EventsOK = false;
        /// <summary>
        /// Set while one handler is rebuilding combos or the tree, so SelectionChanged events
        /// raised by that rebuild return early instead of starting more loads.
        /// </summary>
        bool isBuzy = false;

        public ucAccessInvestigate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only stores the universe; no data is loaded until the control is loaded or a selection
        /// changes.
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // _EventsOK is still false here, so changing these dates does not start a load; the
            // single load comes from ShowRightTV below.
            DateTo.SelectedDate = DateTime.Now;
            DateFrom.SelectedDate = DateTime.Now.AddMonths(-1);
           
            DefineColumns();

            UpdateCombos();

            ShowRightTV();
        }

        /// <summary>
        /// A negative count leaves only the title; the loaders always pass the log total after the
        /// success filter, so the suffix is always added in practice.
        /// </summary>
        private void UpdateMainLabel(int count)
        { 
            MainLabel.Content = "Access Investigation";
            if (count >= 0)
                MainLabel.Content += "  ( " + count + " access items found )";
        }

        /// <summary>
        /// Rebuilds the sort and detail choices to match ComboView; the strings added here must
        /// match the exact strings compared in LoadTVIP and LoadTVAccount.
        /// </summary>
        private void UpdateCombos()
        {
            ComboBoxItem item = (ComboBoxItem)ComboView.SelectedItem;
            ComboMasterCount.Items.Clear();
            ComboMasterSort.Items.Clear();
            ComboDetail.Items.Clear();

            // Any view text other than this one is treated as the account view.
            if (item.Content.ToString() == "Source IP Addresses")
            {
                ComboAdd(ComboMasterCount, "Most Accounts");
                ComboAdd(ComboMasterCount, "Most Activity");
                ComboAdd(ComboMasterSort, "Count");
                ComboAdd(ComboMasterSort, "IP Address");
                ComboAdd(ComboDetail, "Access Items");
                ComboAdd(ComboDetail, "User Account");
            }
            else
            {
                ComboAdd(ComboMasterCount, "Most IP Addresses");
                ComboAdd(ComboMasterCount, "Most Activity");
                ComboAdd(ComboMasterSort, "Count");
                ComboAdd(ComboMasterSort, "User Account");
                ComboAdd(ComboDetail, "Access Items");
                ComboAdd(ComboDetail, "IP Address");
            }

            // Selecting index 0 gives the defaults: count by accounts or by IP addresses, sort by
            // count, details ordered by access items.
            ComboMasterCount.SelectedIndex = 0;
            ComboMasterSort.SelectedIndex = 0;
            ComboDetail.SelectedIndex = 0;
        }

        private void ComboAdd(ComboBox Cb, string Item)
        { 
            var item = new ComboBoxItem();
            item.Content = Item;
            Cb.Items.Add(item);
        }

        /// <summary>
        /// Starts a tree reload only when both dates are set; the load itself finishes later on the
        /// UI thread.
        /// </summary>
        private void ShowRightTV()
        {
            if (DateFrom.SelectedDate == null || DateTo.SelectedDate == null)
                return;

            // Clearing the tree raises selection changes, which TV_SelectedItemChanged ignores
            // while this flag is false.
            _EventsOK = false;
            TV.Items.Clear();

            ComboBoxItem item = (ComboBoxItem)ComboView.SelectedItem;
            if (item.Content.ToString() == "Source IP Addresses")
            {
                LoadTVIP();
            }
            else
            {
                LoadTVAccount();
            }

            _EventsOK = true;
        }

        /// <summary>
        /// Builds the IP-first tree: each IP address maps to a dictionary of account to log count,
        /// computed off the UI thread.
        /// </summary>
        private void LoadTVIP()
        {
            // Captured here on the UI thread so the continuation below runs on it and can touch
            // the WPF controls.
            var SynchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();


            CircularLoader.Visibility = Visibility.Visible;

            // The dates are read before the task starts because DatePicker values can only be read
            // on the UI thread.
            var dateFrom = DateFrom.SelectedDate.Value;
            var dateTo = DateTo.SelectedDate.Value;

            Task.Factory.StartNew(() =>
            {
                DetectorLogRepository repository = new DetectorLogRepository(_universe.RepositoryFactory);

                // The whole date range is pulled into memory and grouped here.
                var logs = repository.GetAllLogs(dateFrom, dateTo).ToList();

                // The field is read when the task runs, not when it is queued.
                if (_TrackLoginOK != null)
                    logs = logs.Where(p => p.Success == _TrackLoginOK.Value).ToList();

                var grouping = logs.GroupBy(p => IPAddress.TryParse(p.FromIPAddress, out var ip) ? ip : IPAddress.Parse("0.0.0.0"));

                // For example, logs from one address for two accounts, three and two times, give
                // that address the inner dictionary with counts 3 and 2.
                var result = grouping.ToDictionary(p => p.Key,
                                                   p1 => p1.GroupBy(p2 => p2.Account).ToDictionary(p3 => p3.Key, p3 => p3.Count()));

                // The dictionary travels as object and is cast back in the continuation; Item2 is
                // the total log count after filtering.
                return new Tuple<object,int>(result, logs.Count());
            }).ContinueWith((result) =>
            {
                // On failure the loader is hidden and the base exception message is shown, and the
                // method returns before Result is read, since reading Result on a faulted task
                // would throw.
                if (result.IsFaulted)
                {
                    CircularLoader.Visibility = Visibility.Hidden;
                    MessageBox.Show(result.Exception.GetBaseException().Message);
                    return;
                }

                var rootDictionary = (Dictionary<IPAddress, Dictionary<string, int>>)result.Result.Item1;

                UpdateMainLabel(result.Result.Item2);

                // Orders top-level nodes by the chosen count, with ties broken by address through
                // IPAddressComparer.
                IOrderedEnumerable<KeyValuePair<IPAddress, Dictionary<string, int>>> orderByPrimaryFilter;
                bool inverseSortOrder = true;
                ComboBoxItem item = (ComboBoxItem)ComboMasterCount.SelectedItem;
                // Most Activity ranks by total logs (3 + 2 = 5 in the example); the other choice
                // ranks by number of distinct accounts (2).
                if (item.Content.ToString() == "Most Activity")
                {
                    orderByPrimaryFilter = rootDictionary.OrderByDescending(p => p.Value.Sum(p1 => p1.Value)).ThenBy(p => p.Key, IPAddressComparer.Instance);
                    inverseSortOrder = false;
                }
                else  // Most Accounts
                { 
                    orderByPrimaryFilter = rootDictionary.OrderByDescending(p => p.Value.Count()).ThenBy(p => p.Key, IPAddressComparer.Instance);
                    inverseSortOrder = true;
                }

                // Sorting by IP Address replaces the count ordering completely, so the count
                // choice only affects the header text.
                item = (ComboBoxItem)ComboMasterSort.SelectedItem;
                if (item.Content.ToString() == "IP Address")
                {
                    orderByPrimaryFilter = rootDictionary.OrderBy(p => p.Key, IPAddressComparer.Instance);
                }


                // Access Items orders children by count descending then name; otherwise by name
                // then count.
                bool customDetailSort = false;
                item = (ComboBoxItem)ComboDetail.SelectedItem;
                if (item.Content.ToString() == "Access Items")
                {
                    customDetailSort = true;
                }

                // Cleared again because the tree may have received items since ShowRightTV cleared
                // it.
                TV.Items.Clear();

                foreach (var entry in orderByPrimaryFilter)
                {
                    var treeItem = new TreeViewItem();
                    treeItem.Tag = "I"; 
                    treeItem.Header = entry.Key.ToString() == "0.0.0.0" ? "Unknown" : entry.Key.ToString();

                    // The header number follows the count choice: with the example, Most Accounts
                    // shows 2, Most Activity shows 5.
                    if (inverseSortOrder)
                    {
                        treeItem.Header = treeItem.Header + "  ( " + entry.Value.Count() + " access items )";
                    }
                    else
                    {
                        treeItem.Header = treeItem.Header + "  ( " + entry.Value.Sum(p => p.Value) + " access items )";
                    }

                    IOrderedEnumerable<KeyValuePair<string, int>> orderBySecondaryFilter;
                    if (customDetailSort)
                    {
                        orderBySecondaryFilter = entry.Value.OrderByDescending(p => p.Value).ThenBy(p => p.Key);
                    }
                    else
                    {
                        orderBySecondaryFilter = entry.Value.OrderBy(p => p.Key).ThenByDescending(p => p.Value);
                    }

                    foreach (KeyValuePair<string,int> detail in orderBySecondaryFilter)
                    {
                        // Tag A_ plus the parent address marks an account node; selection takes
                        // the account from the header and the address from this suffix.
                        treeItem.Items.Add(new TreeViewItem
                        {
                            Header = detail.Key + "  ( " +  detail.Value + " access items )",
                            Tag = "A_" + entry.Key.ToString()
                        });
                    }

                    // Additions are queued on the dispatcher, so nodes appear after this
                    // continuation returns, in loop order.
                    TV.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TV.Items.Add(treeItem);
                    }));
                }

                CircularLoader.Visibility = Visibility.Hidden;
            }, SynchronizationContext);
        }

        /// <summary>
        /// Builds the account-first tree, the mirror of LoadTVIP: each account maps to a dictionary
        /// of IP address to log count.
        /// </summary>
        private void LoadTVAccount()
        {
            var SynchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();


            CircularLoader.Visibility = Visibility.Visible;

            var dateFrom = DateFrom.SelectedDate.Value;
            var dateTo = DateTo.SelectedDate.Value;

            Task.Factory.StartNew(() =>
            {
                DetectorLogRepository repository = new DetectorLogRepository(_universe.RepositoryFactory);

                var logs = repository.GetAllLogs(dateFrom, dateTo).ToList();

                if (_TrackLoginOK != null)
                    logs = logs.Where(p => p.Success == _TrackLoginOK.Value).ToList();

                var grouping = logs.GroupBy(p => p.Account);

                var result = grouping.ToDictionary(p => p.Key,
                                                   p1 => p1.GroupBy(p2 => IPAddress.TryParse(p2.FromIPAddress, out var ip) ? IPAddress.Parse(p2.FromIPAddress) : IPAddress.Parse("0.0.0.0")).ToDictionary(p3 => p3.Key, p3 => p3.Count()));

                return new Tuple<object, int>(result, logs.Count());
            }).ContinueWith((result) =>
            {   
                if (result.IsFaulted)
                {
                    CircularLoader.Visibility = Visibility.Hidden;
                    MessageBox.Show(result.Exception.GetBaseException().Message);
                    return;
                }

                // The cast must match the dictionary type built in the task above.
                var rootDictionary = (Dictionary<string, Dictionary<IPAddress, int>>)result.Result.Item1;

                UpdateMainLabel(result.Result.Item2);
               
                // Ties on the count are broken by account name with the default string ordering.
                IOrderedEnumerable<KeyValuePair<string, Dictionary<IPAddress, int>>> orderByPrimaryFilter;
                bool inverseSortOrder = true;
                ComboBoxItem item = (ComboBoxItem)ComboMasterCount.SelectedItem;
                if (item.Content.ToString() == "Most Activity")
                {
                    orderByPrimaryFilter = rootDictionary.OrderByDescending(p => p.Value.Sum(p1 => p1.Value)).ThenBy(p => p.Key);
                    inverseSortOrder = false;
                }
                else  // Most IP Addresses
                {
                    orderByPrimaryFilter = rootDictionary.OrderByDescending(p => p.Value.Count()).ThenBy(p => p.Key);
                    inverseSortOrder = true;
                }

                item = (ComboBoxItem)ComboMasterSort.SelectedItem;
                // Sorting by User Account replaces the count ordering, as in the IP view.
                if (item.Content.ToString() == "User Account")
                {
                    orderByPrimaryFilter = rootDictionary.OrderBy(p => p.Key);
                }
       
                bool customDetailSort = false;
                item = (ComboBoxItem)ComboDetail.SelectedItem;
                if (item.Content.ToString() == "Access Items")
                {
                    customDetailSort = true;
                }

                TV.Items.Clear();

                foreach (var entry in orderByPrimaryFilter)
                {
                    var treeItem = new TreeViewItem();
                    // The header text before the first '(' is read back later as the account name.
                    treeItem.Header = entry.Key;

                    if (inverseSortOrder)
                    {
                        treeItem.Header = treeItem.Header + "  ( " + entry.Value.Count() + " access items )";
                    }
                    else
                    {
                        treeItem.Header = treeItem.Header + "  ( " + entry.Value.Sum(p => p.Value) + " access items )";
                    }

                    treeItem.Tag = "U";

                    IOrderedEnumerable<KeyValuePair<IPAddress, int>> orderBySecondaryFilter;
                    if (customDetailSort)
                    {
                        orderBySecondaryFilter = entry.Value.OrderByDescending(p => p.Value).ThenBy(p => p.Key, IPAddressComparer.Instance);
                    }
                    else
                    {
                        orderBySecondaryFilter = entry.Value.OrderBy(p => p.Key, IPAddressComparer.Instance).ThenByDescending(p => p.Value);
                    }

                    foreach (KeyValuePair<IPAddress, int> detail in orderBySecondaryFilter)
                    {
                        // Tag I_ plus the parent account marks an address node under an account.
                        treeItem.Items.Add(new TreeViewItem
                        {
                            Header = detail.Key + "  ( " + detail.Value + " access items )",
                            Tag = "I_" + entry.Key
                        });
                    }

                    TV.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TV.Items.Add(treeItem);
                    }));
                }

                CircularLoader.Visibility = Visibility.Hidden;
            }, SynchronizationContext);
        }

        /// <summary>
        /// The keys must match the DataTable column names built in LoadDetails; no definition is
        /// given for LogId.
        /// </summary>
        private void DefineColumns()
        {
            Dictionary<string, ucDataGridColumnDefs> columns = new Dictionary<string, ucDataGridColumnDefs>();
            columns["Account"] = new ucDataGridColumnDefs { ColumnText = "Account", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };
            columns["FromIPAddress"] = new ucDataGridColumnDefs { ColumnText = "From IP Address", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };
            columns["LogTime"] = new ucDataGridColumnDefs { ColumnText = "Time", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };
            columns["Success"] = new ucDataGridColumnDefs { ColumnText = "Success", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };
            columns["WinlogonLogonType"] = new ucDataGridColumnDefs { ColumnText = "Logon Type", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };
            columns["DetectorType"] = new ucDataGridColumnDefs { ColumnText = "DetectorType", ColumnWidth = "180", ColumnType = ucDataGridColumnDefs.ucColumnType.Text };

            IPAddresses.AddColumns(columns);
        }

        /// <summary>
        /// Runs synchronously on the UI thread; a null address or account leaves that value unset
        /// for GetLogsByFilter.
        /// </summary>
        private void LoadDetails(string ipAddress, string account)
        {
            if (DateFrom.SelectedDate == null || DateTo.SelectedDate == null)
                return;

            // Build Datatable
            UserDtDevices = new System.Data.DataTable();
            UserDtDevices.Columns.Add("LogId", typeof(Guid));
            UserDtDevices.Columns.Add("Account", typeof(string));
            UserDtDevices.Columns.Add("FromIPAddress", typeof(string));
            UserDtDevices.Columns.Add("LogTime", typeof(DateTime));
            UserDtDevices.Columns.Add("Success", typeof(string));
            UserDtDevices.Columns.Add("WinlogonLogonType", typeof(int));
            UserDtDevices.Columns.Add("DetectorType", typeof(string));
            // LogId is the primary key, so two logs with the same ID would make Rows.Add throw.
            UserDtDevices.PrimaryKey = new DataColumn[] { UserDtDevices.Columns[0] };

            var dateFrom = DateFrom.SelectedDate.Value;
            var dateTo = DateTo.SelectedDate.Value;
            DetectorLogRepository repository = new DetectorLogRepository(_universe.RepositoryFactory);

            // The success filter is applied by the repository here, while the tree loaders filter
            // in memory.
            DetectorLog[] Logs = repository.GetLogsByFilter(ipAddress, account, dateFrom, dateTo, _TrackLoginOK);

            // Rows are added newest first.
            foreach (DetectorLog log in Logs.OrderByDescending(p => p.LogTime))
            {
                var row = UserDtDevices.NewRow();
                row[0] = log.DetectorLogID;
                row[1] = log.Account;
                row[2] = log.FromIPAddress;
                row[3] = log.LogTime;
                row[4] = log.Success;
                row[5] = log.WinlogonLogonType;
                row[6] = log.DetectorType;
                UserDtDevices.Rows.Add(row);
            }

            // Assigning the table replaces the grid's previous rows.
            IPAddresses.dataTable = UserDtDevices;
        }

        private void LB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Updates the success filter every time, but reloads only when _EventsOK is set; unlike
        /// the other handlers it does not check isBuzy.
        /// </summary>
        private void ComboLogin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbItem = (ComboBoxItem)ComboLogin.SelectedItem;

            if (cbItem.Content.ToString() == "Failed")
                _TrackLoginOK = false;
            else if (cbItem.Content.ToString() == "Success")
                _TrackLoginOK = true;
            else
                _TrackLoginOK = null; // logon both Failed and OK

            if (_EventsOK)
                ShowRightTV();
        }

        /// <summary>
        /// UpdateCombos resets the other combos, whose handlers then see isBuzy and return, so the
        /// tree loads only once.
        /// </summary>
        private void ComboView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_EventsOK || isBuzy)
                return;
            isBuzy = true;

            UpdateCombos();

            ShowRightTV();

            isBuzy = false;
        }

        /// <summary>
        /// Reloads because the count choice is applied when the tree is built, not on the existing
        /// nodes.
        /// </summary>
        private void ComboMasterCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_EventsOK || isBuzy)
                return;
            isBuzy = true;

            ShowRightTV();
            
            isBuzy = false;
        }

        private void ComboMasterSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_EventsOK || isBuzy)
                return;
            isBuzy = true;

            ShowRightTV();
            
            isBuzy = false;
        }

        private void ComboDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_EventsOK || isBuzy)
                return;
            isBuzy = true;

            ShowRightTV();
            
            isBuzy = false;
        }

        /// <summary>
        /// Shared by both date pickers; either change reloads the whole tree.
        /// </summary>
        private void Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_EventsOK || isBuzy)
                return;
            isBuzy = true;

            ShowRightTV();

            isBuzy = false;
        }

        private void TV_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Skips selection changes caused by clearing or rebuilding the tree, and the null
            // selection after a clear.
            if (!_EventsOK || TV.SelectedItem == null)
                return;

            var selectedItem = (TreeViewItem)TV.SelectedItem;

            ComboBoxItem item = (ComboBoxItem)ComboView.SelectedItem;

            string itemType = selectedItem.Tag.ToString().Substring(0, 1);
 
            string ipAddress;
            string account;

            // item is an IP
            if (itemType == "I")
            {
                ipAddress = selectedItem.Header.ToString().Split('(')[0].Trim();
                
                account = null;

                if (selectedItem.Tag.ToString().Length > 2)
                    account = selectedItem.Tag.ToString().Substring(2, selectedItem.Tag.ToString().Length - 2);

            }
            else  // item is an account
            {
               // Reached for A_ child nodes in the IP view and for U top-level nodes in the
               // account view.
               account = selectedItem.Header.ToString().Split('(')[0].Trim();

                ipAddress = null;
                if (selectedItem.Tag.ToString().Length > 2)
                    ipAddress = selectedItem.Tag.ToString().Substring(2, selectedItem.Tag.ToString().Length - 2);
            }

            // Exactly one of the two values may be null, which widens the grid query to every
            // address or every account.
            LoadDetails(ipAddress, account);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string username = "testuser"; 
            using (PrincipalContext pc = new PrincipalContext(ContextType.Domain)) 
            {
                UserPrincipal user = UserPrincipal.FindByIdentity(pc, username);

                if (user != null)
                    user.Dispose();
            }
        }
    }
}
