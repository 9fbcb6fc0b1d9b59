using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// The column width text that sizes a data grid column to its content.
    /// </summary>
    internal static class GuiTextId565
    {
        public const string Auto = "Auto";
    }

    /// <summary>
    /// Finds a data grid's selected row and a row's cells (null while they are not realized).
    /// </summary>
    internal static class DataGridHelper
    {
        public static DataGridRow GetSelectedRow(DataGrid grid)
        {
            return grid.SelectedItem == null ? null : (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem);
        }

        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row == null || column < 0)
                return null;
            var presenter = ucBlockHistoryAxis.FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                grid.ScrollIntoView(row, grid.Columns[column]);
                presenter = ucBlockHistoryAxis.FindVisualChild<DataGridCellsPresenter>(row);
            }
            return presenter == null ? null : (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        }
    }
}
