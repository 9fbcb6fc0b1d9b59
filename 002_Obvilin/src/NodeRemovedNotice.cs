using MsgPack.Serialization;

public sealed class NodeRemovedNotice : ReportBase
{
    private System.Guid[] nodeIds;
    private TargetTypeTally[] targetTypeTallies;

    public NodeRemovedNotice()
    {
    }

    /// <summary>
    /// MessagePack keys members by these indices. Renumbering or reusing an index changes how
    /// messages from the other side are read.
    /// </summary>
    [MessagePackMember(0)]
    public System.Guid[] NodeIDs
    {
        get
        {
            return nodeIds;
        }
        set
        {
            nodeIds = value;
        }
    }

    [MessagePackMember(1)]
    public TargetTypeTally[] TargetTypeTallies
    {
        get
        {
            return targetTypeTallies;
        }
        set
        {
            targetTypeTallies = value;
        }
    }
}
