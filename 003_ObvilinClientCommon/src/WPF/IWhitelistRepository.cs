/*
 * Whitelist storage operations parallel to IBlacklistRepository: add a range, list all entries,
 * remove entries one at a time or in bulk, and rename entries identified by Guid.
 */
namespace Obvilin.ClientCommon.WPF
{
	using System;

	using Obvilin.ClientCommon.WPF.RadarModels;
	using Obvilin.ProviderInterface;

    // parallel to IBlacklistRepository
    public interface IWhitelistRepository
    {
        void AddIPRange(IPRange range, string description);

        RWhitelistEntryModel[] GetAllWhitelistRanges();

        void RemoveWhitelistAddressRange(Guid id);
        void RemoveWhitelistAddress(Guid id);

        /// <summary>
        /// Bulk form of the two single removals; the bool in each tuple is named as the flag for
        /// whether the entry is a single address.
        /// </summary>
        void RemoveManyWhitelistEntries(Tuple<Guid, bool>[] idAndIsSingle);
        
        void RenameWhitelistEntry(Guid id, IPRange range, string newDescription);
    }

}
