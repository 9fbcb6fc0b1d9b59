/*
 * Contract for supplying blacklist ranges and addresses as list entries.
 */
namespace Obvilin.Client.Repository {
    internal interface IBlacklistRepository {
        ListEntryInfo[] GetBlacklistRangesAndAddresses();
    }
}
