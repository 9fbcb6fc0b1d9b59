/*
 * Lets the user pick countries from a region tree shown in two lists. _treeCategoryListBox shows
 * every country with its check state, and _treeLevelListBox shows the same tree filtered down to
 * the checked ones. Both trees come from one rebuild of the static source tree, and the second
 * reuses the first tree's leaf objects, so a check made through either list shows in both. Leaf
 * PropertyChanged events go to one handler that recounts checks and republishes the code set. Bulk
 * edits raise a flag so the set is published once at the end. Changing the depth mode rebuilds
 * both trees and restores the saved codes onto the new leaves.
 */
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obvilin.Service.Shared;
using static System.String;

namespace Shell
{
	public sealed partial class CountrySelector : INotifyPropertyChanged
	{
		/// <summary>
		/// Source tree read once per type and never shown directly. Each rebuild wraps its leaves
		/// in new LeafItem objects, so handlers and check states from an earlier build don't carry
		/// over by themselves.
		/// </summary>
		private static readonly RegionNode RootRegion = new RegionNode(CountryLookup.GetRootRegion());

		/// <summary>
		/// Last published set of codes, exposed through SelectedCountryCodesCurrentValue. When set
		/// from outside it can hold codes that match no leaf; the next read-back from the tree
		/// keeps only the codes of checked leaves.
		/// </summary>
		private readonly MutableCurrentValue<ISet<string>> _selectedCountryCodes = new(new HashSet<string>(), null);
		/// <summary>
		/// Emits once per RefreshDataTree call.
		/// </summary>
		private readonly Subject<Unit> _dataChangesSubject = new();

		/// <summary>
		/// Stays false until InitializeComponent has run, so selection events raised while the XAML
		/// is built don't trigger a depth change.
		/// </summary>
		private bool _hasLoaded;
		/// <summary>
		/// Bulk-edit guard: while true, the leaf change handler only refreshes the count label, and
		/// the caller publishes the selection once after clearing the flag.
		/// </summary>
		private bool _isLoadingSelectionFromCategoryChange;

		/// <summary>
		/// Root of the picked list. It has the same region layout as _treeModelOneLevelRoot,
		/// rebuilt with new region objects but holding the very same leaf objects.
		/// </summary>
		private RegionNode _treeModelFlatRoot;
		/// <summary>
		/// Root of the full list; this is the tree walked to read and write check states.
		/// </summary>
		private RegionNode _treeModelOneLevelRoot;
		private ProvisionMode _depth;

		/// <summary>
		/// Filter of _treeLevelListBox: keeps checked countries and, while a search is on, only
		/// those the text also matches.
		/// </summary>
		private readonly CategoryFilter _treeModelFlatFilter;
		
		/// <summary>
		/// Set while HandleDepthChanged selects the mode item itself, so the SelectionChanged event
		/// it raises is ignored.
		/// </summary>
		private bool _isCategoryViewChangeInProgress;
		private readonly CountryItemAdapter _itemAdapterLevel;
		private readonly CountryItemAdapter _itemAdapterCategory;
		/// <summary>
		/// Text filter shared by both lists: placed directly on _treeCategoryListBox while
		/// searching, and consulted by _treeModelFlatFilter for _treeLevelListBox.
		/// </summary>
		private readonly SearchTextFilter _customFilter;

