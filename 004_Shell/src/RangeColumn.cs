/// <summary>
/// The columns of a list of blocked IP ranges (IpRangeListModel).
/// </summary>
public enum RangeColumn
{
	IpRange,
	TriggeredStatus,
	Expires,
	EndedStatus,
	Country,
	SortedRule,
	Blocklist,
	SharedBlocklist,
	SharedBlock,
	GlobalBlocklist,
}
