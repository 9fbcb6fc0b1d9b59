namespace Shell
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using ActiproSoftware.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Grids;
    using ActiproSoftware.Windows;

    /// <summary>
    /// Interaction logic for CheckFilterControl.xaml
    /// </summary>
    public sealed partial class CheckFilterControl
    {
        public bool IsReadOnly { get; set; } = false;

        /// <summary>
        /// Items that were checked when the popup was opened or the selection was last applied.
        /// </summary>
        private readonly HashSet<FilterItem> currentCheckItemsUIState = new ();
        private Action? onCheckChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckFilterControl"/> class
        /// </summary>
        public CheckFilterControl()
        {
            this.InitializeComponent();
        }
        
        public void LoadStringSelection(EditorBinding binding, IReadOnlyList<string> selection, Action onCheckChanged)
        {
            selectionIsNumeric = false;
            this.onCheckChanged = onCheckChanged;
            var adapter = new FilterItemAdapter();
            this.itemsList.ItemAdapter = adapter;

            // One FilterItem is created per source value, and its checked state comes from the
            // selection below.
            FilterItem[] items = binding.GetItems().Select(x => new FilterItem(x)).ToArray();

            foreach (var item in items)
            {
                // This is a linear search per item, so loading costs items × selection. Values in
                // the selection that match no item are ignored.
                bool isSelected = selection.Contains(item.Value);
                item.IsChecked = isSelected;
                // The handler is attached to each new item. Items from an earlier load keep their
                // subscription, but they are no longer under RootItem.
                item.PropertyChanged += this.TreeView_ItemSelectionChanged;
            }

            var root = new FilterRootItem(items);
            this.itemsList.RootItem = root;

            // In read-only mode the Apply, Cancel, Invert and All buttons are hidden. Checks can
            // still be toggled by click or Space, but they are reverted when the popup closes.
            this.buttonPanel.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;

            this.RefreshToolbarLabel();
        }

        bool selectionIsNumeric;
        public void LoadLongSelection(EditorBinding binding, IReadOnlyList<long> selection, Action onCheckChanged)
        {
            // This records that values are numeric for this load. LoadStringSelection clears it.
            selectionIsNumeric = true;
            this.onCheckChanged = onCheckChanged;
            var adapter = new FilterItemAdapter();
            this.itemsList.ItemAdapter = adapter;

            FilterItem[] items = binding.GetItems().Select(x => new FilterItem(x)).ToArray();

            foreach (var item in items)
            {
                bool isSelected = selection.Contains(item.ValueAsLong);
                item.IsChecked = isSelected;
                item.PropertyChanged += this.TreeView_ItemSelectionChanged;
            }

            var root = new FilterRootItem(items);
            this.itemsList.RootItem = root;

            this.buttonPanel.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;

            this.RefreshToolbarLabel();
        }

        public IReadOnlyList<string> GetSelectedStrings() => ((FilterRootItem)this.itemsList.RootItem!).GetItems().Where(x => x.IsChecked).Select(x => x.Value).ToArray();

        public IReadOnlyList<long> GetSelectedLongs() => ((FilterRootItem)this.itemsList.RootItem!).GetItems().Where(x => x.IsChecked).Select(x => x.ValueAsLong).ToArray();

        /// <summary>
        /// Refresh toolbar label text
        /// </summary>
        private void RefreshToolbarLabel()
        {
            var allItems = ((FilterRootItem)this.itemsList.RootItem!).GetItems();
            var totalNumberOfFacilities = allItems.Count;
            var checkedItemCount = allItems.Count(item => item.IsChecked);

            string? text = null;
            bool isLabel = false;
            // This test comes before the zero test, so an empty list (0 of 0) gets the "all" text
            // rather than the empty-selection label.
            if (checkedItemCount == totalNumberOfFacilities)
            {
                text = string.Concat(StringTable.Lookup(-274385549), totalNumberOfFacilities.ToString(), StringTable.Lookup(-274358461));
            }
            else if (checkedItemCount == 0)
            {
                text = StringTable.Lookup(-274385537);
                isLabel = true;
            }
            else
            {
                bool useInvert = false;
                IEnumerable<FilterItem> checkedItems;
                var invertedCount = totalNumberOfFacilities - checkedItemCount;
                // When more than half the items are checked, the summary names the unchecked ones
                // instead. For example, with 10 items and 8 checked, invertedCount is 2, so the 2
                // unchecked names are shown in an inverted form.
                if (invertedCount < checkedItemCount)
                {
                    useInvert = true;
                    checkedItems = allItems.Where(item => !item.IsChecked);
                }
                else
                {
                    checkedItems = allItems.Where(item => item.IsChecked);
                }

                // Skip(2).Any() is true only when three or more items are being described. In that
                // case a count is shown, and one or two items are listed by name.
                if (checkedItems.Skip(2).Any())
                {
                    // The count is always the number of checked items, even when useInvert is
                    // true. The inverted suffix adds the number left unchecked.
                    var count = CountExtensions.FormatCount(checkedItemCount, StringTable.Lookup(-274352720), StringTable.Lookup(-274385558), null);
                    var inverted = useInvert ? $"{StringTable.Lookup(-274385515)}{invertedCount}{StringTable.Lookup(-274344335)}" : string.Empty;
                    text = string.Concat(count, inverted);
                }
                else
                {
                    var names = string.Join(StringTable.Lookup(-274365808), checkedItems.Select(s => s.Name));
                    text = useInvert ? string.Concat(StringTable.Lookup(-274385527), names, StringTable.Lookup(-274344335)) : names;
                }
            }

            // Only the empty-selection text is wrapped in a dimmed Label. The other summaries are
            // set as plain strings.
            this.filterButton.Content = isLabel ? new System.Windows.Controls.Label() { Content = text, Opacity = 0.85, Padding = new(0) } : text;
            // This method calls the callback every time, including when the popup closes after a
            // cancel. The callback is set by LoadStringSelection or LoadLongSelection, so one of
            // them must run before any refresh or the null-forgiving call throws.
            this.onCheckChanged!();
        }

        /// <summary>
        /// Handles <see cref="TreeListBox.ItemDefaultActionExecuting"/> event on <see cref="itemsList"/>
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event data</param>
        private void TreeView_ItemDefaultActionExecuting(object? sender, TreeListBoxItemEventArgs e)
        {
            if (e.Item is FilterItem checkItem)
            {
                // Cancelling the default action turns a double-click or Enter into a check toggle,
                // so it does not do whatever the tree list would do otherwise.
                e.Cancel = true;
                checkItem.IsChecked = !checkItem.IsChecked;
            }
        }

        /// <summary>
        /// Handles <see cref="applyButton"/> click event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Selections are accepted.  Save the current UI state to the cache so that if the popup is brought
            // up again the same checkbox state is restored
            this.currentCheckItemsUIState.Clear();
            // The applied state is captured before the popup closes, because the closed handler
            // restores from this set.
            foreach (var item in ((FilterRootItem)this.itemsList.RootItem!).GetItems())
            {
                if (item.IsChecked)
                {
                    this.currentCheckItemsUIState.Add(item);
                }
            }
            
            // Popup is done, close it
            this.filterButton.IsPopupOpen = false;
            // The popup-closed handler also refreshes the label, so the label and the callback
            // update twice on apply.
            this.RefreshToolbarLabel();
        }

        /// <summary>
        /// Handles <see cref="invertButton"/> click event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void InvertButton_Click(object? sender, RoutedEventArgs e)
        {
            foreach (var item in ((FilterRootItem)this.itemsList.RootItem!).GetItems())
            {
                // Each toggle raises PropertyChanged, so the button state is recomputed once per
                // item.
                item.IsChecked = !item.IsChecked;
            }
        }

        /// <summary>
        /// Handles <see cref="cancelButton"/> click event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void CancelButton_Click(object? sender, RoutedEventArgs e)
        {
            this.filterButton.IsPopupOpen = false;
        }

        /// <summary>
        /// Handles child <see cref="FilterItem"/> check state change
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void TreeView_ItemSelectionChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.RefreshButtonState();
        }

        /// <summary>
        /// Enables the buttons when the check state differs from the stored state
        /// </summary>
        private void RefreshButtonState()
        {
            var items = new HashSet<FilterItem>();

            foreach (var item in ((FilterRootItem)this.itemsList.RootItem!).GetItems())
            {
                if (item.IsChecked)
                {
                    items.Add(item);
                }
            }

            // The set comparison ignores order, so checking and then unchecking the same item
            // returns to "unchanged" and disables OK and Cancel again. The sets hold item
            // references, so the comparison depends on FilterItem equality.
            var isChanged = !items.SetEquals(this.currentCheckItemsUIState);
            this.cancelButton.IsEnabled = isChanged;
            this.applyButton.IsEnabled = isChanged;
        }

        /// <summary>
        /// Handles <see cref="filterButton"/> popup open event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void ToolbarButton_PopupOpening(object? sender, CancelRoutedEventArgs e)
        {
            // Store the current state so that it can be restored when the popup is closed
            // without the selection being accepted.
            this.currentCheckItemsUIState.Clear();
            // The snapshot taken on opening is the baseline that RefreshButtonState compares
            // against and that closing restores.
            foreach (var item in ((FilterRootItem)this.itemsList.RootItem!).GetItems())
            {
                if (item.IsChecked)
                {
                    this.currentCheckItemsUIState.Add(item);
                }
            }

            // OK and Cancel start disabled because nothing differs yet.
            this.RefreshButtonState();
        }

        /// <summary>
        /// Handles <see cref="filterButton"/> popup closed event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void ToolbarButton_PopupClosed(object? sender, RoutedEventArgs e)
        {
            // Restore the UI state to the state it was when the popup was opened
            foreach (var item in ((FilterRootItem)this.itemsList.RootItem!).GetItems())
            {
                // Closing the popup without OK puts back the snapshot taken on opening, and after
                // OK it puts back the snapshot taken there, so this is a no-op. The same handler
                // serves both the Cancel button and an outside click.
                item.IsChecked = this.currentCheckItemsUIState.Contains(item);
            }

            this.RefreshToolbarLabel();
        }

        /// <summary>
        /// Handles <see cref="itemsList"/> key down (specifically space bar) event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Only an unmodified Space toggles the check. Space with Shift or Ctrl goes on to the
            // tree list's own handling.
            if ((e.Key == Key.Space) && (e.KeyboardDevice.Modifiers == ModifierKeys.None))
            {
                if (this.itemsList.SelectedItem is FilterItem chkItem)
                {
                    chkItem.IsChecked = !chkItem.IsChecked;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles <see cref="toggleAllButton"/> click event
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void ToggleAllButton_Click(object sender, RoutedEventArgs e)
        {
            var allItems = ((FilterRootItem)this.itemsList.RootItem!).GetItems();

            // If every item is already checked, this clears them all. If any item is unchecked, it
            // checks them all. On an empty list, All() is true and nothing changes.
            if (allItems.All(x => x.IsChecked))
            {
                // Remove all checkmarks
                foreach (var item in allItems)
                {
                    item.IsChecked = false;
                }
            }
            else
            {
                // Check every item
                foreach (var item in allItems)
                {
                    item.IsChecked = true;
                }
            }
        }
    }
}
