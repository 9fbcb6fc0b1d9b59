// Stand-in for Actipro's TreeListView (not the maker's code), written from the callers in this repo.
// A TreeListBox with columns. Each visible TreeListViewColumn is shown through a WPF GridViewColumn in a
// GridViewHeaderRowPresenter (the header, template part PART_Header) and one GridViewRowPresenter per row;
// the first visible column's cells carry the tree's indent and expander. Dragging headers reorders
// Columns, right-clicking the header opens a column chooser menu, "*" widths share the free width.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ActiproSoftware.Windows.Controls.Grids
{
    [TemplatePart(Name = HeaderPartName, Type = typeof(GridViewHeaderRowPresenter))]
    public class TreeListView : TreeListBox
    {
        private const string HeaderPartName = "PART_Header";
        // The template's two scroll viewers carry the names that callers look for.
        private const string HeaderScrollViewerName = "ELV_ScrollViewer";
        private const string BodyScrollViewerName = "ListPanelScrollViewer";

        public static readonly RoutedEvent ColumnHeaderTappedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColumnHeaderTapped), RoutingStrategy.Direct, typeof(EventHandler<TreeListViewColumnEventArgs>), typeof(TreeListView));

        public static readonly RoutedEvent ColumnHeaderMenuRequestedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColumnHeaderMenuRequested), RoutingStrategy.Direct, typeof(EventHandler<TreeListViewColumnMenuEventArgs>), typeof(TreeListView));

        public static readonly RoutedEvent ColumnIsVisibleChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColumnIsVisibleChanged), RoutingStrategy.Direct, typeof(EventHandler<TreeListViewColumnEventArgs>), typeof(TreeListView));

        public static readonly RoutedEvent ColumnReorderedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColumnReordered), RoutingStrategy.Direct, typeof(EventHandler<TreeListViewColumnEventArgs>), typeof(TreeListView));

        public static readonly RoutedEvent ColumnsResizedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColumnsResized), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TreeListView));

        private readonly GridViewColumnCollection gridColumns = new GridViewColumnCollection();
        private readonly Dictionary<TreeListViewColumn, Mirror> mirrors = new Dictionary<TreeListViewColumn, Mirror>();
        private readonly Dictionary<GridViewColumn, TreeListViewColumn> columnsByMirror = new Dictionary<GridViewColumn, TreeListViewColumn>();
        private GridViewHeaderRowPresenter? header;
        private ScrollViewer? headerScrollViewer;
        private ScrollViewer? bodyScrollViewer;
        private DataTemplate? rowTemplate;
        private bool syncingMirrors;
        private bool resizePending;

        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public TreeListView()
        {
            Columns = new ObservableCollection<TreeListViewColumn>();
            Columns.CollectionChanged += OnColumnsChanged;
            gridColumns.CollectionChanged += OnGridColumnsChanged;
            SizeChanged += (s, e) => UpdateStarWidths();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnHeaderClick));
            AddHandler(MouseRightButtonUpEvent, new MouseButtonEventHandler(OnHeaderRightButtonUp));
        }

        /// <summary>Raised when a column header is clicked.</summary>
        public event EventHandler<TreeListViewColumnEventArgs> ColumnHeaderTapped
        {
            add => AddHandler(ColumnHeaderTappedEvent, value);
            remove => RemoveHandler(ColumnHeaderTappedEvent, value);
        }

        /// <summary>Raised before the column header menu opens; handlers may change the menu, or handle the event to keep it closed.</summary>
        public event EventHandler<TreeListViewColumnMenuEventArgs> ColumnHeaderMenuRequested
        {
            add => AddHandler(ColumnHeaderMenuRequestedEvent, value);
            remove => RemoveHandler(ColumnHeaderMenuRequestedEvent, value);
        }

        public event EventHandler<TreeListViewColumnEventArgs> ColumnIsVisibleChanged
        {
            add => AddHandler(ColumnIsVisibleChangedEvent, value);
            remove => RemoveHandler(ColumnIsVisibleChangedEvent, value);
        }

        /// <summary>Raised after the user drags a column header to a new place.</summary>
        public event EventHandler<TreeListViewColumnEventArgs> ColumnReordered
        {
            add => AddHandler(ColumnReorderedEvent, value);
            remove => RemoveHandler(ColumnReorderedEvent, value);
        }

        /// <summary>Raised (once per layout pass) after column widths change.</summary>
        public event RoutedEventHandler ColumnsResized
        {
            add => AddHandler(ColumnsResizedEvent, value);
            remove => RemoveHandler(ColumnsResizedEvent, value);
        }

        /// <summary>The columns, hidden ones included, in display order.</summary>
        public ObservableCollection<TreeListViewColumn> Columns { get; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (header != null)
                header.Columns = null;
            if (bodyScrollViewer != null)
                bodyScrollViewer.ScrollChanged -= OnBodyScrollChanged;

            header = GetTemplateChild(HeaderPartName) as GridViewHeaderRowPresenter;
            headerScrollViewer = GetTemplateChild(HeaderScrollViewerName) as ScrollViewer;
            bodyScrollViewer = GetTemplateChild(BodyScrollViewerName) as ScrollViewer;

            if (header != null)
                header.Columns = gridColumns;
            if (bodyScrollViewer != null)
                bodyScrollViewer.ScrollChanged += OnBodyScrollChanged;
        }

        protected override DependencyObject GetContainerForItemOverride() => new TreeListViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListViewItem;

        internal override DataTemplate GetRowTemplate()
        {
            if (rowTemplate != null)
                return rowTemplate;
            var presenter = new FrameworkElementFactory(typeof(GridViewRowPresenter));
            presenter.SetValue(GridViewRowPresenterBase.ColumnsProperty, gridColumns);
            presenter.SetBinding(GridViewRowPresenter.ContentProperty, new Binding());
            return rowTemplate = new DataTemplate { VisualTree = presenter };
        }

        internal double GetActualWidth(TreeListViewColumn column)
        {
            return column.IsVisible && mirrors.TryGetValue(column, out var mirror) && gridColumns.Contains(mirror.Column)
                ? mirror.Column.ActualWidth
                : double.NaN;
        }

        internal void OnColumnChanged(TreeListViewColumn column)
        {
            SyncMirrors();
        }

        internal void OnColumnIsVisibleChanged(TreeListViewColumn column)
        {
            SyncMirrors();
            RaiseEvent(new TreeListViewColumnEventArgs(ColumnIsVisibleChangedEvent, this, column));
        }

        private void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TreeListViewColumn column in e.OldItems)
                {
                    if (!Columns.Contains(column))
                        column.Owner = null;
                }
            }
            foreach (var column in Columns)
                column.Owner = this;
            SyncMirrors();
        }

        /// <summary>Makes the GridViewColumn list match the visible columns, in order.</summary>
        private void SyncMirrors()
        {
            syncingMirrors = true;
            try
            {
                foreach (var gone in mirrors.Keys.Where(c => !Columns.Contains(c)).ToList())
                {
                    var mirror = mirrors[gone];
                    ((INotifyPropertyChanged)mirror.Column).PropertyChanged -= OnMirrorPropertyChanged;
                    columnsByMirror.Remove(mirror.Column);
                    mirrors.Remove(gone);
                }

                var visible = Columns.Where(c => c.IsVisible).ToList();
                for (int i = 0; i < visible.Count; i++)
                {
                    var mirror = GetMirror(visible[i]);
                    ApplyColumn(visible[i], mirror, i == 0);
                    int index = gridColumns.IndexOf(mirror.Column);
                    if (index == i)
                        continue;
                    if (index >= 0)
                        gridColumns.Move(index, i);
                    else
                        gridColumns.Insert(i, mirror.Column);
                }
                while (gridColumns.Count > visible.Count)
                    gridColumns.RemoveAt(gridColumns.Count - 1);
            }
            finally
            {
                syncingMirrors = false;
            }
            UpdateStarWidths();
        }

        private Mirror GetMirror(TreeListViewColumn column)
        {
            if (!mirrors.TryGetValue(column, out var mirror))
            {
                mirror = new Mirror(new GridViewColumn());
                ((INotifyPropertyChanged)mirror.Column).PropertyChanged += OnMirrorPropertyChanged;
                mirrors.Add(column, mirror);
                columnsByMirror.Add(mirror.Column, column);
            }
            return mirror;
        }

        private static void ApplyColumn(TreeListViewColumn column, Mirror mirror, bool isFirst)
        {
            var grid = mirror.Column;
            grid.Header = column.Header ?? column.Title;

            if (!mirror.AppliedWidth.HasValue || !mirror.AppliedWidth.Value.Equals(column.Width))
            {
                mirror.AppliedWidth = column.Width;
                if (column.Width.IsAbsolute)
                    grid.Width = column.Width.Value;
                else if (column.Width.IsAuto)
                    grid.Width = double.NaN;
                // Star widths are set by UpdateStarWidths.
            }

            if (mirror.Built && mirror.IsFirst == isFirst && ReferenceEquals(mirror.Template, column.CellTemplate)
                && ReferenceEquals(mirror.Binding, column.DisplayMemberBinding))
                return;

            mirror.Built = true;
            mirror.IsFirst = isFirst;
            mirror.Template = column.CellTemplate;
            mirror.Binding = column.DisplayMemberBinding;
            if (isFirst)
            {
                grid.DisplayMemberBinding = null;
                grid.CellTemplate = CreateFirstCellTemplate(column);
            }
            else
            {
                grid.CellTemplate = column.CellTemplate;
                grid.DisplayMemberBinding = column.CellTemplate == null ? column.DisplayMemberBinding : null;
            }
        }

        /// <summary>The first column's cells: expander, then the column's own cell content.</summary>
        private static DataTemplate CreateFirstCellTemplate(TreeListViewColumn column)
        {
            FrameworkElementFactory content;
            if (column.CellTemplate == null && column.DisplayMemberBinding != null)
            {
                content = new FrameworkElementFactory(typeof(TextBlock));
                content.SetBinding(TextBlock.TextProperty, column.DisplayMemberBinding);
                content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            }
            else
            {
                content = new FrameworkElementFactory(typeof(ContentPresenter));
                content.SetBinding(ContentPresenter.ContentProperty, new Binding());
                if (column.CellTemplate != null)
                    content.SetValue(ContentPresenter.ContentTemplateProperty, column.CellTemplate);
            }

            var cell = new FrameworkElementFactory(typeof(DockPanel));
            cell.AppendChild(TreeListBoxItem.CreateExpanderFactory());
            cell.AppendChild(content);
            return new DataTemplate { VisualTree = cell };
        }

        private void UpdateStarWidths()
        {
            var visible = Columns.Where(c => c.IsVisible && mirrors.ContainsKey(c)).ToList();
            var stars = visible.Where(c => c.Width.IsStar).ToList();
            if (stars.Count == 0)
                return;

            double viewport = bodyScrollViewer != null && bodyScrollViewer.ViewportWidth > 0 ? bodyScrollViewer.ViewportWidth : ActualWidth;
            // Leave room for the row container's own border and padding.
            double available = viewport - 8 - visible.Where(c => !c.Width.IsStar).Sum(c => mirrors[c].Column.ActualWidth);
            double totalWeight = stars.Sum(c => c.Width.Value);
            if (available <= 0 || totalWeight <= 0)
                return;

            foreach (var column in stars)
            {
                double width = Math.Max(20, available * column.Width.Value / totalWeight);
                var grid = mirrors[column].Column;
                if (double.IsNaN(grid.Width) || Math.Abs(grid.Width - width) > 0.5)
                    grid.Width = width;
            }
        }

        private void OnMirrorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(GridViewColumn.ActualWidth) || resizePending)
                return;
            resizePending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                resizePending = false;
                UpdateStarWidths();
                RaiseEvent(new RoutedEventArgs(ColumnsResizedEvent, this));
            }));
        }

        private void OnGridColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingMirrors || e.Action != NotifyCollectionChangedAction.Move || e.NewItems == null || e.NewItems.Count == 0)
                return;
            // The user dragged a header. The collection cannot change during its own notification,
            // so Columns follows afterwards.
            if (e.NewItems[0] is GridViewColumn moved && columnsByMirror.TryGetValue(moved, out var column))
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => FollowHeaderOrder(column)));
        }

        private void FollowHeaderOrder(TreeListViewColumn column)
        {
            if (!mirrors.TryGetValue(column, out var mirror))
                return;
            int gridIndex = gridColumns.IndexOf(mirror.Column);
            int oldIndex = Columns.IndexOf(column);
            if (gridIndex < 0 || oldIndex < 0)
                return;

            var previous = gridIndex > 0 && columnsByMirror.TryGetValue(gridColumns[gridIndex - 1], out var p) ? p : null;
            var next = gridIndex + 1 < gridColumns.Count && columnsByMirror.TryGetValue(gridColumns[gridIndex + 1], out var n) ? n : null;
            var others = Columns.Where(c => c != column).ToList();
            int newIndex = previous != null ? others.IndexOf(previous) + 1 : next != null ? others.IndexOf(next) : 0;
            if (newIndex != oldIndex)
                Columns.Move(oldIndex, newIndex);
            else
                SyncMirrors();
            RaiseEvent(new TreeListViewColumnEventArgs(ColumnReorderedEvent, this, column));
        }

        private void OnBodyScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            headerScrollViewer?.ScrollToHorizontalOffset(e.HorizontalOffset);
            if (e.ViewportWidthChange != 0)
                UpdateStarWidths();
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader columnHeader && columnHeader.Column != null
                && columnsByMirror.TryGetValue(columnHeader.Column, out var column))
            {
                RaiseEvent(new TreeListViewColumnEventArgs(ColumnHeaderTappedEvent, this, column));
            }
        }

        private void OnHeaderRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (header == null || e.OriginalSource is not Visual source || !header.IsAncestorOf(source))
                return;
            e.Handled = true;
            ShowColumnMenu(header);
        }

        private void ShowColumnMenu(UIElement placementTarget)
        {
            var menu = new ContextMenu();
            var showAll = new MenuItem { Header = "Show All Columns" };
            showAll.Click += (s, e) =>
            {
                foreach (var c in Columns.Where(c => c.CanToggleVisibility ?? true))
                    c.IsVisible = true;
            };
            menu.Items.Add(showAll);
            menu.Items.Add(new Separator());
            foreach (var column in Columns.Where(c => c.CanToggleVisibility ?? true))
            {
                var entry = new MenuItem
                {
                    Header = column.Title ?? column.Header?.ToString() ?? string.Empty,
                    IsCheckable = true,
                    IsChecked = column.IsVisible,
                    StaysOpenOnClick = true,
                };
                entry.Click += (s, e) => column.IsVisible = entry.IsChecked;
                menu.Items.Add(entry);
            }

            var args = new TreeListViewColumnMenuEventArgs(ColumnHeaderMenuRequestedEvent, this, menu);
            RaiseEvent(args);
            if (args.Handled || menu.Items.Count == 0)
                return;
            menu.PlacementTarget = placementTarget;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
        }

        private sealed class Mirror
        {
            public Mirror(GridViewColumn column)
            {
                Column = column;
            }

            public GridViewColumn Column { get; }

            public GridLength? AppliedWidth { get; set; }

            public bool Built { get; set; }

            public bool IsFirst { get; set; }

            public DataTemplate? Template { get; set; }

            public BindingBase? Binding { get; set; }
        }
    }
}
