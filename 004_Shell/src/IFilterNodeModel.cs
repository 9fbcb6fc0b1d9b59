using System;
using Obvilin.Service.Shared;

/// <summary>
/// A node of a filter tree: a group of nodes or a single condition, with an id of its own that
/// places it in the tree and the id of the editor it belongs to. A node marked by Highlight is
/// locked: its editor shows it restricted.
/// </summary>
public abstract class IFilterNodeModel
{
    private readonly Guid id = Guid.NewGuid();
    private readonly Guid ownerId;
    private bool isHighlighted;

    protected IFilterNodeModel(Guid ownerId)
    {
        this.ownerId = ownerId;
    }

    public Guid GetId() => id;

    public Guid GetOwnerId() => ownerId;

    /// <summary>
    /// The node's part of a tree's signature: its id, so the signature changes when nodes are
    /// added, removed or replaced.
    /// </summary>
    public string ToKey() => id.ToString("N");

    /// <summary>
    /// A leaf counts as depth 1.
    /// </summary>
    public virtual int GetDepth() => 1;

    public void Highlight() => isHighlighted = true;

    public bool IsHighlighted() => isHighlighted;

    /// <summary>
    /// Builds the node for a message: a group becomes AllAndCommand (Or), AnyGroup (Any) or
    /// AllGroup (any other header), a condition a TypedValueEntry and an empty condition a
    /// ClearCommand. Other message types throw.
    /// </summary>
    public static IFilterNodeModel FromMessage(ConditionComponentMsgPack message, Guid ownerId)
    {
        switch (message)
        {
            case ProofChain group:
                var children = Array.ConvertAll(group.Items.ToArray(), x => FromMessage(x, ownerId));
                return group.Header switch
                {
                    CombineKind.Or => new AllAndCommand(children, ownerId),
                    CombineKind.Any => new AnyGroup(children, ownerId),
                    _ => new AllGroup(children, ownerId),
                };
            case ServiceConfigRecord record:
                return new TypedValueEntry(record, ownerId);
            case EmptyCondition empty:
                return new ClearCommand(empty, ownerId);
        }

        throw new ArgumentOutOfRangeException(nameof(message));
    }
}
