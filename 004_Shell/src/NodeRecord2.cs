using System;
using MessagePack;
using Shell;

/// <summary>
/// Pairs a node id with its access level for serialization.
/// </summary>
[MessagePackObject(false)]
public sealed class NodeRecord2
{
    private readonly Guid nodeId;
    private readonly AccessLevel details;

    public NodeRecord2(Guid a, AccessLevel b)
    {
        nodeId = a;
        details = b;
    }

    [Key(0)]
    public Guid NodeID
    {
        get
        {
            return nodeId;
        }
    }

    /// <summary>
    /// Named Details but holds the AccessLevel value.
    /// </summary>
    [Key(1)]
    public AccessLevel Details
    {
        get
        {
            return details;
        }
    }
}
