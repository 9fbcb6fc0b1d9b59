#nullable enable
using System;
using System.Collections.ObjectModel;

/// <summary>
/// Items kept in the order of a tree list's sort column (TKey names the columns); the order
/// follows the items' changes for as long as the subscription lives.
/// </summary>
public sealed class SortedCollection<T, TKey>
{
	private readonly ReadOnlyObservableCollection<T> items;
	private readonly IDisposable subscription;

	internal SortedCollection(ReadOnlyObservableCollection<T> items, IDisposable subscription)
	{
		this.items = items;
		this.subscription = subscription;
	}

	public ReadOnlyObservableCollection<T> GetCollection() => items;
}
