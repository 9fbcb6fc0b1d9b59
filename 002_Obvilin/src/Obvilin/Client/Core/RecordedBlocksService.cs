/*
 * Reads recorded continuous blocks whose lineage creation time falls in a UTC window, optionally
 * keeping only single-address blocks marked reportable. Each call opens its own context from the
 * injected repository factory and disposes it after the results are loaded into an array.
 */
using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;

namespace Obvilin.Client.Core
{
    internal class RecordedBlocksService
    {
        private RepositoryFactory _repositoryFactory;

        public RecordedBlocksService(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
            _repositoryFactory = repositoryFactory;
        }

        public CompactContinuousBlock[] GetContinuousBlocks(DateTime beginDateUTC, DateTime endDateUTC, bool onlyReportableSingleIPs = false)
        {
            using (var db = _repositoryFactory())
            {
                // AsNoTracking loads read-only entities, and the filters added below are combined
                // into one database query.
                IQueryable<CompactContinuousBlock> q = db.CompactContinuousBlocks.AsNoTracking();

                if (onlyReportableSingleIPs)
                {
                    // A block covers a single address when its begin and end strings match.
                    q = q.Where(cb => cb.IPAddressBegin == cb.IPAddressEnd)
                         .Where(cb => cb.IsReportable);
                }

                // Both bounds are inclusive.
                q = q.Where(cb => cb.LineageCreatedTimestamp >= beginDateUTC)
                     .Where(cb => cb.LineageCreatedTimestamp <= endDateUTC);

                // ToArray runs the query before the using block disposes the context.
                var compactContinuousBlocks = q.ToArray();

                return compactContinuousBlocks;
            }
        }
    }
}
