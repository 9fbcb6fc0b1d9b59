/*
 * Abstract filter tree node that leaves child storage to subclasses and computes its depth
 * recursively from its children.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

public abstract class TreeNodeBase : IFilterNodeModel
{
    public abstract IReadOnlyList<IFilterNodeModel> GetChildItems();
    protected abstract void SetChildItems(IReadOnlyList<IFilterNodeModel> children);
    public abstract void AddChild(IFilterNodeModel child);
    public abstract void ReplaceChildAt(int index, IFilterNodeModel child);
    public abstract void RemoveChildById(Guid id);

    protected TreeNodeBase(Guid id) : base(id)
    {
    }

    public override int GetDepth()
    {
        int ownLevel = 1;
        // Appending 0 keeps Max from throwing on a leaf, so a leaf has depth 1, and a node with
        // one leaf child gets 1 + 1 = 2. Children that do not derive from this class are skipped.
        int deepestChild = this.GetChildItems()
            .OfType<TreeNodeBase>()
            .Select(child => child.GetDepth())
            .Append(0)
            .Max();

        return ownLevel + deepestChild;
    }
}
