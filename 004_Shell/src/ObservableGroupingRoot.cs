#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

/// <summary>
/// The root item of the live blocks list: its children are the view model's rows, kept in the
/// order of the column comparer (by range at first), following the rows until the lifetime ends.
/// </summary>
internal sealed class ObservableGroupingRoot
{
	private readonly ReadOnlyObservableCollection<LiveBlockViewModel> source;
	private readonly ColumnComparer<LiveBlockViewModel, BlockSortKey> comparer;

	public ObservableGroupingRoot(ReadOnlyObservableCollection<LiveBlockViewModel> source, Lifetime lifetime)
	{
		this.source = source;
		comparer = new ColumnComparer<LiveBlockViewModel, BlockSortKey>(new[]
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
		}, BlockSortKey.IPRange, false);
		INotifyCollectionChanged changes = source;
		changes.CollectionChanged += OnSourceChanged;
		comparer.SortChanged += Arrange;
		lifetime.AtEnd(() =>
		{
			changes.CollectionChanged -= OnSourceChanged;
			comparer.SortChanged -= Arrange;
		});
		Arrange();
	}

	/// <summary>
	/// The rows in the comparer's order (the tree list reads them as the root's children).
	/// </summary>
	public ObservableCollection<LiveBlockViewModel> Children { get; } = new ObservableCollection<LiveBlockViewModel>();

	public ColumnComparer<LiveBlockViewModel, BlockSortKey> GetComparer() => comparer;

	public ReadOnlyObservableCollection<LiveBlockViewModel> GetItems() => new ReadOnlyObservableCollection<LiveBlockViewModel>(Children);

	private void OnSourceChanged(object? sender, NotifyCollectionChangedEventArgs e) => Arrange();

	private void Arrange()
	{
		var sorted = source.OrderBy(b => b, comparer).ToList();
		Children.Clear();
		foreach (var block in sorted)
		{
			Children.Add(block);
		}
	}

	private static ColumnComparer<LiveBlockViewModel, BlockSortKey>.Column Text(BlockSortKey key, Func<LiveBlockViewModel, IComparable?> read, string path)
		=> new ColumnComparer<LiveBlockViewModel, BlockSortKey>.Column(key, read, new Binding(path), null);

	/// <summary>
	/// A time column sorts by the time (a text shown instead of a time sorts first) and shows it
	/// in the console's time display.
	/// </summary>
	private static ColumnComparer<LiveBlockViewModel, BlockSortKey>.Column Time(BlockSortKey key, Func<LiveBlockViewModel, OptionalTime?> read, string path)
	{
		var view = new FrameworkElementFactory(typeof(Shell.TimeDisplayView));
		view.SetBinding(Shell.TimeDisplayView.DisplayedTimeOrFallbackProperty, new Binding(path));
		return new ColumnComparer<LiveBlockViewModel, BlockSortKey>.Column(key, b => read(b)?.GetZonedTimestamp()?.GetTimestamp(), null, new DataTemplate(typeof(LiveBlockViewModel)) { VisualTree = view });
	}
}
