#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;

/// <summary>
/// A collection kept sorted by one of its columns, following its source: each column reads a
/// value of a row to compare by (and may say what a tree list's cell shows). A tapped sort column
/// turns the order round; another tapped column becomes the sort column, in its first direction.
/// </summary>
public sealed class SortedCollection<TItem, TKey> : IDisposable where TKey : struct
{
	/// <summary>
	/// One column: its value to sort by, the direction it starts in, and what a cell shows (the
	/// binding, else the template; neither leaves the tree list's column as it is).
	/// </summary>
	public sealed record Column(TKey Key, Func<TItem, IComparable?> Read, bool AscendingFirst = true, BindingBase? Display = null, DataTemplate? Template = null);

	private readonly IReadOnlyList<Column> columns;
	private readonly Dictionary<TreeListViewColumn, Column> shownBy = new Dictionary<TreeListViewColumn, Column>();
	private readonly BehaviorSubject<IComparer<TItem>> order;
	private readonly ReadOnlyObservableCollection<TItem> collection;
	private readonly IDisposable subscription;
	private Column sortColumn;
	private bool descending;

	public SortedCollection(
		IReadOnlyList<Column> columns,
		TKey sortKey,
		bool descending,
		ReadOnlyObservableCollection<TItem> source,
		Func<IObservable<IChangeSet<TItem>>, IObservable<IChangeSet<TItem>>>? transform)
	{
		this.columns = columns;
		sortColumn = FindColumn(sortKey);
		this.descending = descending;
		order = new BehaviorSubject<IComparer<TItem>>(CreateComparer());
		var changes = source.ToObservableChangeSet();
		subscription = (transform?.Invoke(changes) ?? changes)
			.Sort(order)
			.Bind(out collection)
			.Subscribe();
	}

	/// <summary>
	/// The rows in the current order.
	/// </summary>
	public ReadOnlyObservableCollection<TItem> GetCollection() => collection;

	/// <summary>
	/// Gives the tree list's columns, in their order, to this collection's columns (header, and
	/// cell where the column says one), and hides the root item, whose children are the rows.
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
			if (column.Display != null || column.Template != null)
			{
				treeColumn.DisplayMemberBinding = column.Display;
				treeColumn.CellTemplate = column.Template;
			}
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
		descending = column == sortColumn ? !descending : !column.AscendingFirst;
		sortColumn = column;
		order.OnNext(CreateComparer());
	}

	public void Dispose()
	{
		subscription.Dispose();
		order.Dispose();
	}

	private IComparer<TItem> CreateComparer()
	{
		var read = sortColumn.Read;
		var sign = descending ? -1 : 1;
		return Comparer<TItem>.Create((x, y) => sign * Comparer<IComparable?>.Default.Compare(read(x), read(y)));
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
