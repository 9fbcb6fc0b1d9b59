using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Query answer carrying nodes, edges and warnings, plus paging information.
/// </summary>
[MessagePackObject(false)]
public sealed class QueryResponse : MessageBase2
{
    private readonly IReadOnlyList<LoginRecord> nodes;
    private readonly IReadOnlyList<EdgeItem> edges;
    /// <summary>
    /// Count over the whole query, which can exceed the entries in this response.
    /// </summary>
    private readonly long totalCount;
    /// <summary>
    /// Tells the caller to request more pages.
    /// </summary>
    private readonly bool hasMore;
    /// <summary>
    /// Same element type as Edges but kept under its own key, so the two lists must not be merged.
    /// </summary>
    private readonly IReadOnlyList<EdgeItem> warnings;

    public QueryResponse(IReadOnlyList<LoginRecord> a, IReadOnlyList<EdgeItem> b, long c, bool e, IReadOnlyList<EdgeItem> f)
    {
        nodes = a;
        edges = b;
        totalCount = c;
        hasMore = e;
        warnings = f;
    }

    [Key(0)]
    public IReadOnlyList<LoginRecord> Nodes
    {
        get
        {
            return nodes;
        }
    }

    [Key(1)]
    public IReadOnlyList<EdgeItem> Edges
    {
        get
        {
            return edges;
        }
    }

    [Key(2)]
    public long TotalCount
    {
        get
        {
            return totalCount;
        }
    }

    [Key(3)]
    public bool HasMore
    {
        get
        {
            return hasMore;
        }
    }

    [Key(4)]
    public IReadOnlyList<EdgeItem> Warnings
    {
        get
        {
            return warnings;
        }
    }
}
