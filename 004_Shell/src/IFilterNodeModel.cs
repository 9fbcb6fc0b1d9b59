using System;
using Obvilin.Service.Shared;

/// <summary>
/// A node of a filter tree: a group of nodes or a single condition, with the id that places it in
/// the tree. A node marked by Highlight is one the tree shows as needing attention.
/// </summary>
public abstract class IFilterNodeModel
{
    private readonly Guid id;
    private bool isHighlighted;

    protected IFilterNodeModel(Guid id)
    {
        this.id = id;
    }

    public Guid GetId() => id;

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
    public static IFilterNodeModel FromMessage(ConditionComponentMsgPack message, Guid id)
    {
        switch (message)
        {
            case ProofChain group:
                var children = Array.ConvertAll(group.Items.ToArray(), x => FromMessage(x, id));
                return group.Header switch
                {
                    CombineKind.Or => new AllAndCommand(children, id),
                    CombineKind.Any => new AnyGroup(children, id),
                    _ => new AllGroup(children, id),
                };
            case ServiceConfigRecord record:
                return new TypedValueEntry(record, id);
            case EmptyCondition empty:
                return new ClearCommand(empty, id);
        }

        throw new ArgumentOutOfRangeException(nameof(message));
    }
}
