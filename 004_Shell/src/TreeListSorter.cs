#nullable enable
using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// Sorting a tree list's rows by a tapped column header.
/// </summary>
internal static class TreeListSorter
{
	/// <summary>
	/// The rows sort by the tapped column (the sort column itself: the other way round).
	/// </summary>
	public static void Sort<TItem, TKey>(TreeListView tree, TreeListViewColumn column, SortedCollection<TItem, TKey> sorted) where TKey : struct
	{
		sorted.SortBy(column);
	}
}
