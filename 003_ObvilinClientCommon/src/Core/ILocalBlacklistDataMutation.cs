/*
 * Edits to the local blacklist: rename or delete entries identified by a Guid together with their
 * range, and add entries one at a time or as a batch of range and description pairs.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ProviderInterface;
    using Obvilin.ClientCommon.WPF.RadarModels;

    interface ILocalBlacklistDataMutation
    {
        void RenameEntry(Guid id, IPRange range, string newDescription);
        void DeleteEntries(Tuple<Guid, IPRange>[] ids);

        void AddEntry(IPRange range, string description);
        void AddEntries(Tuple<IPRange, string>[] entries);
    }
}
