using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvilin.Common;

/// <summary>
/// Answers whether an address falls in any of a fixed set of ranges.
/// </summary>
internal sealed class RangeCompiler
{
    private readonly IPRange[] ranges;

    public RangeCompiler(IEnumerable<IPRange> ranges)
    {
        this.ranges = ranges.ToArray();
    }

    public bool IsWithinRanges(IPAddress address) => ranges.Any(range => range != null && range.ContainsAddress(address));
}
