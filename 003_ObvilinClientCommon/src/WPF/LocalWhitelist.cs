using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// The local whitelist panel: the machine's own interface addresses (listed, not editable) and the stored
    /// entries, which can be added (address, CIDR or range, with a description) and deleted. Laid out in code in
    /// the manner of LocalBlacklist.
    /// </summary>
    public class LocalWhitelist : UserControl
    {
        internal interface IContract
        {
            ILocalWhitelistEditorPanelModel EditorPanelModel { get; }
            ISettingsControl SettingsControl { get; }
            IIPLinkHandler IPLinkHandler { get; }
        }

        private readonly ListBox _entries = new ListBox { SelectionMode = SelectionMode.Extended };
        private readonly TextBox _ipInput = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBox _description = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
        private readonly Button _add = new Button { Content = "Add", MinWidth = 70, IsEnabled = false };
        private readonly Button _delete = new Button { Content = "Delete", MinWidth = 70, IsEnabled = false, Margin = new Thickness(4, 0, 0, 0) };
        private IContract _contract;
        private ILocalWhitelistDataModel _dataModel;
        private IPRange _parsedAddRange;

        public LocalWhitelist()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            buttons.Children.Add(_add);
            buttons.Children.Add(_delete);
            var panel = new DockPanel { Margin = new Thickness(6) };
            foreach (var bottom in new UIElement[] { buttons, _description, _ipInput })
            {
                DockPanel.SetDock(bottom, Dock.Bottom);
                panel.Children.Add(bottom);
            }
            panel.Children.Add(_entries);
            Content = panel;
            _ipInput.TextChanged += (s, e) => ReparseIP();
            _entries.SelectionChanged += (s, e) => _delete.IsEnabled = SelectedStoredEntries().Any();
            _add.Click += (s, e) => AddEntry();
            _delete.Click += (s, e) => DeleteSelectedEntries();
        }

        internal void SetContract(IContract contract)
        {
            _contract = contract;
            _dataModel = contract.EditorPanelModel.DataModel;
            _dataModel.ChangesObservable.ObserveOnDispatcher().Subscribe(_ => LoadWhitelist());
            LoadWhitelist();
        }

        private void LoadWhitelist()
        {
            var entries = _dataModel.AllEntries;
            _entries.ItemsSource = entries.Select(m => new Entry(m)).ToArray();
            int count = entries.Length;
            if (count == 0)
                _contract.SettingsControl.HideStatus();
            else
                _contract.SettingsControl.UpdateStatus(count.ToString(), count + " IP/Range", new SolidColorBrush(Color.FromArgb(255, 225, 234, 244)), new SolidColorBrush(Color.FromArgb(220, 99, 133, 166)));
            ReparseIP();
        }

        private void ReparseIP()
        {
            IPRange range;
            _parsedAddRange = IPRange.TryParse(_ipInput.Text.Trim(), out range) == IPRangeParseAttempt.Failed ? null : range;
            _add.IsEnabled = _parsedAddRange != null && _dataModel != null;
        }

        private void AddEntry()
        {
            if (_parsedAddRange == null)
                return;
            _dataModel.Mutation.AddEntry(_parsedAddRange, _description.Text);
            _ipInput.Clear();
            _description.Clear();
            LoadWhitelist();
        }

        private Entry[] SelectedStoredEntries()
        {
            return _entries.SelectedItems.OfType<Entry>().Where(e => e.Model.ID.HasValue && !e.Model.IsNetworkInterface).ToArray();
        }

        private void DeleteSelectedEntries()
        {
            var selected = SelectedStoredEntries();
            if (!selected.Any())
                return;
            if (MessageBox.Show(string.Join(Environment.NewLine, selected.Select(e => e.ToString())), "Delete?", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            _dataModel.Mutation.DeleteEntries(selected.Select(e => Tuple.Create(e.Model.ID.Value, e.Model.IPRange)).ToArray());
            LoadWhitelist();
        }

        /// <summary>
        /// One list row: the range and its description.
        /// </summary>
        private sealed class Entry
        {
            public Entry(RWhitelistEntryModel model)
            {
                Model = model;
            }

            public RWhitelistEntryModel Model { get; private set; }

            public override string ToString()
            {
                return Model.IPRange + (string.IsNullOrWhiteSpace(Model.Description) ? string.Empty : " (" + Model.Description + ")");
            }
        }
    }
}
