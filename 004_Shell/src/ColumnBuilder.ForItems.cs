#nullable enable

public sealed partial class ColumnBuilder<TItem, TKey>
{
	/// <summary>
	/// A builder for the items listed under one of this builder's rows: the same sort column and
	/// direction, with the items' own columns.
	/// </summary>
	public ColumnBuilder<T, TKey> ForItems<T>() => new ColumnBuilder<T, TKey>(sortKey, direction);
}
