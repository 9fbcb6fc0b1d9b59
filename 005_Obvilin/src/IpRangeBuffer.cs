using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Common;

/// <summary>
/// Gathers IP ranges from many producers and hands them out in one batch; all access to the set
/// goes through the lock.
/// </summary>
internal sealed class IpRangeBuffer
{
    private ImmutableHashSet<IPRange> CookedAllowedCidr = ImmutableHashSet<IPRange>.Empty.WithComparer(RangeEquality.Create());
    private readonly object poxLock = new();

    /// <summary>
    /// Swaps the set out under the lock, so each range is returned at most once and nothing added
    /// during the swap is lost.
    /// </summary>
    public ImmutableHashSet<IPRange> TakeAll()
    {
        lock (poxLock)
        {
            ImmutableHashSet<IPRange> returnval = CookedAllowedCidr;
            CookedAllowedCidr = returnval.Clear();
            return returnval;
        }
    }

    /// <seealso cref="Merge(IpRangeBatch)"/>
    public IpRangeBatch CreateBatch()
        => new();

    /// <summary>
    ///   Thread-safe to call from multiple threads simultaneously.
    /// </summary>
    public void Merge(IpRangeBatch collector)
    {
        // Skips the lock when the batch is empty.
        if (!collector.HasRanges())
        {
            return;
        }

        lock (poxLock)
        {
            CookedAllowedCidr = CookedAllowedCidr.Union(collector.GetRanges());
        }
    }

    /// <summary>
    /// Not synchronised; fill one batch per thread, then pass it to Merge.
    /// </summary>
    public sealed class IpRangeBatch
    {
        /// <summary>
        /// Uses the same comparer as the shared set, so duplicates are dropped the same way in
        /// both.
        /// </summary>
        private readonly HashSet<IPRange> collectElements = new(RangeEquality.Create());

        public void Add(IPRange elem)
        {
            collectElements.Add(elem);
        }

        /// <summary>
        ///   Enumerate the added elements of the set.
        /// </summary>
        public IEnumerable<IPRange> GetRanges()
        {
            return collectElements;
        }

        public bool HasRanges()
        {
            return collectElements.Count > 0;
        }
    }
}
