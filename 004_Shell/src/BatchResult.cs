using MessagePack;

/// <summary>
/// One page of node changes plus the position for the next request.
/// </summary>
[MessagePackObject(false)]
public sealed class BatchResult
{
    private readonly ChangeSnapshot<NodeRecord> items;
    /// <summary>
    /// Position within the full result set this batch continues from.
    /// </summary>
    private readonly long offset;
    private readonly bool isComplete;

    public BatchResult(ChangeSnapshot<NodeRecord> a, long b, bool c)
    {
        items = a;
        offset = b;
        isComplete = c;
    }

    [Key(0)]
    public ChangeSnapshot<NodeRecord> Items
    {
        get
        {
            return items;
        }
    }

    [Key(1)]
    public long Offset
    {
        get
        {
            return offset;
        }
    }

    /// <summary>
    /// True when no further batch follows.
    /// </summary>
    [Key(2)]
    public bool IsComplete
    {
        get
        {
            return isComplete;
        }
    }
}
