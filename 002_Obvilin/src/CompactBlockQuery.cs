using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;

/// <summary>
/// Reads compact continuous blocks whose lineage was created in a given time range
/// </summary>
internal sealed class CompactBlockQuery
{
    #region Constructor

    public CompactBlockQuery(RepositoryFactory repositoryFactory)
    {
        if (repositoryFactory == null)
            throw new ArgumentNullException(nameof(repositoryFactory));

        this.repositoryFactory = repositoryFactory;
    }

    #endregion

    #region Properties

    private readonly RepositoryFactory repositoryFactory;

    #endregion

    #region Public methods

    /// <summary>
    /// Both date bounds are inclusive. The context is disposed before returning, so the query runs
    /// eagerly with ToArray. AsNoTracking means the returned entities are detached.
    /// </summary>
    public CompactContinuousBlock[] QueryCompactBlocks(DateTime dateFrom, DateTime dateTo, bool reportableBlocks)
    {
        // The factory is expected to hand over a new context that this method owns and disposes.
        using (ObvilinLocalDBContext repository = repositoryFactory())
        {
            IQueryable<CompactContinuousBlock> compactContinuousBlocks = repository.CompactContinuousBlocks.AsNoTracking();

            // Only reportable blocks of exactly one IP address
            if (reportableBlocks)
                compactContinuousBlocks = compactContinuousBlocks
                    .Where(x => x.IPAddressBegin == x.IPAddressEnd)
                    .Where(x => x.IsReportable);

            // Take account just blocks whose lineage was created within the range
            compactContinuousBlocks = compactContinuousBlocks
                .Where(x => x.LineageCreatedTimestamp >= dateFrom)
                .Where(x => x.LineageCreatedTimestamp <= dateTo);

            return compactContinuousBlocks.ToArray();
        }
    }

    #endregion
}
