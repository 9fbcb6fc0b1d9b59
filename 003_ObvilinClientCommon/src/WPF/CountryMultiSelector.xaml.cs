using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using ActiproSoftware.Windows.Themes;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.WPF
{
    public partial class CountryMultiSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// Indent sizes given to both tree lists by ChangeView: 12 per nested level and 20 for
        /// top-level items in tree views, and 0 for both in the flat view so the list has no
        /// indentation.
        /// </summary>
        const double _treeIndentation = 12d;
        const double _treeIndentationTopLevel = 20d;
        const double _treeIndentationWhenFlat = 0d;

        /// <summary>
        /// Source tree shared by every instance and not itself given to the lists;
        /// MakeTerritoryTree builds each list's tree from it with new country nodes, so handlers
        /// one instance adds to its nodes are not on the static tree's nodes.
        /// </summary>
        static readonly CountryMultiSelectorCountryCategoryTreeNodeModel
            _originalTerritoryTree = new CountryMultiSelectorCountryCategoryTreeNodeModel(SharedCountryInfo.CategorizedCountryTree);

        /// <summary>
        /// Order matters here: the filters exist before the trees, the trees and their handlers
        /// exist before InitializeComponent, and _componentsInited is set only after the controls
        /// are themed, so SyncUpViewAs ignores view-as selection events raised earlier.
        /// </summary>
        public CountryMultiSelector()
        {
            // Text filter for the available list, matching items whose text contains the typed
            // string; the chosen list's SelectionFilter wraps this same instance, so both lists
            // use one filter text.
            _currentDataFilter = new MultiSelectorDataFilter { Operation = StringFilterOperation.Contains, IsEnabled = true };
            _chosenSelectionFilter = new SelectionFilter(_currentDataFilter);

            // Builds an initial two-level tree so the node models exist before hooking;
            // SyncUpViewAs at the end may rebuild them for whatever view the list box starts on.
            MakeTerritoryTree(MultiSelectorCategoryDepth.TwoLevels);

            // Hooks check changes on the available tree's countries; the chosen tree holds the
            // same country objects, so checks made in either list arrive at the same handler.
            VisitCountries(_currentTerritoryTreeAvailable,
                c => { c.PropertyChanged += CheckedItemOnPropertyChanged; });

            AttachPropertyChangedToCountryChecks(_currentTerritoryTreeAvailable);
            InitializeComponent();

            // Make controls look consistent with the theme.
            listBoxViewAs.SetConsistentTheme();
            treeListCountriesAvailable.SetConsistentTheme();
            treeListCountriesChosen.SetConsistentTheme();
            ThemeManager.SetTheme(listBoxViewAs, ThemeName.Office2010Silver.ToString());

            _componentsInited = true;

            // The chosen list gets an adapter plus the SelectionFilter, made active and enabled
            // here, so it shows only checked countries from the start.
            _chosenItemAdapter = new ItemAdapter(showOnlyChecked: true);
            treeListCountriesChosen.ItemAdapter = _chosenItemAdapter;
            treeListCountriesChosen.DataFilter = _chosenSelectionFilter;
            treeListCountriesChosen.IsFilterActive = true;
            _chosenSelectionFilter.IsEnabled = true;

            // Root hidden so the top-level categories appear as the list's first level.
            treeListCountriesChosen.RootItem = _currentTerritoryTreeChosen;
            treeListCountriesChosen.IsRootItemVisible = false;

            _availableItemAdapter = new ItemAdapter(showOnlyChecked: false);
            treeListCountriesAvailable.ItemAdapter = _availableItemAdapter;

            treeListCountriesAvailable.RootItem = _currentTerritoryTreeAvailable;
            treeListCountriesAvailable.IsRootItemVisible = false;

            // When the list box has a string-tagged item selected, this rebuilds the trees through
            // ChangeView and replaces both RootItems assigned above.
            SyncUpViewAs();
        }

        /// <summary>
        /// Pushes a signal on _updateViewModelColumns each time MakeTerritoryTree swaps in new
        /// trees.
        /// </summary>
        void UpdateViewModelColumns()
        {
            _updateViewModelColumns.OnNext(Unit.Default);
        }

        readonly Subject<Unit>
            _updateViewModelColumns = new Subject<Unit>();

        /// <summary>
        /// Read side of the published code set; it changes when ReconstructSelectedCountries or
        /// SelectCountries assign a new set.
        /// </summary>
        public CurrentValue<ISet<string>> SelectedCountryCodesCurrentValue
        { get { return _selectedCountryCodesValue.CurrentValue; } }

        readonly MutableCurrentValue<ISet<string>>
            _selectedCountryCodesValue = new MutableCurrentValue<ISet<string>>(new HashSet<string>());


        /// <summary>
        /// The getter returns a new HashSet on each call, so changes made by the caller don't reach
        /// the stored set; the setter checks the matching countries in the tree and stores the
        /// given set as the new selection.
        /// </summary>
        public ISet<string> SelectedCountryCodes
        {
            get { return new HashSet<string>(_selectedCountryCodesValue.Value); }
            set { SelectCountries(value); }
        }

        /// <summary>
        /// Setting null, empty or whitespace shows the default label text from CommonStringDb
        /// instead.
        /// </summary>
        public string PickedCountriesLabel
        {
            get { return labelPickedCountries.Text; }
            set { labelPickedCountries.Text = string.IsNullOrWhiteSpace(value) ? CommonStringDb.PickedCountriesLabel : value; }
        }

        /// <summary>
        /// Rebuilds the selection from the tree rather than tracking deltas: collects the codes of
        /// every checked country in the available tree (the chosen tree shares those nodes),
        /// publishes the set, re-filters the chosen list and refreshes the buttons. With
        /// removeCheckedItemHook it also detaches CheckedItemOnPropertyChanged from each country,
        /// which ChangeView uses before dropping the old nodes.
        /// </summary>
        void ReconstructSelectedCountries(bool removeCheckedItemHook = false)
        {
            var checkedCountries = new HashSet<string>();

            VisitCountries(_currentTerritoryTreeAvailable,
                c =>
                {
                    if (removeCheckedItemHook)
                        c.PropertyChanged -= CheckedItemOnPropertyChanged;
                    if (c.IsChecked)
                        checkedCountries.Add(c.CountryCode);
                });

            // A new set object is assigned each time instead of mutating the old one, so readers
            // holding the previous set are not changed under them.
            _selectedCountryCodesValue.Value = checkedCountries;
            OnPropertyChanged(CommonStringDb.SelectedCountryCodes);

            // The chosen list's visible rows come from its filter, so the filter is re-run here to
            // add or remove rows for countries whose check changed.
            InvalidateCountriesAfterSelectedCountryCodesChanged();
            RefreshCanPick();
        }

        void InvalidateCountriesAfterSelectedCountryCodesChanged()
        {
            _chosenSelectionFilter.TriggerChanged();
        }

        /// <summary>
        /// Checks exactly the countries whose code is in countryCodes and unchecks all others, with
        /// _isResettingChecked set so the per-node handler only updates the count text. The given
        /// set is stored as is, so codes with no country in the tree stay in the published
        /// selection: {"FR","XX"} checks only a node with code FR but publishes both. Unlike
        /// ReconstructSelectedCountries, it does not call RefreshCanPick.
        /// </summary>
        void SelectCountries(ISet<string> countryCodes, bool addCheckedItemHook = false)
        {
            _isResettingChecked = true;
            VisitCountries(_currentTerritoryTreeAvailable,
                c =>
                {
                    // Each country is hooked before its IsChecked is assigned, so any change
                    // notification from that assignment already reaches the handler and the count
                    // text follows the new checks.
                    if (addCheckedItemHook)
                        c.PropertyChanged += CheckedItemOnPropertyChanged;
                    c.IsChecked = countryCodes.Contains(c.CountryCode);
                });
            // Cleared before publishing so later single check changes rebuild the selection again.
            _isResettingChecked = false;

            _selectedCountryCodesValue.Value = countryCodes;
            OnPropertyChanged(CommonStringDb.SelectedCountryCodes);
             
            InvalidateCountriesAfterSelectedCountryCodesChanged();
        }

        /// <summary>
        /// Runs for any property change on a hooked country, not just IsChecked, and recounts
        /// checked countries over the whole tree each time: 0 gives CountryCount0, 1 gives
        /// CountryCount1, and 7 gives "7" followed by CountryCountN. The count is updated even
        /// during batch edits so the text matches the final state; only the rebuild is skipped
        /// then, since the batch caller rebuilds once itself.
        /// </summary>
        private void CheckedItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var count = 0;
            VisitCountries(_currentTerritoryTreeAvailable,
                c => { count += c.IsChecked ? 1 : 0; });

            textCountryCount.Text = (count == 0 ? CommonStringDb.CountryCount0 : count == 1 ? CommonStringDb.CountryCount1 : count + CommonStringDb.CountryCountN);

            if (_isResettingChecked)
                return;

            ReconstructSelectedCountries();
        }

        /// <summary>
        /// Depth-first walk: onCountryCategoryAction runs on a category, including the starting
        /// one, before its children, and countries are handed to onCountry in child order at every
        /// depth. Children of any other type are skipped.
        /// </summary>
        void VisitCountries(
            CountryMultiSelectorCountryCategoryTreeNodeModel categoryTreeNodeModel,
            Action<CountryMultiSelectorCountryTreeNodeModel> onCountry,
            Action<CountryMultiSelectorCountryCategoryTreeNodeModel> onCountryCategoryAction = null)
        {
            if (onCountryCategoryAction != null)
                onCountryCategoryAction(categoryTreeNodeModel);
            foreach (var child in categoryTreeNodeModel.Children)
            {
                var childAsCountryCategory = child as CountryMultiSelectorCountryCategoryTreeNodeModel;
                if (childAsCountryCategory != null)
                    VisitCountries(childAsCountryCategory, onCountry, onCountryCategoryAction);

                var childAsCountry = child as CountryMultiSelectorCountryTreeNodeModel;
                if (childAsCountry != null)
                    onCountry(childAsCountry);
            }
        }

        /// <summary>
        /// Recursively attaches the check handler to every country below the given category;
        /// category nodes themselves are not hooked.
        /// </summary>
        void AttachPropertyChangedToCountryChecks(
            CountryMultiSelectorCountryCategoryTreeNodeModel categoryTreeNodeModel)
        {
            foreach (var child in categoryTreeNodeModel.Children)
            {
                var childAsCountryCategory = child as CountryMultiSelectorCountryCategoryTreeNodeModel;
                if (childAsCountryCategory != null)
                    AttachPropertyChangedToCountryChecks(childAsCountryCategory);

                var childAsCountry = child as CountryMultiSelectorCountryTreeNodeModel;
                if (childAsCountry != null)
                    childAsCountry.PropertyChanged += CheckedItemOnPropertyChanged;
            }
        }

        /// <summary>
        /// Records the depth and replaces both tree fields with trees freshly built from the static
        /// source. The tree lists are not touched, so callers must assign the new roots to them
        /// (ChangeView does, and the constructor assigns them after InitializeComponent), and the
        /// new countries have no handler attached yet.
        /// </summary>
        public void MakeTerritoryTree(MultiSelectorCategoryDepth depth)
        {
            _currentMultiSelectorCategoryDepth = depth;

            var originalTerritory = _originalTerritoryTree;
            var split = MakeTerritorySubtrees(originalTerritory, depth);

            _currentTerritoryTreeAvailable = split.AvailableTree;
            _currentTerritoryTreeChosen = split.ChosenTree;

            // Update data context for columns
            UpdateViewModelColumns();
        }

        /// <summary>
        /// Pair returned by MakeTerritorySubtrees so the available and chosen roots are built
        /// together.
        /// </summary>
        struct AvailableAndChosenTrees
        {
            CountryMultiSelectorCountryCategoryTreeNodeModel _availableTree;
            CountryMultiSelectorCountryCategoryTreeNodeModel _chosenTree;

            public AvailableAndChosenTrees(
                CountryMultiSelectorCountryCategoryTreeNodeModel availableTree, 
                CountryMultiSelectorCountryCategoryTreeNodeModel chosenTree)
            {
                _availableTree = availableTree;
                _chosenTree = chosenTree;
            }

            public CountryMultiSelectorCountryCategoryTreeNodeModel AvailableTree
            { get { return _availableTree; } }

            public CountryMultiSelectorCountryCategoryTreeNodeModel ChosenTree
            { get { return _chosenTree; } }
        }

        /// <summary>
        /// The root itself is kept whatever the depth; only its descendants are flattened or kept.
        /// The chosen tree is cloned from the finished available tree so both share one set of
        /// country nodes.
        /// </summary>
        AvailableAndChosenTrees MakeTerritorySubtrees(CountryMultiSelectorCountryCategoryTreeNodeModel originalTerritory,
            MultiSelectorCategoryDepth depth)
        {
            var childrenClones = MakeTerritoryClonesOfChildren(originalTerritory, depth);

            var availableNode = new CountryMultiSelectorCountryCategoryTreeNodeModel(
                originalTerritory.CategoryName,
                originalTerritory.KeepWhenDepth,
                childrenClones);

            var chosenNode = MakeChosenClone(availableNode);

            return new AvailableAndChosenTrees(availableNode, chosenNode);
        }

        /// <summary>
        /// Copies the category structure recursively with new category objects, so each list has
        /// its own category instances, while the leaf countries are reused.
        /// </summary>
        CountryMultiSelectorCountryCategoryTreeNodeModel MakeChosenClone(
            CountryMultiSelectorCountryCategoryTreeNodeModel availableNode)
        {
            var childrenClones = MakeChosenKidClones(availableNode.Children);

            return new CountryMultiSelectorCountryCategoryTreeNodeModel(
                availableNode.CategoryName,
                availableNode.KeepWhenDepth,
                childrenClones);
        }

        /// <summary>
        /// Assumes every child that is not a country is a category; any other node type fails the
        /// cast.
        /// </summary>
        TreeNodeMultiSelectorModelBase[] MakeChosenKidClones(
            IEnumerable<TreeNodeMultiSelectorModelBase> availableNodeChildren)
        {
            return availableNodeChildren.Select(node =>
            {
                if (node is CountryMultiSelectorCountryTreeNodeModel)
                    return node; // No need to clone country, its quite simple.
                else
                    return MakeChosenClone((CountryMultiSelectorCountryCategoryTreeNodeModel) node);
            }).ToArray();
        }

        /// <summary>
        /// Flattens the clones of all children into one list and sorts it by FullName, so items
        /// lifted out of a dissolved category are interleaved alphabetically with the parent's
        /// other children instead of staying grouped. Example: a parent holding country C and a
        /// dissolved category with A and D yields A, C, D.
        /// </summary>
        TreeNodeMultiSelectorModelBase[] MakeTerritoryClonesOfChildren(
            CountryMultiSelectorCountryCategoryTreeNodeModel categoryTreeNodeModel, MultiSelectorCategoryDepth depth)
        {
            var treeClone =
                categoryTreeNodeModel.Children.SelectMany(x => MakeTerritoryGetClone(x, depth)).OrderBy(m => m.FullName).ToArray();

            return treeClone;
        }

        /// <summary>
        /// Returns an array because one child can become zero, one or many nodes: a country gives
        /// one new node built from it, a category whose KeepWhenDepth is above the requested depth
        /// dissolves into its cloned descendants, and any other category stays as one new category
        /// with cloned, sorted children.
        /// </summary>
        TreeNodeMultiSelectorModelBase[] MakeTerritoryGetClone(TreeNodeMultiSelectorModelBase treeNodeMultiSelectorModelBase,
            MultiSelectorCategoryDepth depth)
        {
            var countryNode = treeNodeMultiSelectorModelBase as CountryMultiSelectorCountryTreeNodeModel;
            if (countryNode != null)
                return new TreeNodeMultiSelectorModelBase[]
                {
                    new CountryMultiSelectorCountryTreeNodeModel(countryNode)
                };
            var categoryTreeNodeModel = treeNodeMultiSelectorModelBase as CountryMultiSelectorCountryCategoryTreeNodeModel;
            if (categoryTreeNodeModel != null)
            {
                // We want to go deeper.
                if (depth < categoryTreeNodeModel.KeepWhenDepth)
                    return MakeTerritoryClonesOfChildren(categoryTreeNodeModel, depth);
                // Pare it down.
                return new TreeNodeMultiSelectorModelBase[]
                {
                    new CountryMultiSelectorCountryCategoryTreeNodeModel(
                        categoryTreeNodeModel.CategoryName,
                        categoryTreeNodeModel.KeepWhenDepth,
                        MakeTerritoryClonesOfChildren(categoryTreeNodeModel, depth).ToArray())
                };
            }
            // Nodes of any other type are dropped from the cloned tree.
            return new TreeNodeMultiSelectorModelBase[0];
        }

        /// <summary>
        /// Depth of the trees currently built; written by MakeTerritoryTree.
        /// </summary>
        MultiSelectorCategoryDepth _currentMultiSelectorCategoryDepth;

        MultiSelectorDataFilter _currentDataFilter;

        /// <summary>
        /// Roots of the current trees; the chosen root holds the same country objects as the
        /// available root, so the two must be rebuilt together.
        /// </summary>
        CountryMultiSelectorCountryCategoryTreeNodeModel _currentTerritoryTreeAvailable;
        CountryMultiSelectorCountryCategoryTreeNodeModel _currentTerritoryTreeChosen;

        #region Mushing text in and out of filters

        /// <summary>
        /// Blank or whitespace text turns text filtering off for both lists; otherwise the trimmed
        /// text becomes the shared filter value, the available list filters by it, and the chosen
        /// list applies it after its checked-only rule. The final TriggerChanged makes the chosen
        /// list re-filter even when only EnableSelectorDataFilter changed.
        /// </summary>
        private void textFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var filter = textFilter.Text.Trim();
            if (!string.IsNullOrWhiteSpace(filter))
            {
                _currentDataFilter.Value = filter;
                _chosenSelectionFilter.EnableSelectorDataFilter = true;
                treeListCountriesAvailable.DataFilter = _currentDataFilter;
                treeListCountriesAvailable.IsFilterActive = true;
            }
            else
            {
                _currentDataFilter.Value = null;
                _chosenSelectionFilter.EnableSelectorDataFilter = false;
                treeListCountriesAvailable.DataFilter = null;
                treeListCountriesAvailable.IsFilterActive = false;
            }

            _chosenSelectionFilter.TriggerChanged();
        }

        #endregion

        #region checking things with the space bar

        /// <summary>
        /// Only country rows count; selected categories are ignored. If every selected country is
        /// already checked the key unchecks them all, otherwise it checks them all: three selected
        /// with two checked leaves all three checked. The key is marked handled even when nothing
        /// is selected, so the tree list does not also act on the space.
        /// </summary>
        private void SpaceToToggleCheckAvailable(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var selected =
                    treeListCountriesAvailable.SelectedItems.OfType<CountryMultiSelectorCountryTreeNodeModel>().ToArray();
                e.Handled = true;
                if (!selected.Any())
                    return;
                var allWereChecked = selected.All(c => c.IsChecked);
                var check = !allWereChecked;
                _isResettingChecked = true;
                foreach (var item in selected)
                    item.IsChecked = check;
                _isResettingChecked = false;
                ReconstructSelectedCountries();
            }
        }

        /// <summary>
        /// On the chosen list space only unchecks, which removes the selected countries from that
        /// list once the rebuild re-runs the filter.
        /// </summary>
        private void SpaceToToggleCheckChosen(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var selected =
                    treeListCountriesChosen.SelectedItems.OfType<CountryMultiSelectorCountryTreeNodeModel>().ToArray();
                e.Handled = true;
                if (!selected.Any())
                    return;
                const bool check = false;
                _isResettingChecked = true;
                foreach (var item in selected)
                    item.IsChecked = check;
                _isResettingChecked = false;
                ReconstructSelectedCountries();
            }
        }

        /// <summary>
        /// True while code sets several IsChecked values in a row; CheckedItemOnPropertyChanged
        /// then skips its rebuild, so the setter must clear it and rebuild once afterwards.
        /// </summary>
        bool _isResettingChecked;

        private void treeListCountriesAvailable_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SpaceToToggleCheckAvailable(e);
        }
        private void treeListCountriesChosen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SpaceToToggleCheckChosen(e);
        }



        #endregion

        #region Responses to view mode change.

        private void ListBoxViewAs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SyncUpViewAs();
        }

        SelectionFilter _chosenSelectionFilter;

        /// <summary>
        /// Maps the selected list box item's Tag to a depth: the Flat tag gives Flat, the TwoLevels
        /// tag gives OneLevel, and any other string gives TwoLevels. No selection, an item without
        /// a string Tag, a call before setup finishes, or ChangeView's own selection change does
        /// nothing.
        /// </summary>
        private void SyncUpViewAs()
        {
            if (!_componentsInited)
                return;
            if (_programmaticallyChangingListBoxView)
                return;

            var depth = MultiSelectorCategoryDepth.TwoLevels;

            var selected = listBoxViewAs.SelectedItem as ListBoxItem;
            if (selected == null)
                return;
            var selectedTag = selected.Tag as string;
            if (selectedTag == null)
                return;
            if (selectedTag == CommonStringDb.Flat)
                depth = MultiSelectorCategoryDepth.Flat;
            else if (selectedTag == CommonStringDb.TwoLevels)
                depth = MultiSelectorCategoryDepth.OneLevel;
            ChangeView(depth);
        }

        /// <summary>
        /// Set by ChangeView while it sets the list box selection, so the SelectionChanged that may
        /// follow does not re-enter ChangeView.
        /// </summary>
        bool _programmaticallyChangingListBoxView;

        readonly ItemAdapter _chosenItemAdapter;

        readonly ItemAdapter _availableItemAdapter;

        bool _componentsInited;

        /// <summary>
        /// Step order matters: the current checks are read from the old nodes, which are unhooked,
        /// before MakeTerritoryTree replaces them; they are then restored on the new nodes with the
        /// handler attached, and only after that are the new roots and indents handed to the tree
        /// lists.
        /// </summary>
        private void ChangeView(MultiSelectorCategoryDepth depth)
        {
            ReconstructSelectedCountries(removeCheckedItemHook: true);
            var previouslyChecked = _selectedCountryCodesValue.Value;

            MakeTerritoryTree(depth);
            _programmaticallyChangingListBoxView = true;
            // Maps the depth back to a tag: OneLevel to TwoLevels, Flat to Flat, and anything else
            // to Tree.
            var tag = depth == MultiSelectorCategoryDepth.OneLevel ? CommonStringDb.TwoLevels
                : depth == MultiSelectorCategoryDepth.Flat ? CommonStringDb.Flat
                : CommonStringDb.Tree;
            listBoxViewAs.SelectedItem = listBoxViewAs.SelectedItems.OfType<ListBoxItem>().FirstOrDefault(lbi => tag == lbi.Tag as string);
            _programmaticallyChangingListBoxView = false;
            SelectCountries(previouslyChecked, addCheckedItemHook: true);

            treeListCountriesAvailable.RootItem = _currentTerritoryTreeAvailable;
            // The flat view uses 0 for both indents; other views use 12 per level and 20 at top
            // level.
            treeListCountriesAvailable.IndentIncrement = depth == MultiSelectorCategoryDepth.Flat
                ? _treeIndentationWhenFlat
                : _treeIndentation;
            treeListCountriesAvailable.TopLevelIndent = depth == MultiSelectorCategoryDepth.Flat
                ? _treeIndentationWhenFlat
                : _treeIndentationTopLevel;

            treeListCountriesChosen.RootItem = _currentTerritoryTreeChosen;
            treeListCountriesChosen.IndentIncrement = depth == MultiSelectorCategoryDepth.Flat
                ? _treeIndentationWhenFlat
                : _treeIndentation;
            treeListCountriesChosen.TopLevelIndent = depth == MultiSelectorCategoryDepth.Flat
                ? _treeIndentationWhenFlat
                : _treeIndentationTopLevel;
        }
        #endregion

        private void treeListCountries_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller-member-name default names the calling property, though this class passes the
        /// name explicitly. The handler is read into a local once so the null check and the call
        /// use the same delegate.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TreeListCountries_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshCanPick();
        }

        /// <summary>
        /// Enables Pick when the available selection holds an unchecked country, or selected items
        /// containing one, and Unpick when the chosen selection holds a country, or selected items
        /// containing a checked one. Either button also needs all selected items to share one
        /// DepthID: a country and a category with different DepthIDs selected together disable
        /// Pick. An empty selection leaves both buttons disabled.
        /// </summary>
        void RefreshCanPick()
        {
            var canPick = treeListCountriesAvailable.SelectedItems.OfType<CountryMultiSelectorCountryTreeNodeModel>()
                .Any(c => !c.IsChecked);
            var availableSingleDepthId =
                treeListCountriesAvailable.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>()
                    .Select(i => i.DepthID).Distinct()
                    .ToArray();
            if (canPick)
            {
                if (availableSingleDepthId.Length != 1)
                    canPick = false;
            }
            else if (availableSingleDepthId.Length == 1)
            {
                // Dig down beneath categories to see if there is some countries down there.
                var modelBases = treeListCountriesAvailable.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>().ToArray();
                var countries = new List<CountryMultiSelectorCountryTreeNodeModel>();
                foreach (var m in modelBases)
                {
                    m.ContributeContainedCountries(c => { if (!c.IsChecked) countries.Add(c); });
                }
                if (countries.Any())
                    canPick = true;
            }

            var canUnpick = treeListCountriesChosen.SelectedItems.OfType<CountryMultiSelectorCountryTreeNodeModel>()
                .Any();

            var chosenSingleDepthId =
                treeListCountriesChosen.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>().Select(i => i.DepthID)
                    .Distinct()
                    .ToArray();
            if (canUnpick)
            {
                if (chosenSingleDepthId.Length != 1)
                    canUnpick = false;
            }
            else if (chosenSingleDepthId.Length == 1)
            {
                // Dig down beneath categories to see if there is some countries down there.
                var modelBases =
                    treeListCountriesChosen.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>().ToArray();
                var countries = new List<CountryMultiSelectorCountryTreeNodeModel>();
                foreach (var m in modelBases)
                {
                    m.ContributeContainedCountries(c => { if (c.IsChecked) countries.Add(c); });
                }
                if (countries.Any())
                    canUnpick = true;
            }

            buttonPickCountry.IsEnabled = canPick;
            buttonUnpickCountry.IsEnabled = canUnpick;
        }

        /// <summary>
        /// Walks up from the clicked element, following TextElement content by its logical parent
        /// because VisualTreeHelper.GetParent accepts only visuals, and stops at the tree list
        /// itself, so double clicks outside any row do nothing. On reaching a row it checks the
        /// list's currently selected item if that is a country; a selected category is left alone.
        /// </summary>
        private void TreeListCountriesAvailable_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parent = (DependencyObject) e.OriginalSource;
            while (parent != null && parent != treeListCountriesAvailable)
            {
                if (parent is TreeListViewItem)
                {
                    var selectedItem = treeListCountriesAvailable.SelectedItem as CountryMultiSelectorCountryTreeNodeModel;
                    if (selectedItem == null)
                        break;

                    _isResettingChecked = true;
                    selectedItem.IsChecked = true;
                    _isResettingChecked = false;
                    ReconstructSelectedCountries();
                    return;
                }
                if (parent is TextElement)
                    parent = ((TextElement)parent).Parent;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
        }

        /// <summary>
        /// Same walk as on the available list, but unchecks the selected country, which drops it
        /// from the chosen list after the rebuild.
        /// </summary>
        private void TreeListCountriesChosen_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parent = (DependencyObject)e.OriginalSource;
            while (parent != null && parent != treeListCountriesChosen)
            {
                if (parent is TreeListViewItem)
                {
                    var selectedItem = treeListCountriesChosen.SelectedItem as CountryMultiSelectorCountryTreeNodeModel;
                    if (selectedItem == null)
                        break;

                    _isResettingChecked = true;
                    selectedItem.IsChecked = false;
                    _isResettingChecked = false;
                    ReconstructSelectedCountries();
                    return;
                }
                if (parent is TextElement)
                    parent = ((TextElement)parent).Parent;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
        }

        /// <summary>
        /// Every selected item, categories included, checks all the countries it contains, so
        /// picking a category picks all its countries with a single rebuild.
        /// </summary>
        private void buttonPickCountry_Click(object sender, RoutedEventArgs e)
        {
            var toBeAdded = treeListCountriesAvailable.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>().ToArray();
            if (!toBeAdded.Any())
                return;
            
            _isResettingChecked = true;
            foreach (var a in toBeAdded)
            { a.ContributeContainedCountries(c => { c.IsChecked = true; }); }
            _isResettingChecked = false;
            ReconstructSelectedCountries();
        }

        /// <summary>
        /// Mirror of picking: unchecks all countries contained in the selected chosen items.
        /// </summary>
        private void buttonUnpickCountry_Click(object sender, RoutedEventArgs e)
        {
            var toBeRemoved = treeListCountriesChosen.SelectedItems.OfType<TreeNodeMultiSelectorModelBase>().ToArray();
            if (!toBeRemoved.Any())
                return;

            _isResettingChecked = true;
            foreach (var r in toBeRemoved)
            { r.ContributeContainedCountries(c => { c.IsChecked = false; }); }
            _isResettingChecked = false;
            ReconstructSelectedCountries();
        }


        /// <summary>
        /// Tells the tree lists how to walk the node models: only categories have children, and
        /// both node kinds supply their FullName as search text.
        /// </summary>
        private class ItemAdapter : TreeListBoxItemAdapter
        {
            private readonly bool _showOnlyChecked;

            public ItemAdapter(bool showOnlyChecked)
            {
                _showOnlyChecked = showOnlyChecked;
            }

            /// <summary>
            /// Countries and unknown items return null, meaning no children.
            /// </summary>
            public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
            {
                var item1 = item as CountryMultiSelectorCountryCategoryTreeNodeModel;
                return item1 == null ? null : item1.Children;
            }

            public override bool CanHaveChildren(TreeListBox ownerControl, object item)
            {
                return item is CountryMultiSelectorCountryCategoryTreeNodeModel;
            }

            public override string GetSearchText(TreeListBox ownerControl, object item)
            {
                if (item is CountryMultiSelectorCountryTreeNodeModel)
                    return ((CountryMultiSelectorCountryTreeNodeModel) item).FullName;
                if (item is CountryMultiSelectorCountryCategoryTreeNodeModel)
                    return ((CountryMultiSelectorCountryCategoryTreeNodeModel)item).FullName;
                return null;
            }
        }

        /// <summary>
        /// Filter for the chosen list: unchecked countries are blocked, checked countries are
        /// allowed, and categories return Undetermined rather than being decided directly. When
        /// EnableSelectorDataFilter is on, any item not blocked is also passed to the shared text
        /// filter, so with the text "an" a checked France shows and a checked Peru is hidden.
        /// </summary>
        private class SelectionFilter : IDataFilter
        {
            private MultiSelectorDataFilter _currentDataFilter;

            public SelectionFilter(MultiSelectorDataFilter currentDataFilter)
            {
                _currentDataFilter = currentDataFilter;
                // Forwards change events from the text filter so the chosen list re-filters
                // whenever that filter reports a change.
                _currentDataFilter.FilterChanged += (sender, args) => TriggerChanged();
            }

            public bool EnableSelectorDataFilter { get; set; }

            static DataFilterResult InherentFilter(object item)
            {
                var categoryTreeNodeModel = item as CountryMultiSelectorCountryCategoryTreeNodeModel;
                if (categoryTreeNodeModel != null)
                    return DataFilterResult.Undetermined;
                var treeNodeModel = item as CountryMultiSelectorCountryTreeNodeModel;
                if (treeNodeModel != null)
                {
                    if (!treeNodeModel.IsChecked)
                        return DataFilterResult.Block;
                    return DataFilterResult.AllowAndDescend;
                }
                return DataFilterResult.AllowAndDescend;
            }

            public void TriggerChanged()
            {
                if (FilterChanged != null)
                    FilterChanged(this, null);
            }

            public DataFilterResult Filter(object item, object context)
            {
                var Inherent = InherentFilter(item);
                if (EnableSelectorDataFilter && Inherent != DataFilterResult.Block)
                {
                    return _currentDataFilter.Filter(item, context);
                }
                return Inherent;
            }

            public bool IsEnabled { get; set; }
            public event EventHandler FilterChanged;
        }
    }
}
