using System.Collections.Concurrent;
using MessagePack;

/// <summary>
/// The two parts serialize at keys 0 and 1 in constructor order.
/// </summary>
[MessagePackObject(false)]
public sealed class PairMessage : MessageBase2
{
    private readonly bwk first;
    private readonly NodeRef second;

    public PairMessage(bwk first, NodeRef second)
    {
        this.first = first;
        this.second = second;
    }

    [MessagePack.Key((byte)0)]
    public bwk First
    {
        get
        {
            return this.first;
        }
    }

    [MessagePack.Key((byte)1)]
    public NodeRef Second
    {
        get
        {
            return this.second;
        }
    }
}
