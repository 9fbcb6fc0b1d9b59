#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Grids;
using Obvilin.Service.Shared;

/// <summary>
/// The root item of the global block list's candidates list: its children are the candidates,
/// kept in the order of the column comparer (by IP address at first), following the view model's
/// collection until the lifetime ends.
/// </summary>
internal sealed class BlockListRootItem
{
	private readonly ReadOnlyObservableCollection<BlockListCandidate> source;
	private readonly ColumnComparer<BlockListCandidate, BlockListColumnValue> comparer;

	public BlockListRootItem(ReadOnlyObservableCollection<BlockListCandidate> source, Lifetime lifetime)
	{
		this.source = source;
		comparer = new ColumnComparer<BlockListCandidate, BlockListColumnValue>(new[]
		{
			Column(BlockListColumnValue.IPAddress, c => c.GetAddressRange()),
			Column(BlockListColumnValue.Score, c => c.Score),
			Column(BlockListColumnValue.NumberOfCustomers, c => c.NumberOfCustomers),
			Column(BlockListColumnValue.NumberOfServers, c => c.NumberOfServers),
			Column(BlockListColumnValue.NumberOfBlocks, c => c.NumberOfBlocks),
			Column(BlockListColumnValue.DNSHostname, c => c.DNSHostname),
			Column(BlockListColumnValue.CountryCode, c => c.CountryCode),
			new ColumnComparer<BlockListCandidate, BlockListColumnValue>.Column(BlockListColumnValue.LastUpdated, c => c.GetTimestamp(), new Binding(nameof(BlockListCandidate.LastUpdated)), null),
			new ColumnComparer<BlockListCandidate, BlockListColumnValue>.Column(BlockListColumnValue.BanActive, c => c.IsEnabled(), null, BanTemplate()),
		}, BlockListColumnValue.IPAddress, false);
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
	/// The candidates in the comparer's order (the tree list reads them as the root's children).
	/// </summary>
	public ObservableCollection<BlockListCandidate> Children { get; } = new ObservableCollection<BlockListCandidate>();

	public ColumnComparer<BlockListCandidate, BlockListColumnValue> GetColumnComparer() => comparer;

	private void OnSourceChanged(object? sender, NotifyCollectionChangedEventArgs e) => Arrange();

	private void Arrange()
	{
		var sorted = source.OrderBy(c => c, comparer).ToList();
		Children.Clear();
		foreach (var candidate in sorted)
		{
			Children.Add(candidate);
		}
	}

	private static ColumnComparer<BlockListCandidate, BlockListColumnValue>.Column Column(BlockListColumnValue key, Func<BlockListCandidate, IComparable?> read)
		=> new ColumnComparer<BlockListCandidate, BlockListColumnValue>.Column(key, read, new Binding(key.ToString()), null);

	/// <summary>
	/// An active ban shows a check mark (BanActive2 is Visible only then).
	/// </summary>
	private static DataTemplate BanTemplate()
	{
		var mark = new FrameworkElementFactory(typeof(TextBlock));
		mark.SetValue(TextBlock.TextProperty, "\u2713");
		mark.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BlockListCandidate.BanActive2)));
		return new DataTemplate(typeof(BlockListCandidate)) { VisualTree = mark };
	}
}
