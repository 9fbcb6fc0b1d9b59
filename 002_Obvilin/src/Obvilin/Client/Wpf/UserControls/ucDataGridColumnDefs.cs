/*
 * Holds the settings for one data grid column: header text, a width kept as a string, minimum and
 * maximum widths, sortability, an index flag and one of five column kinds.
 */
namespace Obvilin.Client.Wpf.UserControls
{
    public class ucDataGridColumnDefs
    {
        public enum ucColumnType
        {
            Text,
            Image,
            DateTime,
            IP,
            CountryCode
        }
        public ucColumnType ColumnType;
        private string _columnText;
        private string _columnWidth;
        private int _minColumnWidth;
        private int _maxColumnWidth;
        private bool _canUserSort;
        private bool _index;

        /// <summary>
        /// New columns start sortable and as text; the widths start at zero and the strings at
        /// null.
        /// </summary>
        public ucDataGridColumnDefs()
        {
            CanUserSort = true;
            ColumnType = ucColumnType.Text;
        }

        public string ColumnText { get => _columnText; set => _columnText = value; }
        public string ColumnWidth { get => _columnWidth; set => _columnWidth = value; }
        public int MinColumnWidth { get => _minColumnWidth; set => _minColumnWidth = value; }
        public int MaxColumnWidth { get => _maxColumnWidth; set => _maxColumnWidth = value; }
        public bool CanUserSort { get => _canUserSort; set => _canUserSort = value; }
        public bool Index { get => _index; set => _index = value; }
    }
}
