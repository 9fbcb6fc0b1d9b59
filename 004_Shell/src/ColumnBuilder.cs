#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Obvilin.Service.Shared;

/// <summary>
/// A tree list's sort column and direction, as the rows of type TRow hand it to the item lists
/// under them: each list names, per column, the value its items are sorted by.
/// </summary>
public sealed class ColumnBuilder<TRow, TKey> where TKey : struct
{
	private readonly MutableCurrentValue<(TKey Key, bool Descending)> sorting;

	internal ColumnBuilder(TKey sortKey, bool descending)
	{
		sorting = new MutableCurrentValue<(TKey, bool)>((sortKey, descending), Lifetime.AppLifetime);
	}

	internal ItemColumns<T> ForItems<T>() where T : notnull => new ItemColumns<T>(sorting.CurrentValue);

	internal sealed class ItemColumns<T> where T : notnull
	{
		private readonly ICurrentValue<(TKey Key, bool Descending)> sorting;
		private readonly Dictionary<TKey, Func<T, IComparable?>> columns = new Dictionary<TKey, Func<T, IComparable?>>();

		internal ItemColumns(ICurrentValue<(TKey Key, bool Descending)> sorting)
		{
			this.sorting = sorting;
		}

		public ItemColumns<T> SortBy(TKey key, Func<T, IComparable?> read)
		{
			columns[key] = read;
			return this;
		}

		/// <summary>
		/// Binds the items sorted by the sort column (unsorted by a column this list does not
		/// name); refresh, if given, shapes the item changes first (e.g. re-sorting an item whose
		/// value changed).
		/// </summary>
		public SortedCollection<T, TKey> BindEx(ReadOnlyObservableCollection<T> items, Func<IObservable<IChangeSet<T>>, IObservable<IChangeSet<T>>>? refresh)
		{
			var changes = items.ToObservableChangeSet();
			if (refresh != null)
			{
				changes = refresh(changes);
			}

			var subscription = changes
				.Sort(Observable.Select(sorting, s => (IComparer<T>)Comparer<T>.Create((x, y) => Compare(s, x, y))))
				.Bind(out var sorted)
				.Subscribe();
			return new SortedCollection<T, TKey>(sorted, subscription);
		}

		private int Compare((TKey Key, bool Descending) sort, T x, T y)
		{
			if (!columns.TryGetValue(sort.Key, out var read))
			{
				return 0;
			}

			var result = Comparer<IComparable?>.Default.Compare(read(x), read(y));
			return sort.Descending ? -result : result;
		}
	}
}
