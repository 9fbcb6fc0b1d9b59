#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obvilin.Service.Shared;

/// <summary>
/// The root item of the global block list's candidates list: its children are the candidates,
/// sorted by the tapped column (by IP address at first), following the view model's collection
/// until the lifetime ends.
/// </summary>
internal sealed class BlockListRootItem
{
	private readonly SortedCollection<BlockListCandidate, BlockListColumnValue> sorted;

	public BlockListRootItem(ReadOnlyObservableCollection<BlockListCandidate> source, Lifetime lifetime)
	{
		sorted = new SortedCollection<BlockListCandidate, BlockListColumnValue>(new[]
		{
			Column(BlockListColumnValue.IPAddress, c => c.GetAddressRange()),
			Column(BlockListColumnValue.Score, c => c.Score),
			Column(BlockListColumnValue.NumberOfCustomers, c => c.NumberOfCustomers),
			Column(BlockListColumnValue.NumberOfServers, c => c.NumberOfServers),
			Column(BlockListColumnValue.NumberOfBlocks, c => c.NumberOfBlocks),
			Column(BlockListColumnValue.DNSHostname, c => c.DNSHostname),
			Column(BlockListColumnValue.CountryCode, c => c.CountryCode),
			new SortedCollection<BlockListCandidate, BlockListColumnValue>.Column(BlockListColumnValue.LastUpdated, c => c.GetTimestamp(), true, new Binding(nameof(BlockListCandidate.LastUpdated))),
			new SortedCollection<BlockListCandidate, BlockListColumnValue>.Column(BlockListColumnValue.BanActive, c => c.IsEnabled(), false, null, BanTemplate()),
		}, BlockListColumnValue.IPAddress, false, source, null);
		lifetime.AtEnd(sorted.Dispose);
	}

	/// <summary>
	/// The candidates in the current order (the tree list reads them as the root's children).
	/// </summary>
	public ReadOnlyObservableCollection<BlockListCandidate> Children => sorted.GetCollection();

	public SortedCollection<BlockListCandidate, BlockListColumnValue> GetColumnComparer() => sorted;

	private static SortedCollection<BlockListCandidate, BlockListColumnValue>.Column Column(BlockListColumnValue key, Func<BlockListCandidate, IComparable?> read)
		=> new SortedCollection<BlockListCandidate, BlockListColumnValue>.Column(key, read, true, new Binding(key.ToString()));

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
