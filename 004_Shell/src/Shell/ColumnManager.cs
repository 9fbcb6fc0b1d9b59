#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids;

namespace Shell
{
    /// <summary>
    /// The text of a list's columns for copying and export: each column, known by its copy key
    /// (or else its header), reads its text from a row with the reader registered under that key.
    /// </summary>
    internal sealed class ColumnManager
    {
        private readonly TreeListView list;
        private readonly Dictionary<string, Func<object, string?>> readers = new();
        private IReadOnlyList<(TreeListViewColumn Column, Func<object, string?> Read)> columns = Array.Empty<(TreeListViewColumn, Func<object, string?>)>();

        public ColumnManager(TreeListView list)
        {
            this.list = list;
        }

        public void RegisterReadStringFunc<T>(string key, Func<T, string?> read)
        {
            readers[key] = item => item is T row ? read(row) : null;
        }

        /// <summary>
        /// A column that shows no text of a row; it exports empty.
        /// </summary>
        public void RegisterEmptyColumn(string key)
        {
            readers[key] = _ => string.Empty;
        }

        /// <summary>
        /// Matches the list's columns, in their order, to the registered readers; a column with no
        /// reader is left out.
        /// </summary>
        public void FinishColumnSetup()
        {
            columns = list.Columns
                .Select(column => (Column: column, Key: CopyableText.GetTextCopyableKey(column) ?? column.Header as string))
                .Where(c => c.Key != null && readers.ContainsKey(c.Key))
                .Select(c => (c.Column, readers[c.Key!]))
                .ToList();
        }

        public ReadStringColumns GetReadStringColumns(bool visibleOnly)
            => new ReadStringColumns(columns.Where(c => !visibleOnly || c.Column.IsVisible).ToList());

        internal sealed class ReadStringColumns
        {
            private readonly IReadOnlyList<(TreeListViewColumn Column, Func<object, string?> Read)> columns;

            public ReadStringColumns(IReadOnlyList<(TreeListViewColumn Column, Func<object, string?> Read)> columns)
            {
                this.columns = columns;
            }

            public IEnumerable<string> GetHeaders() => columns.Select(c => c.Column.Title ?? c.Column.Header?.ToString() ?? string.Empty);

            public IEnumerable<string?> ReadColumns(object row) => columns.Select(c => c.Read(row));
        }
    }
}
