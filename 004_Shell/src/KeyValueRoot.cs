#nullable enable
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Data;
using DynamicData;

/// <summary>
/// The rows of a key/value list (KeyValueDetailsView): one KeyValueItem per key, sorted by the
/// tapped column. The rows come from a dictionary (an item whose key stays keeps its object and
/// takes the new value) or follow a cache.
/// </summary>
internal sealed class KeyValueRoot
{
	private readonly SourceCache<KeyValueItem, string> items = new SourceCache<KeyValueItem, string>(item => item.Key);
	private readonly SerialDisposable cacheLink = new SerialDisposable();
	private readonly SortedCollection<KeyValueItem, KeyValueColumn> rows;

	public KeyValueRoot()
	{
		items.Connect().Bind(out ReadOnlyObservableCollection<KeyValueItem> unsorted).Subscribe();
		rows = new SortedCollection<KeyValueItem, KeyValueColumn>(
			new[]
			{
				new SortedCollection<KeyValueItem, KeyValueColumn>.Column(KeyValueColumn.Key, item => item.Key, true, new Binding(nameof(KeyValueItem.Key))),
				new SortedCollection<KeyValueItem, KeyValueColumn>.Column(KeyValueColumn.Value, item => item.Value, true, new Binding(nameof(KeyValueItem.Value)))
			},
			KeyValueColumn.Key,
			false,
			unsorted,
			null);
	}

	public SortedCollection<KeyValueItem, KeyValueColumn> GetRows() => rows;

	public void SetCache(IObservableCache<KeyValueItem, string> cache)
	{
		cacheLink.Disposable = cache.Connect().PopulateInto(items);
	}

	public void SetItems(IReadOnlyDictionary<string, string> data)
	{
		items.Edit(cache =>
		{
			cache.RemoveKeys(cache.Keys.Where(key => !data.ContainsKey(key)).ToList());
			foreach (var pair in data)
			{
				var existing = cache.Lookup(pair.Key);
				if (existing.HasValue)
					existing.Value.Value = pair.Value;
				else
					cache.AddOrUpdate(new KeyValueItem(pair.Key, pair.Value));
			}
		});
	}
}

/// <summary>
/// The columns of a key/value list.
/// </summary>
internal enum KeyValueColumn
{
	Key,
	Value
}