		public CountrySelector()
		{
			// Configured once here and reused for every query; later only its Value changes.
			_customFilter = new SearchTextFilter();
			_customFilter.Operation = StringFilterOperation.Contains;
			_customFilter.SetIsCaseSensitive(true);

			_treeModelFlatFilter = new CategoryFilter(_customFilter);

			// Trees are built before InitializeComponent so both roots exist when the lists are
			// wired below.
			RefreshDataTree(ProvisionMode.TwoLevels);
			// Attaches the checkedness handler to the leaves of the initial tree; a depth change
			// later detaches it from old leaves and attaches it to the new ones.
			CheckOrUncheckRecursive(_treeModelOneLevelRoot, c => c.PropertyChanged += OnCountryCheckednessChanged, null);
			SubscribeCountryChecknessChanged(_treeModelOneLevelRoot);
			InitializeComponent();
			// From here on, mode selection changes rebuild the trees.
			_hasLoaded = true;
			_itemAdapterLevel =
				new CountryItemAdapter(true);
			_treeLevelListBox.ItemAdapter = _itemAdapterLevel;

			// The picked list is filtered from the start, so it only ever lists checked countries.
			_treeLevelListBox.DataFilter = _treeModelFlatFilter;
			_treeLevelListBox.IsFilterActive = true;
            _treeModelFlatFilter.IsEnabled = true;

			_treeLevelListBox.RootItem = _treeModelFlatRoot;

			_treeLevelListBox.IsRootItemVisible = false;
			_itemAdapterCategory =
				new CountryItemAdapter(false);
			_treeCategoryListBox.ItemAdapter = _itemAdapterCategory;
			_treeCategoryListBox.RootItem = _treeModelOneLevelRoot;
			_treeCategoryListBox.IsRootItemVisible = false;
			// Applies whatever mode item the XAML selected; with no selected item or no Tag, the
			// TwoLevels build stays.
			HandleDepthChangedRequested();

			// Holds the theme subscription made in OnLoaded; it is disposed on Unloaded.
			_disposables = new CompositeDisposable();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void NotifyDataChanged()
		{
			_dataChangesSubject.OnNext(Unit.Default);
		}

		private void RefreshViewData()
		{
			// Static brushes are reset before the roots refresh so the Refresh calls read fresh
			// ones; this runs on load and on each theme change.
			RegionNode.ResetBrushes();
			_treeModelOneLevelRoot.Refresh();
			_treeModelFlatRoot.Refresh();
		}

		private readonly CompositeDisposable _disposables;

		public bool IsReadOnly { get; set; }

		public ICurrentValue<ISet<string>> SelectedCountryCodesCurrentValue => _selectedCountryCodes.CurrentValue;
		public ISet<string> SelectedCountryCodes
		{
			// Returns a copy, so callers changing the set don't alter the stored selection.
			get { return new HashSet<string>(_selectedCountryCodes.Value); }
			// Checks exactly the leaves whose code is in the set and unchecks all others.
			set { SetSelectedCountriesTo(value); }
		}

		public string PickedCountriesLabel
		{
			get { return _pickedCountriesLabel.Text; }
			set
			{
				// Null, empty or whitespace input falls back to the default caption.
				_pickedCountriesLabel.Text = IsNullOrWhiteSpace(value) ? "Embassies & Europe" : value;
			}
		}

		/// <summary>
		/// Reads the selection back from the full tree: collects the code of every checked leaf and
		/// publishes it, then refreshes the picked list's filter and the button states. With
		/// updateHasChanges true it also detaches the change handler from each leaf, which
		/// HandleDepthChanged does before dropping the old tree.
		/// </summary>
		private void UpdateSelectedCountriesFromSelection(bool updateHasChanges)
		{
			var lookup = new HashSet<string>();
			CheckOrUncheckRecursive(_treeModelOneLevelRoot, c =>
		   {
			   if (updateHasChanges)
				   c.PropertyChanged -= OnCountryCheckednessChanged;

			   if (c.IsChecked) lookup.Add(c.CountryCode);
		   }, null);
			_selectedCountryCodes.Update(lookup);
			OnPropertyChanged(nameof(SelectedCountryCodes));
			RefreshSelectedCountryCodesTreeModel();
			UpdateEnabledTreeButtons();
		}

		private void RefreshSelectedCountryCodesTreeModel()
		{
			// Raising FilterChanged makes _treeLevelListBox re-run the filter, so newly checked
			// countries appear and unchecked ones drop out.
			_treeModelFlatFilter.OnFilterChanged();
		}

		/// <summary>
		/// Pushes a code set onto the full tree, with the guard on so no leaf republishes mid-loop;
		/// afterwards the given set is published as is. With alter true the handler is attached to
		/// each leaf first, which wires new leaves after a rebuild. Example: codes {A, B} on leaves
		/// A and C checks A, unchecks C, and still publishes {A, B}.
		/// </summary>
		private void SetSelectedCountriesTo(ISet<string> countryCodes, bool alter = false)
		{
			_isLoadingSelectionFromCategoryChange = true;

			CheckOrUncheckRecursive(_treeModelOneLevelRoot, c =>
				{
					if (alter)
						c.PropertyChanged += OnCountryCheckednessChanged;
					c.IsChecked = countryCodes.Contains(c.CountryCode);
				},
			null);
			_isLoadingSelectionFromCategoryChange = false;
			_selectedCountryCodes.Update(countryCodes);
			OnPropertyChanged(nameof(SelectedCountryCodes));
			RefreshSelectedCountryCodesTreeModel();
		}

		/// <summary>
		/// Refreshes once now and again on every theme change until the control unloads.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			((App)Application.Current).GetThemeChanged().Subscribe(c =>
			{
				RefreshViewData();
			})
				.DisposeWith(_disposables);
			
