/*
 * Hosts a country picker that shows a shared, categorised country tree, filtered and reshaped to a
 * chosen category depth, and keeps the chosen country codes in a current-value holder that raises
 * change notification. Each instance clones the static master tree into its own tree of node
 * models. Property-change hooks on every country node recount the checks and rebuild the selected
 * set. Changing the view depth reads the selection out of the old tree, unhooks it, builds a new
 * clone and restores the checks into it. In single-select mode the tree's selected item, not the
 * check boxes, decides the one selected code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Grids.Adorners;
using ActiproSoftware.Windows.Controls.Grids.Editors;
using ActiproSoftware.Windows.Data.Filtering;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Interaction logic for CountrySelector.xaml
    /// </summary>
    public partial class CountrySelector : INotifyPropertyChanged
    {
        // NOTE hint; we have to reconstruct tree when we change hierarchy/depth since it's difficult programmatically copy TreeListViewNode-structure
        private static readonly CountrySelectorCountryCategoryTreeNodeModel _originalTerritoryTree = new CountrySelectorCountryCategoryTreeNodeModel(SharedCountryInfo.CategorizedCountryTree);

        private readonly Subject<Unit> _updateViewModelColumns = new Subject<Unit>();
        private const double _treeIndentation = 20;
        private const double _treeIndentationWhenFlat = 0;

        private bool _singleSelectMode;
        private bool _componentsInited;
        private CountrySelectorCountryCategoryTreeNodeModel _currentTerritoryTree;
        private CategoryDepth _currentCategoryDepth;
        private bool _isResettingChecked;
        /// <summary>
        /// Holds the current selection: the checked codes in multi-select mode, or zero or one code
        /// in single-select mode.
        /// </summary>
        private MutableCurrentValue<ISet<string>> _selectedCountryCodesValue = new MutableCurrentValue<ISet<string>>(new HashSet<string>());
        private DataFilter _currentDataFilter;
        /// <summary>
        /// Set while ChangeView syncs the view list box, so the selection handler it triggers does
        /// not rebuild the tree again.
        /// </summary>
        private bool _programmaticallyChangingListBoxView;

        public CountrySelector()
        {
            // The tree must exist before the hooks are attached and before it is handed to the
            // control as its root.
            MakeTerritoryTree(CategoryDepth.TwoLevels);
            VisitCountries(_currentTerritoryTree, c => c.PropertyChanged += CheckedItemOnPropertyChanged);
            AttachPropertyChangedToCountryChecks(_currentTerritoryTree);

            InitializeComponent();

            treeListCountries.SetConsistentTheme();  // NOTE hint; TreeListView-"bugfix"-workaround #1

            // NOTE hint; TreeListView-"bugfix"-workaround #2
            _componentsInited = true; // This is used for bugfixing TreeListView, it has buggy behavior otherwise
            treeListCountries.ItemAdapter = new ItemAdapter();
            treeListCountries.RootItem = _currentTerritoryTree;
            treeListCountries.IsRootItemVisible = false; // NOTE hint; for bugfix in country-selector
        }

        public bool SingleSelectMode
        {
            get { return _singleSelectMode; }
            // Turning single-select on switches the tree to single selection and hides the include
            // column; turning it off switches the tree back to extended selection.
            set
            {
                if (_singleSelectMode != value)
                {
                    _singleSelectMode = value;
                    if (_singleSelectMode)
                    {
                        treeListCountries.SelectionMode = SelectionMode.Single;
                        columnInclude.IsVisible = false;
                    }
                    else
                    {
                        treeListCountries.SelectionMode = SelectionMode.Extended;
                    }
                }
            }
        }

        public CurrentValue<ISet<string>> SelectedCountryCodesCurrentValue => _selectedCountryCodesValue.CurrentValue;

        public ISet<string> SelectedCountryCodes
        {
            // Returns a copy, so callers changing it do not touch the stored selection.
            get { return new HashSet<string>(_selectedCountryCodesValue.Value); }
            set { SelectCountries(value); }
        }

        /// <summary>
        /// Rebuilds the selected set from the current tree and publishes it. With
        /// removeCheckedItemHook set, it also unhooks every country on the same pass, which
        /// ChangeView uses before throwing the tree away.
        /// </summary>
        private void ReconstructSelectedCountries(bool removeCheckedItemHook = false)
        {
            var checkedCountries = new HashSet<string>();
            string singleSelectValue = null;

            VisitCountries(_currentTerritoryTree, c =>
            {
                if (removeCheckedItemHook)
                    c.PropertyChanged -= CheckedItemOnPropertyChanged;

                if (_singleSelectMode)
                {
                    // Single-select compares by reference against the tree's selected item, so
                    // only a node of the current tree can match.
                    if (c == treeListCountries.SelectedItem)
                        singleSelectValue = c.CountryCode;
                }
                else
                {
                    if (c.IsChecked)
                        checkedCountries.Add(c.CountryCode);
                }
            });

            _selectedCountryCodesValue.Value = _singleSelectMode ? (singleSelectValue != null ? new HashSet<string>(new[] { singleSelectValue }) : new HashSet<string>()) : checkedCountries;

            OnPropertyChanged(nameof(SelectedCountryCodes));
        }

        private void SelectCountries(ISet<string> countryCodes, bool addCheckedItemHook = false)
        {
            // While this flag is set, each IsChecked change only refreshes the count text and does
            // not rebuild the set on every country.
            _isResettingChecked = true;

            VisitCountries(_currentTerritoryTree, c =>
            {
                // This way we make the hooking quicker (we know we hook from the actual filled tree and not a reinitiated one with SelectCountries())
                if (addCheckedItemHook)
                    c.PropertyChanged += CheckedItemOnPropertyChanged;

                c.IsChecked = countryCodes.Contains(c.CountryCode);
            });

            _isResettingChecked = false;

            _selectedCountryCodesValue.Value = countryCodes;

            OnPropertyChanged(nameof(SelectedCountryCodes));
        }

        private void UpdateViewModelColumns()
        {
            _updateViewModelColumns.OnNext(Unit.Default);
        }

        /// <summary>
        /// Runs on any property change of any hooked country. It updates the status text, then
        /// rebuilds the selection unless a bulk update is under way. Example: three checked
        /// countries in multi-select gives "3 countries selected".
        /// </summary>
        private void CheckedItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int count = 0;
            if (_singleSelectMode)
            {
                count = treeListCountries.SelectedItem == null ? 0 : 1;
            }
            else
            {
                // Counts by walking the whole tree, so the text stays correct no matter which node
                // raised the event.
                VisitCountries(_currentTerritoryTree, c => count += c.IsChecked ? 1 : 0);
            }

            textCountryCount.Text = _singleSelectMode ? (count == 0 ? "No region selected" : "Region selected")
                : (count == 0 ? "No countries selected" : count == 1 ? "One country selected" : count + " countries selected");

            // Bulk updates (SelectCountries, space toggle) publish the selection themselves once
            // they finish.
            if (_isResettingChecked)
                return;

            ReconstructSelectedCountries();
        }

        /// <summary>
        /// Depth-first walk. The optional category action runs on each category before its
        /// children; countries are passed to onCountry in child order at every level.
        /// </summary>
        private void VisitCountries(CountrySelectorCountryCategoryTreeNodeModel categoryTreeNodeModel, Action<CountrySelectorCountryTreeNodeModel> onCountry, Action<CountrySelectorCountryCategoryTreeNodeModel> onCountryCategoryAction = null)
        {
            if (onCountryCategoryAction != null)
                onCountryCategoryAction(categoryTreeNodeModel);

            foreach (var child in categoryTreeNodeModel.Children)
            {
                var nextTreeNodeModel = child as CountrySelectorCountryCategoryTreeNodeModel;
                if (nextTreeNodeModel != null)
                    VisitCountries(nextTreeNodeModel, onCountry, onCountryCategoryAction);

                var isCountry = child as CountrySelectorCountryTreeNodeModel;
                if (isCountry != null)
                    onCountry(isCountry);
            }
        }

        private void AttachPropertyChangedToCountryChecks(CountrySelectorCountryCategoryTreeNodeModel categoryTreeNodeModel)
        {
            foreach (var child in categoryTreeNodeModel.Children)
            {
                var nextTreeNodeModel = child as CountrySelectorCountryCategoryTreeNodeModel;
                if (nextTreeNodeModel != null)
                    AttachPropertyChangedToCountryChecks(nextTreeNodeModel);

                var isCountry = child as CountrySelectorCountryTreeNodeModel;
                if (isCountry != null)
                    isCountry.PropertyChanged += CheckedItemOnPropertyChanged;
            }
        }

        /// <summary>
        /// Replaces the current tree with a fresh clone of the master tree at the given depth. It
        /// does not move hooks or checks; ChangeView does that around this call.
        /// </summary>
        public void MakeTerritoryTree(CategoryDepth depth)
        {
            _currentCategoryDepth = depth;
            var originalTerritoryTree = _originalTerritoryTree;
            var newTerritoryTree = MakeTerritorySubtree(originalTerritoryTree, depth);
            _currentTerritoryTree = newTerritoryTree;

            UpdateViewModelColumns();
        }


        /// <summary>
        /// The root category is always kept, whatever the depth; only the categories below it may
        /// be dissolved.
        /// </summary>
        private CountrySelectorCountryCategoryTreeNodeModel MakeTerritorySubtree(CountrySelectorCountryCategoryTreeNodeModel originalTerritory, CategoryDepth depth)
        {
            var childClones = MakeTerritoryClonesOfChildren(originalTerritory, depth);
            var newTerritorySubtree = new CountrySelectorCountryCategoryTreeNodeModel(originalTerritory.CategoryName, originalTerritory.KeepWhenDepth, childClones);
            return newTerritorySubtree;
        }

        private TreeNodeModelBase[] MakeTerritoryClonesOfChildren(CountrySelectorCountryCategoryTreeNodeModel categoryTreeNodeModel, CategoryDepth depth)
        {
            // A dissolved category returns several nodes, hence SelectMany. Sorting happens after
            // that splicing, so countries lifted out of different categories are merged into one
            // list ordered by FullName.
            var cloneChildrenSorted = categoryTreeNodeModel.Children.SelectMany(x => MakeTerritoryGetClone(x, depth)).OrderBy(m => m.FullName).ToArray();
            return cloneChildrenSorted;
        }

        /// <summary>
        /// Countries are copied one for one. A category is dropped and its children lifted into the
        /// parent when the requested depth is below its KeepWhenDepth. Example: at
        /// CategoryDepth.Flat every category with a higher KeepWhenDepth disappears, leaving a list
        /// of countries under the root.
        /// </summary>
        private TreeNodeModelBase[] MakeTerritoryGetClone(TreeNodeModelBase treeNodeModelBase, CategoryDepth depth)
        {
            var originalCountry = treeNodeModelBase as CountrySelectorCountryTreeNodeModel;
            if (originalCountry != null)
                return new TreeNodeModelBase[] { new CountrySelectorCountryTreeNodeModel(originalCountry) };

            var originalCategory = treeNodeModelBase as CountrySelectorCountryCategoryTreeNodeModel;
            if (originalCategory != null)
            {
                // Compare enumeration level (value).  The higher the level-requirement, the lower value.
                if (depth < originalCategory.KeepWhenDepth)
                    return MakeTerritoryClonesOfChildren(originalCategory, depth);

                return new TreeNodeModelBase[] { new CountrySelectorCountryCategoryTreeNodeModel(originalCategory.CategoryName,
                    originalCategory.KeepWhenDepth, MakeTerritoryClonesOfChildren(originalCategory, depth).ToArray()) };
            }

            // Child nodes of any other type are left out of the clone.
            return new TreeNodeModelBase[0];
        }

        private void textFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // One DataFilter is created lazily and reused, with only its Value changed. Text that
            // is empty or only whitespace clears the filter and turns filtering off.
            var text = textFilter.Text.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (_currentDataFilter == null)
                    _currentDataFilter = new DataFilter()
                    {
                        Operation = StringFilterOperation.Contains,
                        IsEnabled = true,
                    };

                _currentDataFilter.Value = text;

                treeListCountries.DataFilter = _currentDataFilter;
                treeListCountries.IsFilterActive = true;
            }
            else
            {
                treeListCountries.DataFilter = null;
                treeListCountries.IsFilterActive = false;
            }
        }

        /// <summary>
        /// Space toggles the checks of all selected countries in multi-select mode; selected
        /// categories are ignored.
        /// </summary>
        private void SpaceToToggleCheck(KeyEventArgs e)
        {
            if (e.Key == Key.Space && !_singleSelectMode)
            {
                var selectedCountries = treeListCountries.SelectedItems.OfType<CountrySelectorCountryTreeNodeModel>().ToArray();
                // The key is marked handled even when no country is selected, so the control does
                // not also act on the space.
                e.Handled = true;
                if (!selectedCountries.Any())
                    return;

                // If every selected country is already checked, all are unchecked; otherwise all
                // are checked. Example: two of three checked gives all three checked.
                var state = !selectedCountries.All(c => c.IsChecked); // NOTE hint; the same as TreeCheckBoxHelper state-definition
                // The checks change with the per-item rebuild held off, then the selection is
                // rebuilt once.
                _isResettingChecked = true;

                foreach (var countryCheck in selectedCountries)
                    countryCheck.IsChecked = state;

                _isResettingChecked = false;

                ReconstructSelectedCountries();
            }
        }

        private void treeListCountries_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SpaceToToggleCheck(e);
        }

        private void ListBoxViewAs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_componentsInited)
                return;

            if (_programmaticallyChangingListBoxView)
                return;

            // A tag other than "Flat" or "One level" falls back to two levels; a missing item or
            // tag leaves the view unchanged.
            var depth = CategoryDepth.TwoLevels;
            var item = listBoxViewAs.SelectedItem as ListBoxItem;
            if (item == null)
                return;

            var tag = item.Tag as string;
            if (tag == null)
                return;

            if (tag == "Flat")
                depth = CategoryDepth.Flat;
            else if (tag == "One level")
                depth = CategoryDepth.OneLevel;

            ChangeView(depth);
        }

        /// <summary>
        /// The order of steps matters. The selection is captured and the old tree unhooked before
        /// the new tree replaces it. The list box is synced under a guard, then the checks are
        /// restored into the new tree, which is hooked before it is shown.
        /// </summary>
        private void ChangeView(CategoryDepth depth)
        {
            // NOTE hint; Remove listeners and maintain checked countries when rebuilding the tree
            ReconstructSelectedCountries(true);
            var countries = _selectedCountryCodesValue.Value;

            MakeTerritoryTree(depth);

            // NOTE hint; No event triggering of UpdatedModelColumns in this assignment!
            // NOTE hint; _programmaticallyChangingListBoxView is here to fix behavior that is troublingly small
            //            (it would create a new territory-tree together with loosing countries from the previous one; even when in the same "viewstate"-depth)
            _programmaticallyChangingListBoxView = true;
            var tag = depth == CategoryDepth.Flat ? "Flat" : depth == CategoryDepth.OneLevel ? "One level" : "Two levels";
            listBoxViewAs.SelectedItem = listBoxViewAs.SelectedItems.OfType<ListBoxItem>().FirstOrDefault(lbi => tag == (lbi.Tag as string));
            _programmaticallyChangingListBoxView = false;

            SelectCountries(countries, true);
            treeListCountries.RootItem = _currentTerritoryTree;
            // A depth of zero is treated as the flat view and gets no indentation.
            treeListCountries.IndentIncrement = depth == 0 ? _treeIndentationWhenFlat : _treeIndentation;
            treeListCountries.TopLevelIndent = depth == 0 ? _treeIndentationWhenFlat : _treeIndentation;
        }

        /// <summary>
        /// Raised only in single-select mode, on a double click while a country (not a category) is
        /// selected.
        /// </summary>
        public event Action CountryDoubleClickSingleSelectMode;

        private void treeListCountries_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        // NOTE hint; INotifyPropertyChanged-interface
        #region INotifyPropertyChanged-members
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local means an unsubscribe between the check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// In single-select mode the tree's selection is the value, so each selection change
        /// republishes it.
        /// </summary>
        private void TreeListCountries_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_singleSelectMode)
                ReconstructSelectedCountries();
        }

        private void TreeListCountries_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!_singleSelectMode)
                return;

            var country = treeListCountries.SelectedItem as CountrySelectorCountryTreeNodeModel;
            if (country != null && CountryDoubleClickSingleSelectMode != null)
                CountryDoubleClickSingleSelectMode();
        }

        /// <summary>
        /// Puts the stored single code back into the tree's selection, for example after the tree
        /// has been rebuilt. If no country in the current tree has that code, the selection is
        /// cleared. If several match, the last one visited wins.
        /// </summary>
        public void ReselectCountryCode()
        {
            if (_singleSelectMode)
            {
                var selectCode = _selectedCountryCodesValue.Value.FirstOrDefault();
                if (selectCode == null)
                {
                    treeListCountries.SelectedItem = null;
                    return;
                }

                CountrySelectorCountryTreeNodeModel toSelect = null;
                Action<CountrySelectorCountryTreeNodeModel> onCountry = country => { if (country.CountryCode == selectCode) toSelect = country; };
                VisitCountries(_currentTerritoryTree, onCountry);
                treeListCountries.SelectedItem = toSelect;
            }
        }

        /// <summary>
        /// Tells the tree control how to read the node models: categories expand into their
        /// Children, countries are leaves, and both are found by their FullName when searching.
        /// </summary>
        private class ItemAdapter : ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemAdapter
        {
            public override System.Collections.IEnumerable GetChildren(ActiproSoftware.Windows.Controls.Grids.TreeListBox ownerControl, object item)
            {
                if (item is CountrySelectorCountryCategoryTreeNodeModel)
                    return ((CountrySelectorCountryCategoryTreeNodeModel)item).Children;
                return null;
            }

            public override bool CanHaveChildren(ActiproSoftware.Windows.Controls.Grids.TreeListBox ownerControl, object item)
            {
                return item is CountrySelectorCountryCategoryTreeNodeModel;
            }

            public override string GetSearchText(ActiproSoftware.Windows.Controls.Grids.TreeListBox ownerControl, object item)
            {
                if (item is CountrySelectorCountryTreeNodeModel)
                    return ((CountrySelectorCountryTreeNodeModel)item).FullName;
                if (item is CountrySelectorCountryCategoryTreeNodeModel)
                    return ((CountrySelectorCountryCategoryTreeNodeModel)item).FullName;
                
                return null;
            }
        }
    }
}
