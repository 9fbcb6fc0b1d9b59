#nullable enable
using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// Sorting a tree list's rows by a tapped column header.
/// </summary>
internal static class TreeListSorter
{
	/// <summary>
	/// The comparer sorts by the tapped column (the sort column itself: the other way round); the
	/// root item that uses the comparer puts its rows in the new order.
	/// </summary>
	public static void Sort<TItem, TKey>(TreeListView tree, TreeListViewColumn column, ColumnComparer<TItem, TKey> comparer) where TKey : struct
	{
		comparer.SortBy(column);
	}
}
