using Obvilin.Service.Shared;
using System;

/// <summary>
/// A node identifier together with the node's state
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class NodeReference : EnvelopeBase
{
    /// <summary>
    /// Immutable after construction; both members are serialized by position.
    /// </summary>
    private readonly Guid nodeId;
    private readonly NodeState2 state;
    public NodeReference(Guid nodeId, NodeState2 state)
    {
        this.nodeId = nodeId;
        this.state = state;
    }
    /// <summary>
    /// A node identifier
    /// </summary>
    [MessagePack.Key(0)]
    public Guid NodeID { get => this.nodeId; }
    /// <summary>
    /// The node's state
    /// </summary>
    [MessagePack.Key(1)]
    public NodeState2 State { get => this.state; }
}
