/*
 * A WPF user control that shows a tree of locations built from one shared root region and lets the
 * user pick country codes. In extended mode the picks are the checked leaves; in single mode the
 * pick is the tree's selected leaf. For each grouping, the tree is rebuilt from the static
 * template by dropping categories that rank above the grouping and lifting their children into the
 * parent. Leaf property changes, tree selection and the Space key all lead to
 * SelectOrUnselect(bool), which recomputes the set held in selectedCountryCodes. Across a rebuild,
 * ApplyListByDomain carries the selection over by detaching leaf handlers, reloading, restoring
 * check states and attaching the handlers again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Interaction logic for CountryListControl.xaml
    /// </summary>
    public sealed partial class CountryPicker : UserControl, IActivatableView, INotifyPropertyChanged
    {
        /// <summary>
        /// Compared against ListBoxItem.Tag in ListBox_SelectionChanged, and used by
        /// ApplyListByDomain to find the list box item that matches a grouping.
        /// </summary>
        internal static readonly string NoGroupingTag = StringTable.Lookup(-274387336);
        internal static readonly string ShallowGroupingTag = StringTable.Lookup(-274387355);
        internal static readonly string FullGroupingTag = StringTable.Lookup(-274387308);

        /// <summary>
        /// Static template shared by every instance and never shown itself; MakeViewfulCategory
        /// builds new LocationNode and LeafItem objects from it for each instance and grouping.
        /// </summary>
        private static readonly LocationNode root = new LocationNode(CountryLookup.GetRootRegion());

        private bool singleSelectMode;
        private bool showGroupBy;
        /// <summary>
        /// PostRefreshOperation pushes a Unit through this subject on every ReloadTree.
        /// </summary>
        private Subject<Unit> refreshOperationInvokesSubject = new Subject<Unit>();

        private LocationNode rootItem;
        private CountryGrouping grouping;
        /// <summary>
        /// True while ApplyListByDomain sets ListBox.SelectedItem itself, so
        /// ListBox_SelectionChanged ignores that change instead of reloading the tree a second
        /// time.
        /// </summary>
        private bool filterByExpanded;
        private readonly MutableCurrentValue<ISet<string>> selectedCountryCodes = new MutableCurrentValue<ISet<string>>(new HashSet<string>(), null);
        private SearchTextFilter filter;
        /// <summary>
        /// Set while code changes many IsChecked values at once, so
        /// CountryListControl_PropertyChanged only refreshes the status text and the caller
        /// recomputes the selection once afterwards.
        /// </summary>
        private bool suppressSelectionChangedInOperation;

        /// <summary>
        /// Null until the first ApplyListByDomain; OnActivated uses it to detect the first
        /// activation, and ApplyListByDomain uses it to decide whether handlers must be detached
        /// from the old tree.
        /// </summary>
        private CountryGrouping? currentViewAs;

        public CountryPicker()
        {
            // Runs before InitializeComponent so that rootItem exists when it is assigned to
            // treeList below; leaf handlers are not attached here but in OnActivated.
            this.ReloadTree(CountryGrouping.Full);
            this.InitializeComponent();
            this.showGroupBy = true;
            this.treeList.ItemAdapter = new CountryTreeAdapter();
            this.treeList.RootItem = this.rootItem;
            this.treeList.IsRootItemVisible = false;
            this.WhenActivated(this.OnActivated);
        }

        /// <summary>
        /// エントリーがダブルクリックされたときに発生します。
        /// </summary>
        public event Action ItemActivated;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ツリーを単一選択にするかどうかを取得または設定します。
        /// </summary>
        public bool SingleSelectMode
        {
            get => this.singleSelectMode;
            set
            {
                if (this.singleSelectMode == value)
                {
                    return;
                }

                // Single mode hides the check box column because the selection then comes from
                // treeList.SelectedItem rather than from IsChecked.
                this.singleSelectMode = value;
                if (this.singleSelectMode)
                {
                    this.treeList.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                    this.CheckBoxColumn.IsVisible = false;
                }
                else
                {
                    this.treeList.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                }
            }
        }

        /// <summary>
        /// 選択中の国コード一覧の現在値を取得します。
        /// </summary>
        public ICurrentValue<ISet<string>> SelectedCountryCodesCurrentValue => this.selectedCountryCodes.CurrentValue;

        /// <summary>
        /// 選択中の国コード一覧を示す ISet を取得または設定します。
        /// </summary>
        public ISet<string> SelectedCountryCodes
        {
            // Returns a new HashSet on each read, so callers can change the result without
            // affecting the stored set; the setter checks matching leaves and hands the given set
            // itself to Update.
            get => new HashSet<string>(this.selectedCountryCodes.Value);
            set => this.SelectOrUnselect(value, false);
        }

        private void PostRefreshOperation()
        {
            this.refreshOperationInvokesSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Rebuilds rootItem from the static template for the grouping; it does not assign the new
        /// root to treeList or attach handlers, which ApplyListByDomain does afterwards.
        /// </summary>
        public void ReloadTree(CountryGrouping grouping)
        {
            this.grouping = grouping;
            this.rootItem = this.MakeViewfulCategory(root, grouping);
            this.PostRefreshOperation();
        }

        /// <summary>
        /// Reads the selection back from the tree: in single mode the one leaf that is
        /// treeList.SelectedItem (or an empty set if none), otherwise every checked leaf. Example:
        /// with JP checked, US unchecked and FR checked, the set becomes {JP, FR}. With
        /// unsubscribeChanges it also detaches the leaf handlers in the same walk, which is done
        /// just before the tree is replaced.
        /// </summary>
        private void SelectOrUnselect(bool unsubscribeChanges)
        {
            string onlySelectionCountryCode = null;
            var checkedCountryCodes = new HashSet<string>();
            this.IterateCategoryCheckBox(this.rootItem, checkBox =>
            {
                if (unsubscribeChanges)
                {
                    checkBox.PropertyChanged -= this.CountryListControl_PropertyChanged;
                }

                if (this.singleSelectMode)
                {
                    if (ReferenceEquals(checkBox, this.treeList.SelectedItem))
                    {
                        onlySelectionCountryCode = checkBox.CountryCode;
                    }
                }
                else if (checkBox.IsChecked)
                {
                    checkedCountryCodes.Add(checkBox.CountryCode);
                }
            }, null);

            if (this.singleSelectMode)
            {
                this.selectedCountryCodes.Update(onlySelectionCountryCode is null ? new HashSet<string>() : new HashSet<string> { onlySelectionCountryCode });
            }
            else
            {
                this.selectedCountryCodes.Update(checkedCountryCodes);
            }

            this.RaisePropertyChanged("SelectedAnyDomainInvokes");
        }

        /// <summary>
        /// Pushes a set into the tree: each leaf's IsChecked becomes whether its code is in values.
        /// The suppress flag stops each check change from triggering a full recompute, and the
        /// given set is then published once. With subscribeChanges, handlers are attached in the
        /// same walk.
        /// </summary>
        private void SelectOrUnselect(ISet<string> values, bool subscribeChanges)
        {
            this.suppressSelectionChangedInOperation = true;
            this.IterateCategoryCheckBox(this.rootItem, checkBox =>
            {
                if (subscribeChanges)
                {
                    checkBox.PropertyChanged += this.CountryListControl_PropertyChanged;
                }

                checkBox.IsChecked = values.Contains(checkBox.CountryCode);
            }, null);
            this.suppressSelectionChangedInOperation = false;
            this.selectedCountryCodes.Update(values);
            this.RaisePropertyChanged("SelectedAnyDomainInvokes");
        }

        /// <summary>
        /// Handles any property change on a leaf. The count comes from SelectedItem (0 or 1) in
        /// single mode, or from a walk over the whole tree counting checked leaves; for example, 3
        /// checked leaves give "3個のドメインを選択済み".
        /// </summary>
        private void CountryListControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var selectedCountCount = 0;
            if (this.singleSelectMode)
            {
                selectedCountCount = this.treeList.SelectedItem is null ? 0 : 1;
            }
            else
            {
                this.IterateCategoryCheckBox(this.rootItem, checkBox => selectedCountCount += checkBox.IsChecked ? 1 : 0, null);
            }

            this.statusText.Text = this.singleSelectMode ? selectedCountCount == 0 ? "ドメインを選択:" : $"ドメインを選択済み" :
                selectedCountCount == 0 ? "ドメインを選択してください" :
                selectedCountCount == 1 ? "1つのドメインを選択" :
                $"{selectedCountCount}個のドメインを選択済み";

            // The status text above is still refreshed during bulk changes, but the selection set
            // is left for the caller to recompute once at the end.
            if (this.suppressSelectionChangedInOperation)
            {
                return;
            }

            this.SelectOrUnselect(false);
        }

        /// <summary>
        /// Depth-first walk: categoryAction runs on a category before its children, and action runs
        /// on every LeafItem at any depth.
        /// </summary>
        private void IterateCategoryCheckBox(LocationNode category, Action<LeafItem> action, Action<LocationNode> categoryAction)
        {
            categoryAction?.Invoke(category);
            foreach (var child in category.Children)
            {
                if (child is LocationNode childCategory)
                {
                    this.IterateCategoryCheckBox(childCategory, action, categoryAction);
                }

                if (child is LeafItem checkBox)
                {
                    action(checkBox);
                }
            }
        }

        /// <summary>
        /// Attaches the change handler to every leaf at any depth; each call adds the handler
        /// again, because += does not check for an existing subscription.
        /// </summary>
        private void IterateLeaveNodeCategoryCheckBox(LocationNode category)
        {
            foreach (var child in category.Children)
            {
                if (child is LocationNode childCategory)
                {
                    this.IterateLeaveNodeCategoryCheckBox(childCategory);
                }

                if (child is LeafItem checkBox)
                {
                    checkBox.PropertyChanged += this.CountryListControl_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The given node itself is always kept, with its name and KeepWhenDepth, whatever the
        /// grouping; only its descendants are rearranged.
        /// </summary>
        private LocationNode MakeViewfulCategory(LocationNode category, CountryGrouping viewAs)
        {
            var children = this.MakeViewfulCategoryChildren(category, viewAs);
            return new LocationNode(category.CategoryName, category.KeepWhenDepth, children);
        }

        private TreeItemBase[] MakeViewfulCategoryChildren(LocationNode category, CountryGrouping viewAs)
        {
            // Sorting happens after flattening, so items lifted out of dropped categories are
            // ordered by FullName together with their new siblings.
            return category.Children.SelectMany(x => this.ArrangeChild(x, viewAs)).OrderBy(x => x.FullName).ToArray();
        }

        private TreeItemBase[] ArrangeChild(TreeItemBase item, CountryGrouping viewAs)
        {
            if (item is LeafItem checkBox)
            {
                return new TreeItemBase[] { new LeafItem(checkBox) };
            }
            if (item is LocationNode category)
            {
                // Enum CompareTo compares underlying values. For example, with viewAs at 0 and
                // KeepWhenDepth at 1 the result is negative, so the category is dropped and its
                // rearranged children are spliced into the parent; otherwise a new node keeps it.
                if (viewAs.CompareTo(category.KeepWhenDepth) < 0)
                {
                    return this.MakeViewfulCategoryChildren(category, viewAs);
                }
                else
                {
                    return new TreeItemBase[] { new LocationNode(category.CategoryName, category.KeepWhenDepth, this.MakeViewfulCategoryChildren(category, viewAs).ToArray()) };
                }
            }
            // Any other kind of item is left out of the rebuilt tree.
            return Array.Empty<TreeItemBase>();
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace-only text clears the filter. Otherwise one reused case-sensitive
            // "contains" filter is matched against the adapter's GetSearchText, which is FullName.
            var text = this.FilterTextBox.Text.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                this.filter ??= new SearchTextFilter { Operation = StringFilterOperation.Contains, IsCaseSensitive = true };
                this.filter.Value = text;
                this.treeList.DataFilter = this.filter;
                this.treeList.IsFilterActive = true;
            }
            else
            {
                this.treeList.DataFilter = null;
                this.treeList.IsFilterActive = false;
            }
        }

        /// <summary>
        /// In extended mode, Space toggles all selected leaves together: if any is unchecked all
        /// become checked, and if all are checked all become unchecked. Example: with two leaves
        /// selected and one of them checked, both end up checked. Category rows are ignored, and
        /// the key is marked handled even when no leaf is selected.
        /// </summary>
        private void HandleTreeListKey(KeyEventArgs e)
        {
            if (e.Key == Key.Space && !this.singleSelectMode)
            {
                var selectedCountries = this.treeList.SelectedItems.OfType<LeafItem>().ToArray();
                e.Handled = true;

                if (!selectedCountries.Any())
                {
                    return;
                }

                var someOrNoCheckedAny = !selectedCountries.All(x => x.IsChecked);
                this.suppressSelectionChangedInOperation = true;
                foreach (var country in selectedCountries)
                {
                    country.IsChecked = someOrNoCheckedAny;
                }
                this.suppressSelectionChangedInOperation = false;
                this.SelectOrUnselect(false);
            }
        }

        private void TreeListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.HandleTreeListKey(e);
        }

        private void TreeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In extended mode the selection is tracked by check boxes, so a change of the tree's
            // selected item only matters in single mode.
            if (this.singleSelectMode)
            {
                this.SelectOrUnselect(false);
            }
        }

        private void TreeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ItemActivated fires only in single mode and only when a leaf, not a category, is
            // selected.
            if (!this.singleSelectMode)
            {
                return;
            }

            if (this.treeList.SelectedItem is LeafItem)
            {
                this.ItemActivated?.Invoke();
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.showGroupBy)
            {
                return;
            }

            if (this.filterByExpanded)
            {
                return;
            }

            // Any tag other than the two compared below falls back to Full; nothing is reloaded
            // when group-by is hidden or when ApplyListByDomain is setting the selection itself.
            var viewAs = CountryGrouping.Full;
            var selectedItem = this.ListBox.SelectedItem as ListBoxItem;
            if (selectedItem is null)
            {
                return;
            }
            var stringValue = selectedItem.Tag as string;
            if (stringValue is null)
            {
                return;
            }
            if (stringValue == NoGroupingTag)
            {
                viewAs = CountryGrouping.None;
            }
            else if (stringValue == ShallowGroupingTag)
            {
                viewAs = CountryGrouping.Shallow;
            }

            this.ApplyListByDomain(viewAs);
        }

        private void ApplyListByDomain(CountryGrouping viewAs)
        {
            // On the first call, handlers were never attached to the tree built in the
            // constructor, so this detach-and-recompute pass is skipped.
            if (this.currentViewAs is not null)
            {
                this.SelectOrUnselect(true);
            }

            // Captured after the recompute above, so the selection read from the old tree survives
            // the rebuild.
            var previousSelectedCountryCodes = this.selectedCountryCodes.Value;
            this.ReloadTree(viewAs);

            this.filterByExpanded = true;
            string tag;
            switch (viewAs)
            {
                case CountryGrouping.Shallow:
                    tag = ShallowGroupingTag;
                    break;
                case CountryGrouping.None:
                    tag = NoGroupingTag;
                    break;
                default:
                    tag = FullGroupingTag;
                    break;
            }
            // Setting the selection re-enters ListBox_SelectionChanged, which filterByExpanded
            // turns into a no-op; if no item carries the tag, FirstOrDefault clears the selection.
            this.ListBox.SelectedItem = this.ListBox.Items.OfType<ListBoxItem>().FirstOrDefault(item => tag == item.Tag as string);
            this.filterByExpanded = false;

            // Restores the check states on the new leaves before the tree is shown.
            this.SelectOrUnselect(previousSelectedCountryCodes, true);
            this.treeList.RootItem = this.rootItem;
            // The None grouping is shown as a flat list with no indentation; the other groupings
            // indent 20 per level.
            this.treeList.IndentIncrement = viewAs == CountryGrouping.None ? 0 : 20;
            this.treeList.TopLevelIndent = viewAs == CountryGrouping.None ? 0 : 20;

            this.IterateLeaveNodeCategoryCheckBox(this.rootItem);
            this.currentViewAs = viewAs;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Single mode only: selects in the tree the leaf whose code is the first one enumerated
        /// from the set. If several leaves share that code the last one found wins, and if none
        /// match, found stays null and the selection is cleared.
        /// </summary>
        public void SelectFirstSelectedCode()
        {
            if (!this.singleSelectMode)
            {
                return;
            }

            var targetCode = this.selectedCountryCodes.Value.FirstOrDefault();
            if (targetCode is null)
            {
                this.treeList.SelectedItem = null;
                return;
            }

            LeafItem found = null;
            this.IterateCategoryCheckBox(this.rootItem, checkBox =>
            {
                if (checkBox.CountryCode == targetCode)
                {
                    found = checkBox;
                }
            }, null);
            this.treeList.SelectedItem = found;
        }

        private void OnActivated(CompositeDisposable disposableRegistration)
        {
            // Builds and hooks the tree only on the first activation; later activations reuse the
            // tree and attach again the handlers removed on deactivation.
            if (this.currentViewAs is null)
            {
                this.ApplyListByDomain(CountryGrouping.Full);
            }
            else
            {
                this.IterateLeaveNodeCategoryCheckBox(this.rootItem);
            }

            // On deactivation, detaches the leaf handler from whichever tree is current at that
            // moment.
            disposableRegistration.Add(Disposable.Create(() =>
            {
                if (this.rootItem is not null)
                {
                    this.IterateCategoryCheckBox(this.rootItem, checkBox => checkBox.PropertyChanged -= this.CountryListControl_PropertyChanged, null);
                }
            }));
        }

        /// <summary>
        /// Tells TreeListBox how to walk the model: a LocationNode exposes its Children, a leaf has
        /// none, and both kinds are searched by FullName for the text filter.
        /// </summary>
        private sealed class CountryTreeAdapter : TreeListBoxItemAdapter
        {
            public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
            {
                if (item is LocationNode category)
                {
                    return category.Children;
                }
                return null;
            }

            public override bool CanHaveChildren(TreeListBox ownerControl, object item)
            {
                return item is LocationNode;
            }

            public override string GetSearchText(TreeListBox ownerControl, object item)
            {
                if (item is LeafItem country)
                {
                    return country.FullName;
                }
                if (item is LocationNode category)
                {
                    return category.FullName;
                }
                return null;
            }
        }
    }
}
