/*
 * Edits to the local whitelist, matching the blacklist mutation set except that there is no batch
 * add.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ProviderInterface;

    interface ILocalWhitelistDataMutation
    {
        void RenameEntry(Guid id, IPRange range, string newDescription);
        void DeleteEntries(Tuple<Guid, IPRange>[] ids);

        void AddEntry(IPRange range, string description);
    }
}