			RefreshViewData();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			_disposables.Dispose();
		}

		/// <summary>
		/// Runs for any PropertyChanged of a leaf. It recounts every checked leaf for the label: 0
		/// gives "Embassies", 1 gives "1 Embassy" and 5 gives "5 Embassies". Unless a bulk edit is
		/// in progress, it then republishes the whole selection.
		/// </summary>
		private void OnCountryCheckednessChanged(object sender, PropertyChangedEventArgs e)
		{
			var count = 0;

			CheckOrUncheckRecursive(_treeModelOneLevelRoot, c =>
			   {
				   count += c.IsChecked ? 1 : 0;
			   }, null);
			_countriesSelected.Text = count == 0 ? "Embassies" : count == 1 ? "1 Embassy" : count + " Embassies";
			if (_isLoadingSelectionFromCategoryChange)
			{
				return;
			}
			UpdateSelectedCountriesFromSelection(false);
		}

		/// <summary>
		/// Pre-order walk: nodeAction runs on a region before its children, and action runs on each
		/// leaf in child order, including leaves nested in subregions. nodeAction may be null.
		/// </summary>
		private void CheckOrUncheckRecursive(RegionNode item, Action<LeafItem> action, Action<RegionNode> nodeAction)
		{
			nodeAction?.Invoke(item);
			foreach (var child in item.Children)
			{
				if (child is RegionNode childModel)
				{
					CheckOrUncheckRecursive(childModel, action, nodeAction);
				}
				if (child is LeafItem countryItem)
				{
					action.Invoke(countryItem);
				}
			}
		}

		/// <summary>
		/// Attaches the change handler to every leaf under the given region, at any depth.
		/// </summary>
		private void SubscribeCountryChecknessChanged(RegionNode item)
		{
			foreach (var c in item.Children)
			{
				if (c is RegionNode childModel)
				{
					SubscribeCountryChecknessChanged(childModel);
				}
				if (c is LeafItem countryItem)
				{
					countryItem.PropertyChanged += OnCountryCheckednessChanged;
				}
			}
		}

		/// <summary>
		/// Rebuilds both display trees from RootRegion for the given depth and replaces both root
		/// fields. The lists and leaf handlers aren't touched here; HandleDepthChanged rewires
		/// them.
		/// </summary>
		public void RefreshDataTree(ProvisionMode depth)
		{
			_depth = depth;
			var topLevelWithoutContextDepth = RootRegion;
			var alteredTree = CreateLevelWithoutContext(topLevelWithoutContextDepth, depth);
			_treeModelOneLevelRoot = alteredTree.GetLevelRoot();
			_treeModelFlatRoot = alteredTree.GetCategoryRoot();
			NotifyDataChanged();
		}

		/// <summary>
		/// Copies the region layout with new RegionNode objects but reuses the same leaf objects,
		/// so both lists toggle one shared set of leaves.
		/// </summary>
		private RegionNode CreateCategoryWithoutContext(RegionNode treeModel)
		{
			var children = GetCategoryChildrenWithoutContext(treeModel.Children);
			return new RegionNode(treeModel.CategoryName, treeModel.KeepWhenDepth, children);
		}

		private TreeItemBase[] GetCategoryChildrenWithoutContext(TreeItemBase[] children)
		{
			return children.Select(b =>
			{
				if (b is LeafItem c)
					return c;
				return (TreeItemBase)CreateCategoryWithoutContext((RegionNode)b);
			}).ToArray();
		}

		/// <summary>
		/// Applies the depth rule to build the full tree, then derives the picked tree from it.
		/// </summary>
		private TreeRoots CreateLevelWithoutContext(RegionNode treeModel, ProvisionMode treeModelDepthFilter)
		{
			var children = GetLevelChildrenWithoutContext(treeModel, treeModelDepthFilter);
			var levelRoot = new RegionNode(treeModel.CategoryName, treeModel.KeepWhenDepth, children);
			return new TreeRoots(levelRoot, CreateCategoryWithoutContext(levelRoot));
		}

