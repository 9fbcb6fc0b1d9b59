/*
 * A DataGrid column whose cells are built by a selector that maps each row item to an
 * IFutureControl, which supplies the element, its tooltip and its clipboard text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.Client.Wpf
{
    public class DataGridFutureControlColumn : DataGridBoundColumn
    {
        Func<object, IFutureControl> selector;

        public DataGridFutureControlColumn(Func<object, IFutureControl> selector)
        {
            this.selector = selector;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var control = selector(dataItem);
            if (control == null)
            {
                // A null control leaves the cell empty; copying such a cell likewise yields null.
                return null;
            }
            var result = control.GenerateControl();
            result.Style = this.ElementStyle;
            result.ToolTip = control.Tooltip;
            return result;
        }

        public override object OnCopyingCellClipboardContent(object item)
        {
            var control = selector(item);
            if (control == null)
            {
                return null;
            }
            return control.CopyText;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Editing mode builds the same kind of element as display mode.
            return GenerateElement(cell, dataItem);
        }
    }
}
