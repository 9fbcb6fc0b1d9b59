/*
 * Declares a database context factory delegate and a blacklist range lookup.
 */
namespace Obvilin.Client.Repository
{
	public delegate LocalDatabase.ObvilinLocalDBContext RepositoryFactory();
	interface IInternalBlacklistRepository
	{
		ListEntryInfo[] GetBlacklistRangesAndAddresses();
	}
}
