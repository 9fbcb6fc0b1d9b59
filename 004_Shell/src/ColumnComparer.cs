#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The columns of a tree list whose rows are sorted by one column: each column shows a value of a
/// row and compares rows by that value. The sort column is tapped to turn the order round; another
/// column, tapped, becomes the sort column, ascending.
/// </summary>
internal sealed class ColumnComparer<TItem, TKey> : IComparer<TItem> where TKey : struct
{
	/// <summary>
	/// One column: what it sorts by (Read), and what a cell shows (the binding, else the template).
	/// </summary>
	internal sealed record Column(TKey Key, Func<TItem, IComparable?> Read, BindingBase? Display, DataTemplate? Template);

	private readonly IReadOnlyList<Column> columns;
	private readonly Dictionary<TreeListViewColumn, Column> shownBy = new Dictionary<TreeListViewColumn, Column>();
	private Column sortColumn;
	private bool descending;

	public ColumnComparer(IReadOnlyList<Column> columns, TKey sortKey, bool descending)
	{
		this.columns = columns;
		sortColumn = FindColumn(sortKey);
		this.descending = descending;
	}

	/// <summary>
	/// Raised when the sort column or its direction changed, so the rows are put in the new order.
	/// </summary>
	public event Action? SortChanged;

	public TKey GetSortKey() => sortColumn.Key;

	public bool IsDescending() => descending;

	public int Compare(TItem? x, TItem? y)
	{
		if (x is null || y is null)
			return x is null ? (y is null ? 0 : -1) : 1;
		var result = Comparer<IComparable?>.Default.Compare(sortColumn.Read(x), sortColumn.Read(y));
		return descending ? -result : result;
	}

	/// <summary>
	/// Gives the tree list's columns, in their order, to this comparer's columns (header and cell),
	/// and hides the root item, whose children are the rows.
	/// </summary>
	public void ArrangeTreeList(TreeListView tree)
	{
		shownBy.Clear();
		tree.IsRootItemVisible = false;
		for (var i = 0; i < tree.Columns.Count && i < columns.Count; i++)
		{
			var treeColumn = tree.Columns[i];
			var column = columns[i];
			treeColumn.Header = column.Key.ToString();
			treeColumn.DisplayMemberBinding = column.Display;
			treeColumn.CellTemplate = column.Template;
			shownBy[treeColumn] = column;
		}
	}

	/// <summary>
	/// A tap on a column header that ArrangeTreeList gave a column; other columns do nothing.
	/// </summary>
	public void SortBy(TreeListViewColumn treeColumn)
	{
		if (!shownBy.TryGetValue(treeColumn, out var column))
			return;
		descending = column == sortColumn ? !descending : false;
		sortColumn = column;
		SortChanged?.Invoke();
	}

	private Column FindColumn(TKey key)
	{
		foreach (var column in columns)
		{
			if (EqualityComparer<TKey>.Default.Equals(column.Key, key))
				return column;
		}
		return columns[0];
	}
}
