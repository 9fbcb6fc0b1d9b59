/// <summary>
/// The columns of the live blocks list, in the list's column order.
/// </summary>
internal enum BlockSortKey
{
	IPRange,
	Triggered,
	Expires,
	Ended,
	Country,
	Rule,
	Blocklist,
	Origin,
	ContinuousID,
}
