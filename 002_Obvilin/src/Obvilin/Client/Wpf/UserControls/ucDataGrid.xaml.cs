/*
 * Hosts a WPF DataGrid, builds its columns at run time from a dictionary of column definitions,
 * and binds it to the default view of a DataTable. A row counts as chosen when the mouse is
 * released over the selected row without dragging, when Enter is pressed, or, if enabled, when Up
 * or Down is released; each path runs SelectRowWithEvent, which stores the first field as the key
 * and raises rowSelected. The selection handler caches the selected row's bounds in main-window
 * coordinates, and the mouse handlers check against those bounds and against a drag threshold.
 * AddColumns must run before SelectRow, because it records both the hidden index column and the
 * column count that the other handlers read.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Collections;
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF;


namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucDataGrid : UserControl
    {
        
        /// <summary>
        /// Subscribers receive a ucEvent whose key holds the first field of the chosen row as a
        /// string.
        /// </summary>
        public delegate void RowSelected(ucEvent RowId);
        public event RowSelected rowSelected;

        /// <summary>
        /// Backing table; dataTable and GridData both dereference it, so reading GridData before
        /// dataTable is assigned throws.
        /// </summary>
        private DataTable _dt;

        /// <summary>
        /// True only after SelectRowWithEvent has run on a DataRowView; reset by the setters, by
        /// sorting and by assigning a new table.
        /// </summary>
        private bool _isRowSelected;
        /// <summary>
        /// When true, releasing Up or Down also selects the row and raises rowSelected; the
        /// constructor sets it to false.
        /// </summary>
        public bool EnableSelectOnKeyUpDown { get; set; }

        /// <summary>
        /// The setter ignores the value assigned: writing true or false both clear the flag, the
        /// stored key and the grid's selection.
        /// </summary>
        public bool IsRowSelected
        {
            set
            {
                _isRowSelected = false;
                _selectedKey = null;
                // Cell selection is cleared only when the grid does not select full rows, and the
                // row selection is cleared in the way that matches the selection mode.
                if (dgData.SelectionUnit != DataGridSelectionUnit.FullRow)
                    dgData.SelectedCells.Clear();
                if (dgData.SelectionMode != DataGridSelectionMode.Single)
                    dgData.SelectedItems.Clear();
                else
                    dgData.SelectedItem = null;
            }
            get
            {
                return _isRowSelected;
            }
        }

        /// <summary>
        /// Grid column position of the column marked as Index, or -1 while there is none; SelectRow
        /// does nothing until it is set.
        /// </summary>
        private int _indexColumn = -1;

        /// <summary>
        /// Sorting reorders the rows, so the selection is dropped and the selected flag reset; the
        /// stored key is left unchanged.
        /// </summary>
        private void dgData_Sorting(object sender, DataGridSortingEventArgs e)
        {
            dgData.SelectedIndex = -1;
            _isRowSelected = false;
        }

        private string _selectedKey;
        public string SelectedKey
        {
            get
            {
                return _selectedKey;
            }
        }

        /// <summary>
        /// Mouse tracking state starts cleared before InitializeComponent, so handlers raised
        /// during load do not see a pressed button.
        /// </summary>
        public ucDataGrid()
        {
            _isRowSelected = false;
            _selectedKey = null;

            _IsMouseButtonDown = false;
            _MousePosition = new Point(0, 0);

            this.EnableSelectOnKeyUpDown = false;

            InitializeComponent();
        }

        public void ClearColumns()
        {
            dgData.Columns.Clear();
        }

        public void AddColumns(Dictionary<string, ucDataGridColumnDefs> columns)
        {
            // Stores the count from this call only, not a running total, so after several calls it
            // reflects the last dictionary; the selection handler uses it to locate the last cell.
            _NrOfColumns = columns.Keys.Count;

            // Columns are added in dictionary enumeration order, and each case builds a different
            // column type from the definition's ColumnType.
            foreach (var key in columns)
            {
                switch (key.Value.ColumnType)
                {
                    // Date and image columns do not read the Index flag, so neither can become the
                    // hidden index column.
                    case ucDataGridColumnDefs.ucColumnType.DateTime:                       
                                                                      
                        DataGridTemplateColumn dgDTC;
                        dgDTC = new DataGridTemplateColumn();
                        
                        dgDTC.Header = key.Value.ColumnText;

                        // A template column has no Binding to sort on, so the sort path is set to
                        // the field name explicitly.
                        dgDTC.SortMemberPath = key.Key;
                        
                        if (key.Value.MinColumnWidth > 0)
                            dgDTC.MinWidth = key.Value.MinColumnWidth;
                        if (key.Value.MaxColumnWidth > 0)
                            dgDTC.MaxWidth = key.Value.MaxColumnWidth;                                                
                                                
                        // The cell content is a ucDataGridDateColumn whose DateProperty is bound
                        // one way to the field named by the key, so edits never flow back.
                        Binding valBind = new Binding(key.Key);
                        valBind.Mode = BindingMode.OneWay;
                        FrameworkElementFactory lblFactMinMax = new FrameworkElementFactory(typeof(ucDataGridDateColumn));
                        lblFactMinMax.SetValue(ucDataGridDateColumn.DateProperty, valBind);
                        DataTemplate DTmpMinMax = new DataTemplate();
                        DTmpMinMax.VisualTree = lblFactMinMax;
                        dgDTC.CellTemplate = DTmpMinMax;
                        int width = 0;
                        // Width rule shared by every case: "120" parses to 120 pixels; a value
                        // equal to GuiTextId565.Auto gives an auto width; anything else, including
                        // null or empty, falls through to 1*.
                        if (Int32.TryParse(key.Value.ColumnWidth, out width))
                            dgDTC.Width = width;
                        else if (key.Value.ColumnWidth == GuiTextId565.Auto)
                            dgDTC.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);                            
                        else
                            dgDTC.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dgDTC.CanUserReorder = false;                                                                        
                        dgData.Columns.Add(dgDTC);
                        break;
                    // Same template approach as the date case, but the cell is an Image whose
                    // Source is bound to the field; no sort path is set here.
                    case ucDataGridColumnDefs.ucColumnType.Image:
                        DataGridTemplateColumn dgDTC2;
                        dgDTC2 = new DataGridTemplateColumn();                                                

                        dgDTC2.Header = key.Value.ColumnText;
                        
                        if (key.Value.MinColumnWidth > 0)
                            dgDTC2.MinWidth = key.Value.MinColumnWidth;
                        if (key.Value.MaxColumnWidth > 0)
                            dgDTC2.MaxWidth = key.Value.MaxColumnWidth;
                                                
                        Binding valBind2 = new Binding(key.Key);
                        valBind2.Mode = BindingMode.OneWay;
                        FrameworkElementFactory lblFactMinMax2 = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                        lblFactMinMax2.SetValue(System.Windows.Controls.Image.SourceProperty, valBind2);
                        DataTemplate DTmpMinMax2 = new DataTemplate();
                        DTmpMinMax2.VisualTree = lblFactMinMax2;
                        dgDTC2.CellTemplate = DTmpMinMax2;
                        int width2 = 0;
                        if (Int32.TryParse(key.Value.ColumnWidth, out width2))
                            dgDTC2.Width = width2;
                        else if (key.Value.ColumnWidth == GuiTextId565.Auto)
                            dgDTC2.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        else
                            dgDTC2.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dgDTC2.CanUserReorder = false;
                        dgData.Columns.Add(dgDTC2);                        
                        break;
                    case ucDataGridColumnDefs.ucColumnType.IP:
                        DataGridIPLinkColumn dataGridIPLinkColumn = new DataGridIPLinkColumn() { BackgroundDoesNotNeedHighlightedTextColor = true, HighlightBans = true };
                        // The selector returns the named field from a DataRow or DataRowView and
                        // passes any other item through unchanged; the lambda captures the foreach
                        // variable, so each column reads its own key.
                        dataGridIPLinkColumn.FieldSelector = o =>
                        {
                            DataRow row = o as DataRow;
                            if (row != null) return row[key.Key];
                            else
                            {
                                DataRowView rowView = o as DataRowView;
                                if (rowView != null) return rowView[key.Key];                            
                                else return o;
                            }
                        };
                        // The handler is copied when the column is built, so IPLinkHandler must be
                        // assigned before AddColumns for these columns to receive it.
                        dataGridIPLinkColumn.IPLinkHandler = IPLinkHandler;                        
                        dataGridIPLinkColumn.Header = key.Value.ColumnText;
                        if (key.Value.MinColumnWidth > 0)
                            dataGridIPLinkColumn.MinWidth = key.Value.MinColumnWidth;
                        if (key.Value.MaxColumnWidth > 0)
                            dataGridIPLinkColumn.MaxWidth = key.Value.MaxColumnWidth;
                        // The hidden column keeps its layout slot but is not shown, and its
                        // explicit width is skipped.
                        if (key.Value.Index == true)
                        {                            
                            dataGridIPLinkColumn.Visibility = Visibility.Hidden;                            
                            // Columns.Count is read before the Add below, so it equals this
                            // column's position; with two columns already added it is 2.
                            _indexColumn = dgData.Columns.Count;
                        }
                        else
                        {                            
                            int width_ip = 0;
                            if (Int32.TryParse(key.Value.ColumnWidth, out width_ip))
                                dataGridIPLinkColumn.Width = width_ip;
                            else if (key.Value.ColumnWidth == GuiTextId565.Auto)
                                dataGridIPLinkColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            else
                                dataGridIPLinkColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);                            
                        }                        
                        dataGridIPLinkColumn.Binding = new Binding(key.Key);                        
                        dataGridIPLinkColumn.CanUserSort = key.Value.CanUserSort;
                        dataGridIPLinkColumn.CanUserReorder = false;                        
                        dgData.Columns.Add(dataGridIPLinkColumn);
                        break;
                    case ucDataGridColumnDefs.ucColumnType.CountryCode:
                        // The flag and country callback passed in does nothing.
                        DataGridCountryNameFlagColumn dataGridCountryColumn = new DataGridCountryNameFlagColumn((flag, country) => {})
                        {
                            BackgroundDoesNotNeedHighlightedTextColor = true,
                        };
                        dataGridCountryColumn.FieldSelector = o =>
                        {                            
                            DataRow row = o as DataRow;
                            if (row != null) return row[key.Key];
                            else
                            {
                                DataRowView rowView = o as DataRowView;
                                if (rowView != null) return rowView[key.Key];
                                else return o;
                            }
                        };                                                
                        dataGridCountryColumn.Header = key.Value.ColumnText;
                        if (key.Value.MinColumnWidth > 0)
                            dataGridCountryColumn.MinWidth = key.Value.MinColumnWidth;
                        if (key.Value.MaxColumnWidth > 0)
                            dataGridCountryColumn.MaxWidth = key.Value.MaxColumnWidth;
                        if (key.Value.Index == true)
                        {                            
                            dataGridCountryColumn.Visibility = Visibility.Hidden;                            
                            _indexColumn = dgData.Columns.Count;
                        }
                        else
                        {                            
                            int width_country = 0;
                            if (Int32.TryParse(key.Value.ColumnWidth, out width_country))
                                dataGridCountryColumn.Width = width_country;
                            else if (key.Value.ColumnWidth == GuiTextId565.Auto)
                                dataGridCountryColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            else
                                dataGridCountryColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);                            
                        }                        
                        dataGridCountryColumn.Binding = new Binding(key.Key);
                        dataGridCountryColumn.CanUserSort = key.Value.CanUserSort;
                        dataGridCountryColumn.CanUserReorder = false;
                        dgData.Columns.Add(dataGridCountryColumn);
                        break;

                    // Any column type not handled above becomes a plain text column bound to the
                    // field named by the key.
                    default:                        
                        
                        DataGridTextColumn dgTextC = new DataGridTextColumn();                        
                        dgTextC.Header = key.Value.ColumnText;                        
                        if (key.Value.MinColumnWidth > 0)                            
                            dgTextC.MinWidth = key.Value.MinColumnWidth;
                        if (key.Value.MaxColumnWidth > 0)
                            dgTextC.MaxWidth = key.Value.MaxColumnWidth;
                        if (key.Value.Index == true)
                        {
                            dgTextC.Visibility = Visibility.Hidden;
                            _indexColumn = dgData.Columns.Count;
                        }
                        else
                        {
                            int width_result = 0;
                            if (Int32.TryParse(key.Value.ColumnWidth, out width_result))
                                dgTextC.Width = width_result;
                            else if (key.Value.ColumnWidth == GuiTextId565.Auto)
                                dgTextC.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            else
                                dgTextC.Width = new DataGridLength(1, DataGridLengthUnitType.Star);                            
                        }                        
                        dgTextC.Binding = new Binding(key.Key);                        
                        dgTextC.CanUserSort = key.Value.CanUserSort;
                        dgTextC.CanUserReorder = false;
                        dgData.Columns.Add(dgTextC);
                        break;
                }
            }
        }

        /// <summary>
        /// Consumed only by IP columns built after it has been set.
        /// </summary>
        public IIPLinkHandler IPLinkHandler { get; set; }

        public DataTable dataTable
        {
            get
            {
                return _dt;
            }
            set
            {
                _dt = value;
                // The grid shows the table's default view, so sorting in the grid works through
                // that view. Assigning null throws here, after the field has already been
                // replaced.
                dgData.ItemsSource = _dt.DefaultView;                                
                _isRowSelected = false;
                _selectedKey = null;
            }
        }
        /// <summary>
        /// UpdateLayout runs first so the grid has generated its elements before it takes focus;
        /// focus is then moved one step down from whatever element now holds it.
        /// </summary>
        public void SetGridFocus()
        {
            this.dgData.UpdateLayout();
            this.dgData.Focusable = true;
            this.dgData.Focus();

            Keyboard.Focus(dgData);
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Down;
            // MoveFocus takes a TraversalRequest as its argument.
            TraversalRequest request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                elementWithFocus.MoveFocus(request);
            }
        }

        /// <summary>
        /// Selects, scrolls to and moves focus past the first row whose index-column value, as a
        /// string, equals SearchValue. A null or empty SearchValue matches the first row checked.
        /// </summary>
        public void SelectRow(string SearchValue)
        {
            if (_indexColumn == -1)
                return;

            bool isAlwaysTrue = string.IsNullOrEmpty(SearchValue);            
            var dataGridRows = GetDataGridRows(dgData);
            foreach (DataGridRow dgr in dataGridRows)
            {
                // Each row item is cast to DataRowView, so this throws if the grid is bound to
                // anything other than the table's view.
                DataRowView drv1 = (DataRowView)dgr.Item;
                string blabla = drv1.Row[_indexColumn].ToString();
                // The grid column position is used as the table column index, so matches are found
                // only when the index column sits at the same position in both.
                if (drv1.Row[_indexColumn].ToString() == SearchValue || isAlwaysTrue)
                {
                    object o = drv1;

                    dgData.SelectedItem = o;
                    dgData.ScrollIntoView(o);
                    dgr.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                }
            }
        }

        /// <summary>
        /// UpdateLayout forces containers to be generated first. Rows whose container is not
        /// realized, for example off-screen rows in a virtualizing grid, yield null and are
        /// skipped, so only those rows can be searched.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            grid.UpdateLayout();            
            foreach (var item in grid.Items)
            {
                DataGridRow row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row)
                {
                    yield return row;
                }
            }
        }

        public DataView GridData
        {
            get
            {
                return _dt.DefaultView;
            }
        }

        /// <summary>
        /// Stores the selected row's rectangle in main-window coordinates: the top-left corner
        /// comes from the cell at position 1 and the right edge from the last cell. The mouse-up
        /// handler compares the release point against this rectangle.
        /// </summary>
        private void dgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {                                    
            DataGridRow dgr = DataGridHelper.GetSelectedRow(dgData);

            // Cells per row including hidden ones - try to use ONLY visible ones
            DataGridCell dgcFirstVisible = DataGridHelper.GetCell(dgData, dgr, 1);                        
            DataGridCell dgcLast = DataGridHelper.GetCell(dgData, dgr, _NrOfColumns - 1);
            
            // With no selection, or while the cells are not realized, the previous rectangle is
            // kept.
            if (dgcFirstVisible == null || dgcLast == null)
                return;
            
            var relativePoint = dgData.TranslatePoint(new Point(0, 0), (UIElement)System.Windows.Application.Current.MainWindow);

            _SelectedRowStart = dgcFirstVisible.TranslatePoint(new Point(0, 0), (UIElement)System.Windows.Application.Current.MainWindow);
            // Right edge equals the last cell's left X plus its width; for a last cell at X 400
            // with width 80, the row extends to 480.
            _SelectedRowLengthWidth.X = dgcLast.TranslatePoint(new Point(0, 0), (UIElement)System.Windows.Application.Current.MainWindow).X + dgcLast.ActualWidth;            
            // Bottom edge equals the first cell's top Y plus its height.
            _SelectedRowLengthWidth.Y = dgcFirstVisible.TranslatePoint(new Point(0, 0), (UIElement)System.Windows.Application.Current.MainWindow).Y + dgcFirstVisible.ActualHeight;                                    
        }

        /// <summary>
        /// Walks up the visual tree from the element itself and returns the first element of type
        /// T, or null when the root is reached without a match.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// Armed on a press over row content; cleared by a drag beyond the threshold or by a
        /// release inside the selected row's rectangle.
        /// </summary>
        private bool _IsMouseButtonDown;
        int _NrOfColumns;
        Point _MousePosition;
        Point _SelectedRowStart;
        Point _SelectedRowLengthWidth;

        /// <summary>
        /// Presses on a column header, scrollbar or thumb do not arm the click, so sorting,
        /// scrolling and resizing never raise rowSelected. The press position is recorded in every
        /// case as the origin for drag detection.
        /// </summary>
        private void dgData_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            if (!(dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                && !(dep is System.Windows.Controls.Primitives.ScrollBar)
                && !(dep is System.Windows.Controls.Primitives.Thumb)
                )
            {
                _IsMouseButtonDown = true;
            }

            _MousePosition = e.GetPosition(dgData);
        }
        private void dgData_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Fires only after a press that PreviewMouseLeftButtonDown armed and no drag has
            // cleared.
            if (_IsMouseButtonDown == false)
                return;

            double x = e.GetPosition(System.Windows.Application.Current.MainWindow).X;
            double y = e.GetPosition(System.Windows.Application.Current.MainWindow).Y;
            // A release outside the cached row rectangle returns before the flag is cleared, so
            // the press stays armed.
            if (x<_SelectedRowStart.X || x>_SelectedRowLengthWidth.X || y<_SelectedRowStart.Y || y>_SelectedRowLengthWidth.Y)
                return;

            _IsMouseButtonDown = false;

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // A release over a column header does not select a row.
            if (!(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                SelectRowWithEvent();
        }

        /// <summary>
        /// Works only when the selected item is a DataRowView. The key comes from field 0 of the
        /// row, not from the index column, and the event is raised only when there are subscribers.
        /// </summary>
        private void SelectRowWithEvent()
        {
            DataRowView drv = dgData.SelectedItem as DataRowView;
            if (drv != null)
            {
                _isRowSelected = true;
                _selectedKey = drv[0].ToString();
                if (rowSelected != null)
                {
                    ucEvent ev = new ucEvent();
                    ev.key = _selectedKey;
                    rowSelected(ev);
                }
            }
        }
        private void dgData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter as handled raises the selection and keeps the grid's own Enter
            // handling from running; all other keys continue normally.
            if (e.Key == Key.Enter)
            {
                SelectRowWithEvent();
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Runs on release, so the key has already moved the grid's selection to the new row before
        /// it is read.
        /// </summary>
        private void dgData_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.EnableSelectOnKeyUpDown && (e.Key == Key.Up || e.Key == Key.Down))
            {
                SelectRowWithEvent();
            }

            e.Handled = false;
        }
        /// <summary>
        /// Movement of more than 3 units on either axis from the press point clears the flag and
        /// the click no longer counts: after a press at (100, 50), moving to (104, 50) clears it
        /// because 103 &lt; 104, while moving to (102, 52) keeps it armed.
        /// </summary>
        private void dgData_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_IsMouseButtonDown == false)
                return;

            //find our mouse position
            //if beyond our initial mouse position set earlier, drag bool back to false
            if (_MousePosition.X + 3 < e.GetPosition(dgData).X ||
                _MousePosition.X - 3 > e.GetPosition(dgData).X ||
                _MousePosition.Y + 3 < e.GetPosition(dgData).Y ||
                _MousePosition.Y - 3 > e.GetPosition(dgData).Y)
            {
                _IsMouseButtonDown = false;
            }
        }

    }
}
