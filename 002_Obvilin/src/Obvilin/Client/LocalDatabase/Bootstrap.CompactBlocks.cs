using System;
using System.Data.Entity;
using System.Linq;

namespace Obvilin.Client.LocalDatabase
{
    static partial class Bootstrap
    {
        /// <summary>
        /// Copies each ContinuousBlock into a lineage of one CompactContinuousBlock (the old rows keep their
        /// conditions only with their ban instructions, so none are carried over). True when any row was copied.
        /// </summary>
        private static bool MigrateToCompactContinuousBlocks(ObvilinLocalDBContext localizeddb, Action<string> statusReporter)
        {
            var oldBlocks = localizeddb.ContinuousBlocks.AsNoTracking().ToArray();
            foreach (var cb in oldBlocks)
            {
                localizeddb.CompactContinuousBlocks.Add(new CompactContinuousBlock
                {
                    CompactContinuousBlockID = Guid.NewGuid(),
                    BlockLineage = cb.ContinuousBlockID,
                    IPAddressBegin = cb.IPAddressBegin,
                    IPAddressEnd = cb.IPAddressEnd,
                    LineageCreatedTimestamp = cb.CreatedTimestamp,
                    InstanceCreatedTimestamp = cb.CreatedTimestamp,
                    UpdatedTimestamp = cb.UpdatedTimestamp,
                    EndedTimestamp = cb.EndedTimestamp,
                    BlockEndTimestamp = cb.LatestBlockEndTimestamp,
                    IsReportable = cb.LatestIsReportable,
                    IsBlacklist = cb.LatestIsBlacklist
                });
            }
            localizeddb.SaveChanges();
            return oldBlocks.Length > 0;
        }
    }
}
