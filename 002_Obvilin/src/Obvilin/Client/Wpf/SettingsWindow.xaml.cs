using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obvilin.ClientCommon;
using Obvilin.Client.Wpf.UserControls;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// The main window: a tree of settings pages on the left, the selected page's control on the
    /// right. Each control gets this window and the universe before it is shown, and reports its
    /// status, indicator image and struck state back to its tree item.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly Universe _universe;
        private readonly ObservableCollection<SettingsControl> _pages = new ObservableCollection<SettingsControl>();
        private readonly List<SettingsControl> _allItems = new List<SettingsControl>();

        internal SettingsWindow(Universe universe)
        {
            _universe = universe;
            InitializeComponent();
            this.SetObvilinIcon();

            AddPage(null, "License", new ucLicense());
            AddPage(null, "System", new ucSystemSettings());
            var rules = AddGroup("Rules");
            AddPage(rules, "General", new ucRulesGeneral());
            AddPage(rules, "Windows logon", new ucLoginFail());
            AddPage(rules, "SQL Server logon", new ucSQLLoginFail());
            AddPage(rules, "Exchange SMTP", new ucSMTPFail());
            AddPage(rules, "Detector rules", new ucDetectorRules());
            AddPage(null, "Live rules", new ucLiveRules());
            var lists = AddGroup("Lists");
            AddPage(lists, "Blacklist", new ucLocalBlacklist());
            AddPage(lists, "Whitelist", new ucLocalWhitelist());
            var access = AddGroup("Access");
            AddPage(access, "Report", new ucAccessReport());
            AddPage(access, "Investigate", new ucAccessInvestigate());
            AddPage(access, "Log", new AccessLogControl());
            AddPage(access, "Attacks", new ucAttackControl());
            var mail = AddGroup("Mail");
            AddPage(mail, "SMTP settings", new ucMailSettings());
            AddPage(mail, "Reports", new ucReports());
            AddPage(null, "Detectors", new DetectorSummary());
            AddPage(null, "Debug", new ucDebug());

            treeSettings.ItemsSource = _pages;
            if (_pages.Count > 0)
                _pages[0].IsSelected = true;
        }

        private SettingsControlGroup AddGroup(string name)
        {
            var group = new SettingsControlGroup { Name = name, IsExpanded = true, SettingsControls = new ObservableCollection<SettingsControl>() };
            _pages.Add(group);
            return group;
        }

        private void AddPage(SettingsControlGroup group, string name, Obvilin.Client.Wpf.SettingsControlWithUniverse control)
        {
            var item = new SettingsControl { Name = name, UserControl = control };
            (group == null ? _pages : group.SettingsControls).Add(item);
            _allItems.Add(item);
            control.SettingsWindow = this;
            try
            {
                control.SetUniverse(_universe);
                control.ProvideStatus();
            }
            catch (Exception ex)
            {
                HandleLoadingError(control.GetType().Name, ex);
            }
        }

        private SettingsControl ItemOf(Obvilin.Client.Wpf.SettingsControlWithUniverse control)
        {
            return _allItems.FirstOrDefault(i => i.UserControl == control);
        }

        internal void HideStatusForControl(Obvilin.Client.Wpf.SettingsControlWithUniverse control)
        {
            var item = ItemOf(control);
            if (item != null)
                item.StatusBlobVisibility = Visibility.Collapsed;
        }

        internal void UpdateStatusForControl(Obvilin.Client.Wpf.SettingsControlWithUniverse control, string text, string tooltip, Brush background, Brush foreground)
        {
            var item = ItemOf(control);
            if (item == null)
                return;
            item.StatusBlobText = text;
            item.StatusBlobTooltipText = tooltip;
            item.StatusBlobBackground = background;
            item.StatusBlobForeground = foreground;
            item.StatusBlobVisibility = Visibility.Visible;
        }

        internal void UpdateIndicatorImageForControl(Obvilin.Client.Wpf.SettingsControlWithUniverse control, ImageSource image)
        {
            var item = ItemOf(control);
            if (item != null)
                item.IndicatorImageSource = image;
        }

        internal void SetStruck(Obvilin.Client.Wpf.SettingsControlWithUniverse control, bool struck)
        {
            var item = ItemOf(control);
            if (item != null)
                item.IsStruck = struck;
        }

        internal void HandleLoadingError(string type, Exception ex)
        {
            wLog2.Log("Settings page " + type + " failed to load: " + ex, 5);
            MessageBox.Show(this, "The page " + type + " could not be loaded: " + ex.Message, "Obvilin", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        internal void SendEventLocalExceptTo(ServiceEvent serviceEvent, Obvilin.Client.Wpf.SettingsControlWithUniverse except)
        {
            UILocalServiceEventCenter.BroadcastLocalServiceEvent(serviceEvent, except);
        }

        /// <summary>
        /// Selects the page that holds the feature.
        /// </summary>
        internal void ShowFeature(SettingsFeatureToShow feature)
        {
            Type page;
            switch (feature)
            {
                case SettingsFeatureToShow.RDPTLS:
                    page = typeof(ucLoginFail);
                    break;
                case SettingsFeatureToShow.DryRun:
                    page = typeof(ucSystemSettings);
                    break;
                case SettingsFeatureToShow.SMTPSettings:
                    page = typeof(ucMailSettings);
                    break;
                default:
                    page = typeof(ucReports);
                    break;
            }
            var item = _allItems.FirstOrDefault(i => i.UserControl.GetType() == page);
            if (item == null)
                return;
            foreach (var group in _pages.OfType<SettingsControlGroup>().Where(g => g.SettingsControls.Contains(item)))
                group.IsExpanded = true;
            item.IsSelected = true;
            ShowItem(item);
        }

        private void treeSettings_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ShowItem(e.NewValue as SettingsControl);
        }

        private void ShowItem(SettingsControl item)
        {
            if (item == null || item.UserControl == null)
                return;
            item.UserControl.WillShow();
            contentSettings.Content = item.UserControl;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (var item in _allItems)
                item.UserControl.ShuttingDown();
        }
    }
}