		/// <summary>
		/// Expands each child by the depth rule and sorts the combined list by FullName, so leaves
		/// lifted out of dropped regions are merged and sorted with their new siblings.
		/// </summary>
		private TreeItemBase[] GetLevelChildrenWithoutContext(RegionNode modal, ProvisionMode treeModelDepthFilter)
		{
			return modal.Children
				.SelectMany(a => GetChildrenForVariantWithoutContext(a, treeModelDepthFilter))
						.OrderBy(a => a.FullName)
				.ToArray();
		}

		/// <summary>
		/// Depth rule: a leaf becomes a new LeafItem. A region whose KeepWhenDepth is greater than
		/// depth is dropped and its expanded children take its place; any other region is recreated
		/// around its expanded children. Any other item type yields nothing.
		/// </summary>
		private TreeItemBase[] GetChildrenForVariantWithoutContext(TreeItemBase modal, ProvisionMode depth)
		{
			if (modal is LeafItem l)
			{
				return new TreeItemBase[] { new LeafItem(l) };
			}
			if (modal is RegionNode m)
			{
				if (depth < m.KeepWhenDepth)
				{
					return GetLevelChildrenWithoutContext(m, depth);
				}
				return new TreeItemBase[] { new RegionNode(m.CategoryName, m.KeepWhenDepth, GetLevelChildrenWithoutContext(m, depth)) };
			}

			return new TreeItemBase[0];
		}

		/// <summary>
		/// While text is present, _treeCategoryListBox filters by the text alone and
		/// _treeLevelListBox adds it on top of the checked test; clearing the box removes both.
		/// Surrounding whitespace is ignored, so "  x " searches for "x".
		/// </summary>
		private void SearchTextTextChanged(object sender, TextChangedEventArgs e)
		{
			var searchText = _searchText.Text.Trim();
			if (!IsNullOrWhiteSpace(searchText))
			{
				_customFilter.Value = searchText;
				_treeModelFlatFilter.IsSearchActive = true;

				_treeCategoryListBox.DataFilter = _customFilter;
				_treeCategoryListBox.IsFilterActive = true;
			}
			else
			{
				_customFilter.Value = null;
				_treeModelFlatFilter.IsSearchActive = false;
				_treeCategoryListBox.DataFilter = null;
				_treeCategoryListBox.IsFilterActive = false;
			}

			// Forces the picked list to re-filter, whether or not setting Value raised a change.
			_treeModelFlatFilter.OnFilterChanged();
		}

		/// <summary>
		/// Toggles the given leaves as a group: if all are checked they are all unchecked,
		/// otherwise all become checked. For example, 3 leaves with 2 checked all become checked,
		/// and a second Space unchecks all 3. The selection is published once at the end.
		/// </summary>
		private void ResetAndCheckItem(List<LeafItem> nodesWithDepthId)
		{
			if (!nodesWithDepthId.Any())
			{
				return;
			}
			bool isCheck = nodesWithDepthId.All(c => c.IsChecked) ? false : true;
			_isLoadingSelectionFromCategoryChange = true;
			foreach (var nodeWithDepthId in nodesWithDepthId)
			{
					nodeWithDepthId.IsChecked = isCheck;
			}
			_isLoadingSelectionFromCategoryChange = false;
			UpdateSelectedCountriesFromSelection(false);
		}

		/// <summary>
		/// Unchecks every given leaf and publishes once; the filter refresh then drops them from
		/// the picked list.
		/// </summary>
		private void ResetAndCheckChildrenItems(List<LeafItem> nodesWithDepthId)
		{
			if (!nodesWithDepthId.Any())
			{
				return;
			}
			bool isCheck = false;
			_isLoadingSelectionFromCategoryChange = true;
			foreach (var nodeWithDepthId in nodesWithDepthId)
			{
				nodeWithDepthId.IsChecked = isCheck;
			}
			_isLoadingSelectionFromCategoryChange = false;
			UpdateSelectedCountriesFromSelection(false);
		}


