#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;

/// <summary>
/// Builds a SortedCollection column by column: each column's key and the value of a row it sorts
/// by; the collection starts sorted by the given column and direction.
/// </summary>
public sealed partial class ColumnBuilder<TItem, TKey> where TKey : struct
{
	private readonly List<SortedCollection<TItem, TKey>.Column> columns = new List<SortedCollection<TItem, TKey>.Column>();
	private readonly TKey sortKey;
	private readonly SortDirection direction;

	public ColumnBuilder(TKey sortKey, SortDirection direction)
	{
		this.sortKey = sortKey;
		this.direction = direction;
	}

	/// <summary>
	/// A column; tapped to become the sort column, it sorts ascending first unless ascendingFirst
	/// is false (a flag column then shows its set rows first).
	/// </summary>
	public ColumnBuilder<TItem, TKey> AddColumn<TValue>(TKey key, Func<TItem, TValue> read, bool ascendingFirst = true)
	{
		columns.Add(new SortedCollection<TItem, TKey>.Column(key, item => read(item) as IComparable, ascendingFirst));
		return this;
	}

	/// <summary>
	/// The source's rows sorted; transform, when given, is applied to the source's changes first
	/// (for example to re-sort when a row's property changes).
	/// </summary>
	public SortedCollection<TItem, TKey> Build(
		ReadOnlyObservableCollection<TItem> source,
		Func<IObservable<IChangeSet<TItem>>, IObservable<IChangeSet<TItem>>>? transform)
		=> new SortedCollection<TItem, TKey>(columns, sortKey, direction == SortDirection.Descending, source, transform);
}
