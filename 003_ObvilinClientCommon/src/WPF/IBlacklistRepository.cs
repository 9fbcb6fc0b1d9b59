/*
 * Storage operations for blacklist entries: add a range with a description, fetch all entries as
 * models, remove entries by Guid one at a time or in bulk, and rename an entry.
 */
namespace Obvilin.ClientCommon.WPF
{
	using System;

	using Obvilin.ClientCommon.WPF.RadarModels;
	using Obvilin.ProviderInterface;

    public interface IBlacklistRepository
    {
        void AddIPRange(IPRange range, string description);

        RBlacklistEntryModel[] GetAllBlacklistRanges();

        void RemoveBlacklistAddressRange(Guid id);
        void RemoveBlacklistAddress(Guid id);

        /// <summary>
        /// Bulk form of the two single removals; the bool in each tuple is named as the flag for
        /// whether the entry is a single address.
        /// </summary>
        void RemoveManyBlacklistEntries(Tuple<Guid, bool>[] idAndIsSingle);
        
        void RenameBlacklistEntry(Guid id, IPRange range, string newDescription);
    }

}