		/// <summary>
		/// Only selected leaves count; selected regions are ignored. Space is marked handled even
		/// when no leaf is selected.
		/// </summary>
		private void ItemKeyDownResetList(KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				var selectedItems = _treeCategoryListBox.SelectedItems
					.OfType<LeafItem>()
					.ToArray();
				e.Handled = true;


				if (!selectedItems.Any())
				{
					return;
				}

				ResetAndCheckItem(selectedItems.ToList());
			}
		}

		/// <summary>
		/// Space in the picked list unchecks the selected leaves; selected regions are ignored.
		/// </summary>
		private void ItemKeyDownResetTree(KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				var selectedItems = _treeLevelListBox.SelectedItems
					.OfType<LeafItem>();
				e.Handled = true;

				if (!selectedItems.Any())
				{
					return;
				}

				ResetAndCheckChildrenItems(selectedItems.ToList());
			}
		}


		private void TreeResetListKeyDown(object sender, KeyEventArgs e)
		{
			ItemKeyDownResetList(e);
		}

		private void TreeResetTreeKeyDown(object sender, KeyEventArgs e)
		{
			ItemKeyDownResetTree(e);
		}

		private void CheckCountriesFromList(object sender, MouseButtonEventArgs e)
		{
			SetCheckedOnDoubleClickedItem(_treeCategoryListBox, e, true);
		}

		private void RemoveCountriesFromTree(object sender, MouseButtonEventArgs e)
		{
			SetCheckedOnDoubleClickedItem(_treeLevelListBox, e, false);
		}

		/// <summary>
		/// Walks up from the clicked element to the list. Once inside a TreeListViewItem it sets
		/// the check state of the list's SelectedItem if that is a leaf. A double-click on a
		/// region, or outside any item, changes nothing.
		/// </summary>
		private void SetCheckedOnDoubleClickedItem(TreeListView listBox, MouseButtonEventArgs e, bool isChecked)
		{
			var element = (DependencyObject)e.OriginalSource;
			while (element != null && element != listBox)
			{
				if (element is TreeListViewItem)
				{
					if (!(listBox.SelectedItem is LeafItem item))
						break;

					_isLoadingSelectionFromCategoryChange = true;
					item.IsChecked = isChecked;
					_isLoadingSelectionFromCategoryChange = false;
					UpdateSelectedCountriesFromSelection(false);
					return;
				}

				// Text elements such as Run aren't visuals, so their logical Parent is followed;
				// VisualTreeHelper.GetParent would throw on them.
				element = element is TextElement textElement
					? textElement.Parent
					: VisualTreeHelper.GetParent(element);
			}
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			HandleDepthChangedRequested();
		}

		/// <summary>
		/// Maps the selected mode item's Tag to a depth: "Flat" and "OneLevel" choose those modes,
		/// and any other string chooses TwoLevels. No selected ListBoxItem or a missing Tag leaves
		/// everything as is.
		/// </summary>
		private void HandleDepthChangedRequested()
		{
			if (!_hasLoaded)
				return;
			if (_isCategoryViewChangeInProgress)
				return;


			var depth = ProvisionMode.TwoLevels;
			if (!(_levelsModeCategory.SelectedItem is ListBoxItem currentSelection))
				return;

			var tag = currentSelection.Tag as string;
			if (tag == null)
				return;

			if (tag == ProvisionMode.Flat.ToString())
			{
				depth = ProvisionMode.Flat;
			}
			else if (tag == ProvisionMode.OneLevel.ToString()) { depth = ProvisionMode.OneLevel; }

			HandleDepthChanged(depth);
		}

		/// <summary>
		/// Order matters. First the current checks are saved and handlers come off the old leaves,
		/// then the trees are rebuilt. Next the saved codes go onto the new leaves with handlers
		/// attached, and only then are the new roots handed to the lists.
		/// </summary>
		private void HandleDepthChanged(ProvisionMode depth)
		{
			UpdateSelectedCountriesFromSelection(true);
			var before = _selectedCountryCodes.Value;
			RefreshDataTree(depth);
			_isCategoryViewChangeInProgress = true;
			var after = _depth.ToString();
			// Picks, among the already selected items, the one whose Tag names the new depth; if
			// none matches, SelectedItem becomes null.
			_levelsModeCategory.SelectedItem = _levelsModeCategory.SelectedItems.OfType<ListBoxItem>()
				.FirstOrDefault(l => after == l.Tag as string);
			_isCategoryViewChangeInProgress = false;
			SetSelectedCountriesTo(before, true);

			_treeCategoryListBox.RootItem = _treeModelOneLevelRoot;
			// Flat mode has no nesting, so indents are zero; other modes indent 20 at the top
			// level and 12 per level.
			_treeCategoryListBox.IndentIncrement = depth == ProvisionMode.Flat ? 0 : 12;

			_treeCategoryListBox.TopLevelIndent = depth == ProvisionMode.Flat ? 0 : 20;
			_treeLevelListBox.RootItem = _treeModelFlatRoot;
			_treeLevelListBox.IndentIncrement = depth == ProvisionMode.Flat ? 0 : 12;
			_treeLevelListBox.TopLevelIndent = depth == ProvisionMode.Flat ? 0 : 20;
		}

		private void TreeKeyUpRemoveSemicolon(object sender, KeyEventArgs e)
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[RaisesChange]
		protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private void OnListBoxSelelctionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateEnabledTreeButtons();
		}

		/// <summary>
		/// Enables Select when the full list's selection can add checks and Unselect when the
		/// picked list's can remove them; neither is enabled in read-only mode.
		/// </summary>
		private void UpdateEnabledTreeButtons()
		{

			void UpdateCategoryCheckboxStates()
			{
				var anyItemSelectedCheckbox =
					_treeCategoryListBox.SelectedItems.OfType<LeafItem>().Any(i => !i.IsChecked);

				var oneCategorySelectedCheckBoxes = _treeCategoryListBox.SelectedItems.OfType<TreeItemBase>()
					.Select(i => i.DepthID).Distinct()
					.ToArray();

				// A selected unchecked leaf enables Select only if all selected items share one
				// DepthID, so two leaves with different DepthIDs disable it. Otherwise a
				// single-DepthID selection enables it when any leaf visited under the selected
				// items is unchecked. An empty selection has no DepthID and disables it.
				if (anyItemSelectedCheckbox)
				{
					if (oneCategorySelectedCheckBoxes.Length != 1)
						anyItemSelectedCheckbox = false;
				}
				else if (oneCategorySelectedCheckBoxes.Length == 1)
				{
					var selectedCategoriesCheckedBoxes = new List<LeafItem>();
					var pickedTreeItemsCheckBox = _treeCategoryListBox.SelectedItems.OfType<TreeItemBase>().ToArray();
					foreach (var pickedTreeItemCheckBox in pickedTreeItemsCheckBox)
					{
						pickedTreeItemCheckBox.VisitChildren(item =>
						{
							if (!item.IsChecked)
								selectedCategoriesCheckedBoxes.Add(item);
						});
					}

					if (selectedCategoriesCheckedBoxes.Any())
						anyItemSelectedCheckbox = true;
				}

				bool anyCategorySelected =
					_treeLevelListBox.SelectedItems.OfType<LeafItem>().Any();

				var oneCategoryUnselectedTreeListTreeCategoryList = _treeLevelListBox.SelectedItems.OfType<TreeItemBase>()
					.Select(i => i.DepthID)
					.Distinct().ToArray();

				// Same rule for the picked list, looking for checked leaves instead.
				if (anyCategorySelected)
				{
					if (oneCategoryUnselectedTreeListTreeCategoryList.Length != 1)
						anyCategorySelected = false;
				}
				else if (oneCategoryUnselectedTreeListTreeCategoryList.Length == 1)
				{
					var unselectedCategoryCheckedBoxes = new List<LeafItem>();
					var pickedTreeItemsCheckBox = _treeLevelListBox.SelectedItems.OfType<TreeItemBase>().ToArray();
					foreach (var pickedTreeItemCheckBox in pickedTreeItemsCheckBox)
					{
						pickedTreeItemCheckBox.VisitChildren(item =>
						{
							if (item.IsChecked)
								unselectedCategoryCheckedBoxes.Add(item);
						});
					}

					if (unselectedCategoryCheckedBoxes.Any())
						anyCategorySelected = true;
				}

				SelectCategoryButton.IsEnabled = anyItemSelectedCheckbox && !IsReadOnly;
				UnselectCategoryButton.IsEnabled = anyCategorySelected && !IsReadOnly;
			}

			UpdateCategoryCheckboxStates();
		}

		/// <summary>
		/// Checks every leaf under each selected item of the full list as one bulk edit, then
		/// publishes once.
		/// </summary>
		private void SelectDepthCategoryClick(object sender, RoutedEventArgs e)
		{
			var selectedTopLevelItems = _treeCategoryListBox.SelectedItems
				.OfType<TreeItemBase>()
				.ToArray();

			if (!selectedTopLevelItems.Any())
				return;
			_isLoadingSelectionFromCategoryChange = true;

			foreach (var selectedTopLevelItem in selectedTopLevelItems)
			{
				selectedTopLevelItem.VisitChildren(item =>
				{
					item.IsChecked = true;
				});
			}
			_isLoadingSelectionFromCategoryChange = false;
			UpdateSelectedCountriesFromSelection(false);
		}

		/// <summary>
		/// Unchecks every leaf under each selected item of the picked list as one bulk edit, then
		/// publishes once.
		/// </summary>
		private void UnselectCountryCategoryClick(object sender, RoutedEventArgs e)
		{
			var selectedCategoryItems = _treeLevelListBox.SelectedItems
				.OfType<TreeItemBase>()
				.ToArray();

			if (!selectedCategoryItems.Any())
				return;
			_isLoadingSelectionFromCategoryChange = true;
			foreach (var selectedCategoryItem in selectedCategoryItems)
			{
				selectedCategoryItem.VisitChildren(item =>
				{
					item.IsChecked = false;
				});
			}
			_isLoadingSelectionFromCategoryChange = false;
			UpdateSelectedCountriesFromSelection(false);
		}

		/// <summary>
		/// A leaf passes only when checked and, during a search, when the text filter also passes
		/// it; a region shows only through passing descendants.
		/// </summary>
		private sealed class CategoryFilter : IDataFilter
		{
			private readonly SearchTextFilter _textFilter;

			public CategoryFilter(SearchTextFilter textFilter)
			{
				_textFilter = textFilter;
				// Relays the text filter's changes so the picked list re-filters when the search
				// changes.
				_textFilter.SubscribeFilterChanged(OnTextFilterChanged);
			}

			public bool IsSearchActive { get; set; }

			public bool IsEnabled { get; set; }

			public event EventHandler FilterChanged;

			private static DataFilterResult FilterByCheckedness(object item)
			{
				if (item is RegionNode)
				{
					return DataFilterResult.IncludedByDescendants;
				}
				if (item is LeafItem leaf)
				{
					if (!leaf.IsChecked)
					{
						return DataFilterResult.ExcludedWithDescendants;
					}
					return DataFilterResult.Included;
				}
				return DataFilterResult.Included;
			}

			public void OnFilterChanged()
			{
				FilterChanged?.Invoke(this, null);
			}

			public DataFilterResult Filter(object item, object context)
			{
				var result = FilterByCheckedness(item);
				// The text step only narrows what passes the checked test. Any Excluded it returns
				// for a country becomes ExcludedWithDescendants; a region still shows by descendants.
				if (IsSearchActive && result != DataFilterResult.ExcludedWithDescendants)
				{
					var textResult = _textFilter.Filter(item, context);
					if (textResult != DataFilterResult.Excluded)
					{
						return textResult;
					}
					return item is RegionNode ? result : DataFilterResult.ExcludedWithDescendants;
				}
				return result;
			}

			private void OnTextFilterChanged(object sender, EventArgs e)
			{
				OnFilterChanged();
			}
		}

		/// <summary>
		/// Tells both lists how to walk the model: regions expose Children, leaves have none, and
		/// both are searched by FullName.
		/// </summary>
		private sealed class CountryItemAdapter : TreeListBoxItemAdapter
		{
			private readonly bool _isSelectionView;

			public CountryItemAdapter(bool isSelectionView)
			{
				_isSelectionView = isSelectionView;
			}

			public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
			{
				if (item is RegionNode node)
				{
					return node.Children;
				}
				return null;
			}

			public override bool CanHaveChildren(TreeListBox ownerControl, object item)
			{
				return item is RegionNode;
			}

			public override string GetSearchText(TreeListBox ownerControl, object item)
			{
				if (item is LeafItem leaf)
				{
					return leaf.FullName;
				}
				if (item is RegionNode node)
				{
					return node.FullName;
				}
				return null;
			}
		}

		/// <summary>
		/// Pairs the two roots from one build: the level root feeds _treeCategoryListBox and the
		/// category root feeds _treeLevelListBox.
		/// </summary>
		private readonly struct TreeRoots
		{
			private readonly RegionNode _levelRoot;
			private readonly RegionNode _categoryRoot;

			public TreeRoots(RegionNode levelRoot, RegionNode categoryRoot)
			{
				_levelRoot = levelRoot;
				_categoryRoot = categoryRoot;
			}

			public RegionNode GetLevelRoot()
			{
				return _levelRoot;
			}

			public RegionNode GetCategoryRoot()
			{
				return _categoryRoot;
			}
		}
	}
}
