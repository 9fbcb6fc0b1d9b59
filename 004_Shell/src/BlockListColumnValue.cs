/// <summary>
/// The columns of the global block list's candidates, in the list's column order.
/// </summary>
internal enum BlockListColumnValue
{
	IPAddress,
	Score,
	NumberOfCustomers,
	NumberOfServers,
	NumberOfBlocks,
	DNSHostname,
	CountryCode,
	LastUpdated,
	BanActive,
}
