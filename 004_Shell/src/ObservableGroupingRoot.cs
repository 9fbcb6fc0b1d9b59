#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

/// <summary>
/// The root item of the live blocks list: its children are the view model's rows, sorted by the
/// tapped column (by range at first), following the rows until the lifetime ends.
/// </summary>
internal sealed class ObservableGroupingRoot
{
	private readonly SortedCollection<LiveBlockViewModel, BlockSortKey> sorted;

	public ObservableGroupingRoot(ReadOnlyObservableCollection<LiveBlockViewModel> source, Lifetime lifetime)
	{
		sorted = new SortedCollection<LiveBlockViewModel, BlockSortKey>(new[]
		{
			Text(BlockSortKey.IPRange, b => b.Current.IPRange, "Current.IPRange"),
			Time(BlockSortKey.Triggered, b => b.Current.Status.TriggeredAsStatus, "Current.Status.TriggeredAsStatus"),
			Time(BlockSortKey.Expires, b => b.Current.Status.Expires, "Current.Status.Expires"),
			Time(BlockSortKey.Ended, b => b.Current.Status.EndedAsStatus, "Current.Status.EndedAsStatus"),
			Text(BlockSortKey.Country, b => b.Current.Status.CountryCode, "Current.Status.CountryCode"),
			Text(BlockSortKey.Rule, b => b.Current.Status.SortedFromRule, "Current.Status.SortedFromRule"),
			Text(BlockSortKey.Blocklist, b => b.Current.Status.FromBlocklist, "Current.Status.FromBlocklist"),
			Text(BlockSortKey.Origin, b => b.Current.Status.Origin, "Current.Status.Origin"),
			Text(BlockSortKey.ContinuousID, b => b.Current.Status.ContinuousID, "Current.Status.ContinuousID"),
		}, BlockSortKey.IPRange, false, source, null);
		lifetime.AtEnd(sorted.Dispose);
	}

	/// <summary>
	/// The rows in the current order (the tree list reads them as the root's children).
	/// </summary>
	public ReadOnlyObservableCollection<LiveBlockViewModel> Children => sorted.GetCollection();

	public SortedCollection<LiveBlockViewModel, BlockSortKey> GetComparer() => sorted;

	public ReadOnlyObservableCollection<LiveBlockViewModel> GetItems() => sorted.GetCollection();

	private static SortedCollection<LiveBlockViewModel, BlockSortKey>.Column Text(BlockSortKey key, Func<LiveBlockViewModel, IComparable?> read, string path)
		=> new SortedCollection<LiveBlockViewModel, BlockSortKey>.Column(key, read, true, new Binding(path));

	/// <summary>
	/// A time column sorts by the time (a text shown instead of a time sorts first) and shows it
	/// in the console's time display.
	/// </summary>
	private static SortedCollection<LiveBlockViewModel, BlockSortKey>.Column Time(BlockSortKey key, Func<LiveBlockViewModel, OptionalTime?> read, string path)
	{
		var view = new FrameworkElementFactory(typeof(Shell.TimeDisplayView));
		view.SetBinding(Shell.TimeDisplayView.DisplayedTimeOrFallbackProperty, new Binding(path));
		return new SortedCollection<LiveBlockViewModel, BlockSortKey>.Column(key, b => read(b)?.GetZonedTimestamp()?.GetTimestamp(), true, null, new DataTemplate(typeof(LiveBlockViewModel)) { VisualTree = view });
	}
}
