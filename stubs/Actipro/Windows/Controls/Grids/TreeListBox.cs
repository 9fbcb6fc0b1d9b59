// Stand-in for Actipro's TreeListBox (not the maker's code), written from the callers in this repo.
// A ListBox that shows a tree: RootItem and ItemAdapter give the tree, DataFilter (while IsFilterActive)
// hides items, and the visible rows (expanded branches only) are the ListBox's items, so SelectedItem,
// SelectedItems and containers are the data items themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows.Data.Filtering;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListBox : ListBox
    {
        private const int MaxDepth = 256;

        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(
            nameof(RootItem), typeof(object), typeof(TreeListBox), new PropertyMetadata(null, OnTreeChanged));

        public static readonly DependencyProperty ItemAdapterProperty = DependencyProperty.Register(
            nameof(ItemAdapter), typeof(TreeListBoxItemAdapter), typeof(TreeListBox), new PropertyMetadata(null, OnTreeChanged));

        public static readonly DependencyProperty IsRootItemVisibleProperty = DependencyProperty.Register(
            nameof(IsRootItemVisible), typeof(bool), typeof(TreeListBox), new PropertyMetadata(true, OnTreeChanged));

        public static readonly DependencyProperty DataFilterProperty = DependencyProperty.Register(
            nameof(DataFilter), typeof(IDataFilter), typeof(TreeListBox), new PropertyMetadata(null, OnDataFilterChanged));

        public static readonly DependencyProperty IsFilterActiveProperty = DependencyProperty.Register(
            nameof(IsFilterActive), typeof(bool), typeof(TreeListBox), new PropertyMetadata(false, OnTreeChanged));

        public static readonly DependencyProperty IndentIncrementProperty = DependencyProperty.Register(
            nameof(IndentIncrement), typeof(double), typeof(TreeListBox), new PropertyMetadata(16.0, OnIndentChanged));

        public static readonly DependencyProperty TopLevelIndentProperty = DependencyProperty.Register(
            nameof(TopLevelIndent), typeof(double), typeof(TreeListBox), new PropertyMetadata(16.0, OnIndentChanged));

        public static readonly RoutedEvent ItemDefaultActionExecutingEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemDefaultActionExecuting), RoutingStrategy.Bubble, typeof(EventHandler<TreeListBoxItemEventArgs>), typeof(TreeListBox));

        private static readonly TreeListBoxItemAdapter DefaultAdapter = new TreeListBoxItemAdapter();

        private readonly Dictionary<object, RowInfo> rowInfos = new Dictionary<object, RowInfo>(ReferenceComparer.Instance);
        private readonly HashSet<object> hiddenByFilter = new HashSet<object>(ReferenceComparer.Instance);
        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        private readonly SelectedTreeItemCollection selectedItems;
        private ObservableCollection<object> rows = new ObservableCollection<object>();
        private bool refreshing;
        private bool refreshPending;
        private bool filterInEffect;
        private DataTemplate? rowTemplate;
        private DataTemplate? rowTemplateFor;
        private DataTemplateSelector? rowTemplateSelectorFor;

        public TreeListBox()
        {
            selectedItems = new SelectedTreeItemCollection(() => base.SelectedItems);
            ItemsSource = rows;
            Loaded += (s, e) => Refresh();
            Unloaded += (s, e) => Unwatch();
        }

        /// <summary>Raised when an item is double-clicked or Enter is pressed on it; unless cancelled or handled, the item then expands or collapses.</summary>
        public event EventHandler<TreeListBoxItemEventArgs> ItemDefaultActionExecuting
        {
            add => AddHandler(ItemDefaultActionExecutingEvent, value);
            remove => RemoveHandler(ItemDefaultActionExecutingEvent, value);
        }

        /// <summary>The top of the tree.</summary>
        public object? RootItem
        {
            get => GetValue(RootItemProperty);
            set => SetValue(RootItemProperty, value);
        }

        /// <summary>Gives the children, expansion state and search text of items. Without one, no item has children.</summary>
        public TreeListBoxItemAdapter? ItemAdapter
        {
            get => (TreeListBoxItemAdapter?)GetValue(ItemAdapterProperty);
            set => SetValue(ItemAdapterProperty, value);
        }

        /// <summary>When false, the root's children are the top-level rows. True by default.</summary>
        public bool IsRootItemVisible
        {
            get => (bool)GetValue(IsRootItemVisibleProperty);
            set => SetValue(IsRootItemVisibleProperty, value);
        }

        /// <summary>Applied while <see cref="IsFilterActive"/> is true and the filter's IsEnabled is true.</summary>
        public IDataFilter? DataFilter
        {
            get => (IDataFilter?)GetValue(DataFilterProperty);
            set => SetValue(DataFilterProperty, value);
        }

        public bool IsFilterActive
        {
            get => (bool)GetValue(IsFilterActiveProperty);
            set => SetValue(IsFilterActiveProperty, value);
        }

        /// <summary>Extra left indent per tree level.</summary>
        public double IndentIncrement
        {
            get => (double)GetValue(IndentIncrementProperty);
            set => SetValue(IndentIncrementProperty, value);
        }

        /// <summary>Width reserved on every row for the expander.</summary>
        public double TopLevelIndent
        {
            get => (double)GetValue(TopLevelIndentProperty);
            set => SetValue(TopLevelIndentProperty, value);
        }

        /// <summary>The selected items (a live view of the ListBox selection).</summary>
        public new ISelectedTreeItemCollection SelectedItems => selectedItems;

        private TreeListBoxItemAdapter Adapter => ItemAdapter ?? DefaultAdapter;

        /// <summary>Expands the item's ancestors and scrolls the item into view.</summary>
        public void BringItemIntoView(object item)
        {
            if (item == null)
                return;
            var path = FindAncestors(item);
            if (path != null)
            {
                bool changed = false;
                foreach (var ancestor in path)
                {
                    if (!Adapter.GetIsExpanded(this, ancestor))
                    {
                        Adapter.SetIsExpanded(this, ancestor, true);
                        changed = true;
                    }
                }
                if (changed)
                    Refresh();
            }
            ScrollIntoView(item);
        }

        /// <summary>A navigator whose cursor starts on <paramref name="item"/>.</summary>
        public ITreeItemNavigator GetItemNavigator(object item)
        {
            return new TreeItemNavigator(this, item);
        }

        protected override DependencyObject GetContainerForItemOverride() => new TreeListBoxItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListBoxItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is TreeListBoxItem container && !ReferenceEquals(container, item))
            {
                container.ContentTemplateSelector = null;
                container.ContentTemplate = GetRowTemplate();
                ApplyRow(container, item);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var item = SelectedItem;
            // Only when a row itself has focus, so keys typed into a cell's own controls are left alone.
            if (item != null && !e.Handled && e.OriginalSource is TreeListBoxItem && Keyboard.Modifiers == ModifierKeys.None && rowInfos.TryGetValue(item, out var info))
            {
                switch (e.Key)
                {
                    case Key.Enter:
                        ExecuteDefaultAction(item);
                        e.Handled = true;
                        return;
                    case Key.Right when info.CanHaveChildren && !info.IsExpanded:
                        SetItemExpanded(item, true);
                        e.Handled = true;
                        return;
                    case Key.Left when info.CanHaveChildren && info.IsExpanded:
                        SetItemExpanded(item, false);
                        e.Handled = true;
                        return;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>The template of one row's content; a TreeListView returns its cell row instead.</summary>
        internal virtual DataTemplate GetRowTemplate()
        {
            if (rowTemplate != null && ReferenceEquals(rowTemplateFor, ItemTemplate) && ReferenceEquals(rowTemplateSelectorFor, ItemTemplateSelector))
                return rowTemplate;

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding());
            if (ItemTemplate != null)
                content.SetValue(ContentPresenter.ContentTemplateProperty, ItemTemplate);
            if (ItemTemplateSelector != null)
                content.SetValue(ContentPresenter.ContentTemplateSelectorProperty, ItemTemplateSelector);

            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.AppendChild(TreeListBoxItem.CreateExpanderFactory());
            row.AppendChild(content);

            rowTemplateFor = ItemTemplate;
            rowTemplateSelectorFor = ItemTemplateSelector;
            return rowTemplate = new DataTemplate { VisualTree = row };
        }

        /// <summary>Rebuilds the visible rows now.</summary>
        internal void Refresh()
        {
            if (refreshing)
            {
                ScheduleRefresh();
                return;
            }

            refreshing = true;
            try
            {
                Unwatch();
                rowInfos.Clear();
                hiddenByFilter.Clear();
                var filter = DataFilter;
                filterInEffect = IsFilterActive && filter != null && filter.IsEnabled;

                var output = new List<object>();
                var root = RootItem;
                if (root != null)
                {
                    if (IsRootItemVisible)
                    {
                        Visit(root, null, 0, output);
                    }
                    else
                    {
                        foreach (var child in ChildrenOf(root, watch: true))
                            Visit(child, null, 0, output);
                    }
                }
                ApplyRows(output);
            }
            finally
            {
                refreshing = false;
            }
            UpdateContainers();
        }

        internal void SetItemExpanded(object item, bool expanded)
        {
            if (Adapter.GetIsExpanded(this, item) != expanded)
                Adapter.SetIsExpanded(this, item, expanded);
            Refresh();
        }

        internal void ExecuteDefaultAction(object item)
        {
            var args = new TreeListBoxItemEventArgs(ItemDefaultActionExecutingEvent, this, item);
            RaiseEvent(args);
            if (args.Cancel || args.Handled)
                return;
            if (rowInfos.TryGetValue(item, out var info) && info.CanHaveChildren)
                SetItemExpanded(item, !info.IsExpanded);
        }

        /// <summary>The item's parent in the tree; null for a top-level row. False when the item is not in the tree.</summary>
        internal bool TryGetParent(object item, out object? parent)
        {
            if (rowInfos.TryGetValue(item, out var info))
            {
                parent = info.Parent;
                return true;
            }
            var ancestors = FindAncestors(item);
            parent = ancestors != null && ancestors.Count > 0 ? ancestors[ancestors.Count - 1] : null;
            return ancestors != null;
        }

        /// <summary>The children of <paramref name="parent"/> (or the top-level items), without those the filter hides.</summary>
        internal IList<object> GetSiblings(object? parent)
        {
            IEnumerable<object> items;
            if (parent != null)
                items = ChildrenOf(parent, watch: false);
            else if (RootItem == null)
                items = Array.Empty<object>();
            else if (IsRootItemVisible)
                items = new[] { RootItem };
            else
                items = ChildrenOf(RootItem, watch: false);
            return items.Where(i => !hiddenByFilter.Contains(i)).ToList();
        }

        private static void OnTreeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeListBox)d).Refresh();
        }

        private static void OnIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeListBox)d).UpdateContainers();
        }

        private static void OnDataFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (TreeListBox)d;
            if (e.OldValue is IDataFilter oldFilter)
                oldFilter.FilterChanged -= tree.OnFilterChanged;
            if (e.NewValue is IDataFilter newFilter)
                newFilter.FilterChanged += tree.OnFilterChanged;
            tree.Refresh();
        }

        private void OnFilterChanged(object? sender, EventArgs e)
        {
            if (!IsFilterActive)
                return;
            if (CheckAccess())
                Refresh();
            else
                ScheduleRefresh();
        }

        private void OnWatchedCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleRefresh();
        }

        private void ScheduleRefresh()
        {
            if (refreshPending)
                return;
            refreshPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                refreshPending = false;
                Refresh();
            }));
        }

        /// <summary>Adds the item's row (and its visible descendants) to output; returns whether the item is shown.</summary>
        private bool Visit(object item, object? parent, int depth, List<object> output)
        {
            if (item == null || depth > MaxDepth)
                return false;

            var result = filterInEffect ? DataFilter!.Filter(item, this) : DataFilterResult.Included;
            if (result == DataFilterResult.ExcludedWithDescendants)
            {
                hiddenByFilter.Add(item);
                return false;
            }

            bool canHaveChildren = Adapter.CanHaveChildren(this, item);
            // While filtering, a row shown only for its descendants is opened so those can be seen.
            bool expanded = canHaveChildren && (Adapter.GetIsExpanded(this, item) || (filterInEffect && result != DataFilterResult.Included));

            var childRows = new List<object>();
            bool anyChildShown = false;
            if (canHaveChildren && (expanded || filterInEffect))
            {
                foreach (var child in ChildrenOf(item, watch: true))
                    anyChildShown |= Visit(child, item, depth + 1, childRows);
            }

            bool shown = !filterInEffect || result == DataFilterResult.Included || anyChildShown;
            if (!shown)
            {
                hiddenByFilter.Add(item);
                return false;
            }

            rowInfos[item] = new RowInfo(parent, depth, canHaveChildren, expanded);
            output.Add(item);
            if (expanded)
                output.AddRange(childRows);
            return true;
        }

        private List<object> ChildrenOf(object item, bool watch)
        {
            var children = Adapter.GetChildren(this, item);
            if (children == null)
                return new List<object>();
            if (watch && children is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += OnWatchedCollectionChanged;
                watched.Add(observable);
            }
            return children.Cast<object>().Where(c => c != null).ToList();
        }

        private void Unwatch()
        {
            foreach (var observable in watched)
                observable.CollectionChanged -= OnWatchedCollectionChanged;
            watched.Clear();
        }

        /// <summary>Ancestors of the item from the top-level item down to its parent; null when the item is not in the tree.</summary>
        private List<object>? FindAncestors(object item)
        {
            var root = RootItem;
            if (root == null)
                return null;
            var path = new List<object>();
            if (IsRootItemVisible)
                return Search(root, item, path, 0) ? path : null;
            foreach (var child in ChildrenOf(root, watch: false))
            {
                if (Search(child, item, path, 0))
                    return path;
            }
            return null;
        }

        private bool Search(object node, object target, List<object> path, int depth)
        {
            if (ReferenceEquals(node, target))
                return true;
            if (depth > MaxDepth || !Adapter.CanHaveChildren(this, node))
                return false;
            path.Add(node);
            foreach (var child in ChildrenOf(node, watch: false))
            {
                if (Search(child, target, path, depth + 1))
                    return true;
            }
            path.RemoveAt(path.Count - 1);
            return false;
        }

        private void ApplyRows(List<object> output)
        {
            var wanted = new HashSet<object>(output, ReferenceComparer.Instance);
            int kept = rows.Count(r => wanted.Contains(r));
            if (rows.Count == 0 || kept * 2 < output.Count)
            {
                // Mostly new rows: swap the whole list in one go and put back what was selected.
                var selected = base.SelectedItems.Cast<object>().Where(wanted.Contains).ToList();
                rows = new ObservableCollection<object>(output);
                ItemsSource = rows;
                foreach (var item in selected)
                {
                    if (SelectionMode == SelectionMode.Single)
                    {
                        SelectedItem = item;
                        break;
                    }
                    base.SelectedItems.Add(item);
                }
                return;
            }

            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(rows[i]))
                    rows.RemoveAt(i);
            }
            for (int i = 0; i < output.Count; i++)
            {
                if (i < rows.Count && ReferenceEquals(rows[i], output[i]))
                    continue;
                int existing = -1;
                for (int j = i + 1; j < rows.Count; j++)
                {
                    if (ReferenceEquals(rows[j], output[i]))
                    {
                        existing = j;
                        break;
                    }
                }
                if (existing >= 0)
                    rows.Move(existing, i);
                else
                    rows.Insert(i, output[i]);
            }
            while (rows.Count > output.Count)
                rows.RemoveAt(rows.Count - 1);
        }

        private void UpdateContainers()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is TreeListBoxItem container)
                    ApplyRow(container, rows[i]);
            }
        }

        private void ApplyRow(TreeListBoxItem container, object item)
        {
            if (rowInfos.TryGetValue(item, out var info))
                container.ApplyRow(info.CanHaveChildren, info.IsExpanded, info.Depth, IndentIncrement, TopLevelIndent);
        }

        private readonly struct RowInfo
        {
            public RowInfo(object? parent, int depth, bool canHaveChildren, bool isExpanded)
            {
                Parent = parent;
                Depth = depth;
                CanHaveChildren = canHaveChildren;
                IsExpanded = isExpanded;
            }

            public object? Parent { get; }

            public int Depth { get; }

            public bool CanHaveChildren { get; }

            public bool IsExpanded { get; }
        }

        private sealed class TreeItemNavigator : ITreeItemNavigator
        {
            private readonly TreeListBox owner;

            public TreeItemNavigator(TreeListBox owner, object item)
            {
                this.owner = owner;
                CurrentItem = item;
            }

            public object CurrentItem { get; private set; }

            public bool GoToParent()
            {
                if (owner.TryGetParent(CurrentItem, out var parent) && parent != null)
                {
                    CurrentItem = parent;
                    return true;
                }
                return false;
            }

            public bool GoToNextSibling() => Step(+1);

            public bool GoToPreviousSibling() => Step(-1);

            private bool Step(int direction)
            {
                if (!owner.TryGetParent(CurrentItem, out var parent))
                    return false;
                var siblings = owner.GetSiblings(parent);
                int index = -1;
                for (int i = 0; i < siblings.Count; i++)
                {
                    if (ReferenceEquals(siblings[i], CurrentItem))
                    {
                        index = i;
                        break;
                    }
                }
                int next = index + direction;
                if (index < 0 || next < 0 || next >= siblings.Count)
                    return false;
                CurrentItem = siblings[next];
                return true;
            }
        }
    }
}
