#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;
using Obvilin.Common;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// The IP list editor's view: the lists on the left, the selected list's entries on the right,
    /// the boxes for a new entry below them. "Paste" adds every line of the clipboard that starts
    /// with a range (the rest of the line is its comment) through AddRanges, in one go.
    /// </summary>
    public sealed class ListEditorControl : ReactiveUserControl<IPListEditorViewModel>
    {
        /// <summary>
        /// Adds many ranges to one list (set by IpListEditorPanel).
        /// </summary>
        public Action<(Guid ListId, IReadOnlyList<(IPRange Range, string Comment)> Entries)>? AddRanges;

        public ListEditorControl()
        {
            var lists = new ListBox { DisplayMemberPath = nameof(IPListEditorViewModel.ListRow.Name), MinWidth = 160 };
            lists.SetBinding(ItemsControl.ItemsSourceProperty, nameof(IPListEditorViewModel.Lists));
            lists.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(IPListEditorViewModel.SelectedList)) { Mode = BindingMode.TwoWay });
            var entries = new ListView { SelectionMode = SelectionMode.Extended };
            var columns = new GridView();
            columns.Columns.Add(new GridViewColumn { Header = "IP", DisplayMemberBinding = new Binding(nameof(IPListEditorViewModel.EntryRow.IP)) });
            columns.Columns.Add(new GridViewColumn { Header = "Comment", DisplayMemberBinding = new Binding(nameof(IPListEditorViewModel.EntryRow.Description)) });
            columns.Columns.Add(new GridViewColumn { Header = "Country", DisplayMemberBinding = new Binding(nameof(IPListEditorViewModel.EntryRow.CountryCode)) });
            entries.View = columns;
            entries.SetBinding(ItemsControl.ItemsSourceProperty, nameof(IPListEditorViewModel.Entries));
            entries.SelectionChanged += (_, _) => ViewModel.SelectedEntries = entries.SelectedItems.Cast<IPListEditorViewModel.EntryRow>().Select(entry => entry.Id).ToImmutableHashSet();

            var listButtons = new StackPanel { Orientation = Orientation.Horizontal };
            listButtons.Children.Add(_Button("Add list", nameof(IPListEditorViewModel.AddListCommand)));
            listButtons.Children.Add(_Button("Rename", nameof(IPListEditorViewModel.RenameListCommand)));
            listButtons.Children.Add(_Button("Remove", nameof(IPListEditorViewModel.RemoveListCommand)));
            foreach (OptSetting opt in Enum.GetValues<OptSetting>())
            {
                var button = _Button(opt.ToString(), nameof(IPListEditorViewModel.OptCommand));
                button.CommandParameter = opt;
                listButtons.Children.Add(button);
            }

            var entryButtons = new StackPanel { Orientation = Orientation.Horizontal };
            entryButtons.Children.Add(_Box(nameof(IPListEditorViewModel.NewRange), 160));
            entryButtons.Children.Add(_Box(nameof(IPListEditorViewModel.NewComment), 200));
            var country = _Box(nameof(IPListEditorViewModel.NewCountryCode), 40);
            country.SetBinding(VisibilityProperty, new Binding(nameof(IPListEditorViewModel.IsGeoIPOverride)) { Converter = new BooleanToVisibilityConverter() });
            entryButtons.Children.Add(country);
            entryButtons.Children.Add(_Button("Add", nameof(IPListEditorViewModel.AddRangeCommand)));
            entryButtons.Children.Add(_Button("Edit comment", nameof(IPListEditorViewModel.EditRangesCommand)));
            entryButtons.Children.Add(_Button("Remove", nameof(IPListEditorViewModel.RemoveRangesCommand)));
            var paste = new Button { Content = "Paste", Margin = new Thickness(2) };
            paste.Click += (_, _) => _Paste();
            entryButtons.Children.Add(paste);

            var left = new DockPanel();
            DockPanel.SetDock(listButtons, Dock.Bottom);
            left.Children.Add(listButtons);
            left.Children.Add(lists);
            var right = new DockPanel();
            DockPanel.SetDock(entryButtons, Dock.Bottom);
            right.Children.Add(entryButtons);
            right.Children.Add(entries);
            var root = new DockPanel();
            DockPanel.SetDock(left, Dock.Left);
            root.Children.Add(left);
            root.Children.Add(right);
            Content = root;
        }

        /// <summary>
        /// Lines that do not start with a range are skipped; nothing is sent when none does.
        /// </summary>
        private void _Paste()
        {
            if (ViewModel?.SelectedList is not { Managed: false } list || !Clipboard.ContainsText())
                return;
            var ranges = Clipboard.GetText().Split('\n')
                .Select(line => line.Trim().Split(new[] { ' ', '\t' }, 2))
                .Select(parts => (Range: IPRange.ParseOrNull(parts[0]), Comment: parts.Length > 1 ? parts[1].Trim() : string.Empty))
                .Where(entry => entry.Range != null)
                .Select(entry => (entry.Range!, entry.Comment))
                .ToArray();
            if (ranges.Length > 0)
                AddRanges?.Invoke((list.Id, ranges));
        }

        private static Button _Button(string text, string command)
        {
            var button = new Button { Content = text, Margin = new Thickness(2) };
            button.SetBinding(Button.CommandProperty, command);
            return button;
        }

        private static TextBox _Box(string property, double width)
        {
            var box = new TextBox { Width = width, Margin = new Thickness(2) };
            box.SetBinding(TextBox.TextProperty, new Binding(property) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return box;
        }
    }
}
